namespace DALTETEC.GARSALIX.SharePoint.Client
{
    /// <summary>
    /// Represents a multiple choice field.
    /// </summary>
    public interface ISPFieldMultiChoice : ISPField
    {
    }
}
