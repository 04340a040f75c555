/*
 * Pairs a download item with a title copied from it once at construction, so a later change to the
 * item's Title is not reflected here; downloadItem must not be null.
 */
using System.Collections.Generic;
using DALTETEC.GARSALIX.SharePoint.Client;

namespace DALTETEC.GARSALIX.SharePointExplorer.List.Features.Download.Models
{
    public class DownloadIssue : IDownloadIssue
    {
        #region Constructors
        public DownloadIssue(IDownloadItem downloadItem)
        {
            this.DownloadItem = downloadItem;
            this.Title = downloadItem.Title;
        }
        #endregion

        #region IDownloadIssue Members
        public IDownloadItem DownloadItem
        {
            get;
            private set;
        }

        public string Title
        {
            get;
            private set;
        }
        #endregion
    }
}
