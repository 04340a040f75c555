/*
 * Holds one document to download: the SharePoint item, the web service contract for reaching its
 * server and the local target path, plus an IsDownloaded flag that DownloadService sets after the
 * transfer.
 */
namespace DALTETEC.GARSALIX.SharePointExplorer.List.Features.Download
{
    using DALTETEC.GARSALIX.SharePoint;
    using DALTETEC.GARSALIX.SharePoint.Client;

    public class DownloadDocumentItem : IDownloadItem
    {
        #region Properties
        public ISPItem SPItem
        {
            get;
            set;
        }

        public IWebServiceContract WebServiceContract
        {
            get;
            set;
        }

        public string Title
        {
            get;
            set;
        }

        public string LocalPath
        {
            get;
            set;
        }

        public bool IsDownloaded
        {
            get;
            set;
        }
        #endregion Properties

        #region Constructors

        public DownloadDocumentItem(ISPItem spItem, IWebServiceContract webServiceContract, string localPath)
        {
            // Init properties.
            this.SPItem = spItem;
            this.WebServiceContract = webServiceContract;
            // Title is copied from the item once, at construction, so a later change to the item's
            // title is not seen here; a null spItem throws at this point.
            this.Title = spItem.Title;
            this.LocalPath = localPath;
        }
        #endregion Constructors
    }
}
