namespace DALTETEC.GARSALIX.SharePoint.Client
{
    /// <summary>
    /// Represents the approval status field.
    /// </summary>
    public interface ISPFieldModStat : ISPField
    {
    }
}
