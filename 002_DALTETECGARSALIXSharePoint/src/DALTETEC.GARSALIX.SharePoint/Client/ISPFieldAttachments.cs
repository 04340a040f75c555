namespace DALTETEC.GARSALIX.SharePoint.Client
{
    /// <summary>
    /// Represents the attachments field of a list item.
    /// </summary>
    public interface ISPFieldAttachments : ISPField
    {
    }
}
