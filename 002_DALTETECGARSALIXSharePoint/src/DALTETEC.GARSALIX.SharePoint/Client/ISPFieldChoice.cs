namespace DALTETEC.GARSALIX.SharePoint.Client
{
    /// <summary>
    /// Represents a choice field.
    /// </summary>
    public interface ISPFieldChoice : ISPField
    {
    }
}
