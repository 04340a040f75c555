/*
 * One item queued for deletion: its SharePoint item and display title.
 */
using DALTETEC.GARSALIX.SharePoint.Client;

namespace DALTETEC.GARSALIX.SharePointExplorer.List.Features.Delete
{
    public interface IDeleteItem
    {
        ISPItem SPItem { get; }
        string Title { get; }
    }
}
