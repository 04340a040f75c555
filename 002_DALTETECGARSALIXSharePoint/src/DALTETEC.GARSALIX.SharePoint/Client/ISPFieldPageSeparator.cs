namespace DALTETEC.GARSALIX.SharePoint.Client
{
    /// <summary>
    /// Represents a page separator of a survey.
    /// </summary>
    public interface ISPFieldPageSeparator : ISPField
    {
    }
}
