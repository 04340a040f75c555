/*
 * Wraps one ISPItem for deletion. It fixes the item at construction and copies the item's Title
 * into a separate settable Title, which can later differ from the item's own.
 */
using System.Collections.Generic;
using DALTETEC.GARSALIX.SharePoint.Client;
namespace DALTETEC.GARSALIX.SharePointExplorer.List.Features.Delete.Models
{
    public class DeleteItem : IDeleteItem
    {
        public DeleteItem(ISPItem spItem)
        {
            this.SPItem = spItem;
            this.Title = this.SPItem.Title;
        }

        public ISPItem SPItem { get; private set; }

        public string Title { get; set; }        
    }
}
