namespace DALTETEC.GARSALIX.SharePoint.Web.Security.CredentialManagement
{
    /// <summary>
    /// Win32 error codes compared with the results of the credential prompts.
    /// </summary>
    public enum Win32Error
    {
        NO_ERROR = 0
    }
}
