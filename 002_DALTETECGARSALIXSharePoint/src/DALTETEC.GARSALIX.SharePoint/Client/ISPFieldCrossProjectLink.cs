namespace DALTETEC.GARSALIX.SharePoint.Client
{
    /// <summary>
    /// Represents the workspace link field of a calendar.
    /// </summary>
    public interface ISPFieldCrossProjectLink : ISPField
    {
    }
}
