/*
 * Rebuilds the download list. Each call replaces DownloadItems with a new collection holding one
 * DownloadItem per ISPItem, all sharing the given web service contract and target folder; an empty
 * input leaves an empty collection.
 */
using DALTETEC.GARSALIX.Infrastructure.MVVM;
using DALTETEC.GARSALIX.SharePoint.Client;
namespace DALTETEC.GARSALIX.SharePointExplorer.List.Features.Download.ViewModels
{
    public partial class DownloadWindowViewModel : ViewModel
    {
        public void CreateDownloadItems(ISPItemCollection spItems, IWebServiceContract webServiceContract, string targetFolderPath)
        {
            this.DownloadItems = new DownloadItemCollection();

            foreach (ISPItem spItem in spItems)
            {
                DownloadItem downloadItem = new DownloadItem(spItem, webServiceContract, targetFolderPath);
                this.DownloadItems.Add(downloadItem);
            }
        }        
    }
}
