namespace DALTETEC.GARSALIX.SharePoint.Client.Models
{
    /// <summary>
    /// Represents an attachment of a list item.
    /// </summary>
    public class SPAttachment : ISPAttachment
    {
        /// <summary>
        /// An attachment is identified by its URL alone.
        /// </summary>
        public string Url { get; set; }
    }
}
