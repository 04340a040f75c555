/*
 * Deletes one item from a SharePoint list; the token lets a caller cancel the work.
 */
using System.Threading;
using DALTETEC.GARSALIX.SharePoint.Client;

namespace DALTETEC.GARSALIX.SharePointExplorer.List.Features.Delete
{
    public interface IDeleteService
    {
        void DeleteItem(ISPList spList, IDeleteItem item, CancellationToken token);
    }
}
