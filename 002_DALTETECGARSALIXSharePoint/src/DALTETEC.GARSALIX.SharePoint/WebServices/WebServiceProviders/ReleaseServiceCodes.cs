namespace DALTETEC.GARSALIX.SharePoint.WebServices.WebServiceProviders
{
    /// <summary>
    /// The result a service registration hands back to the native AddinShim (ReleaseService).
    /// </summary>
    public enum ReleaseServiceCodes
    {
        /// <summary>
        /// Passed to ReleaseService as IntPtr, e.g. new IntPtr(1) for NotValid.
        /// </summary>
        OK = 0,
        NotValid = 1,
        Error = 2
    }
}
