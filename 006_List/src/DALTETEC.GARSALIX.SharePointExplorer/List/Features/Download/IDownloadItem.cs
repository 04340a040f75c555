/*
 * State of one file download: source SharePoint item and service contract, its title, the local
 * target path, and whether it has been downloaded.
 */
using DALTETEC.GARSALIX.SharePoint;
using DALTETEC.GARSALIX.SharePoint.Client;

namespace DALTETEC.GARSALIX.SharePointExplorer.List.Features.Download
{
    public interface IDownloadItem
    {
        ISPItem SPItem { get; set; }
        IWebServiceContract WebServiceContract { get; set; }
        string Title { get; set; }
        string LocalPath { get; set; }
        bool IsDownloaded { get; set; }
    }
}
