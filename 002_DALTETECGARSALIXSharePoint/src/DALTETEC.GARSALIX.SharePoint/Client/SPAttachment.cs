namespace DALTETEC.GARSALIX.SharePoint.Client
{
    /// <summary>
    /// Represents an attachment in the attachment collection for the item.
    /// </summary>
    public interface ISPAttachment
    {
        /// <summary>
        /// Gets the name of the file for the attachment.
        /// </summary>
        string Url { get; set; }
    }
}
