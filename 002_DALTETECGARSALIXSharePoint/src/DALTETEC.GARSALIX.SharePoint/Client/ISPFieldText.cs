namespace DALTETEC.GARSALIX.SharePoint.Client
{
    /// <summary>
    /// Represents a single line of text field.
    /// </summary>
    public interface ISPFieldText : ISPField
    {
    }
}
