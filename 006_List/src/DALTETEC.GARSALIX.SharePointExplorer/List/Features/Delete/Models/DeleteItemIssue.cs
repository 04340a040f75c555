using System;

namespace DALTETEC.GARSALIX.SharePointExplorer.List.Features.Delete.Models
{
    /// <summary>
    /// An item that could not be deleted, with the error SharePoint gave.
    /// </summary>
    public class DeleteItemIssue : IDeleteItemIssue
    {
        public DeleteItemIssue(IDeleteItem item, Exception error)
        {
            this.Item = item;
            this.Error = error;
        }

        public IDeleteItem Item { get; set; }

        public Exception Error { get; set; }

        /// <summary>
        /// Null when there is no item, so a binding shows nothing instead of throwing.
        /// </summary>
        public string Title
        {
            get { return this.Item != null ? this.Item.Title : null; }
        }
    }
}
