/*
 * A list view with its cache and list context, giving all items or just the selected items, files
 * or folders.
 */
using System.Collections.Generic;
using System.Runtime.Caching;
using DALTETEC.GARSALIX.SharePoint.Client;

namespace DALTETEC.GARSALIX.SharePointExplorer.List
{
    public interface IViewContext
    {
        ISPView SPView { get; }
        ObjectCache Cache { get; }
        IListContext ListContext { get; }

        IEnumerable<IItemContext> GetItems();
        IList<IItemContext> GetSelectedItems();
        IList<IItemContext> GetSelectedFiles();
        IList<IItemContext> GetSelectedFolders();
    }
}
