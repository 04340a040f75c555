using System;
using System.Collections.Generic;
using System.Threading;
using DALTETEC.GARSALIX.Infrastructure.IO;
using DALTETEC.GARSALIX.Infrastructure.Logging;
using DALTETEC.GARSALIX.Outlook.Utilities;
using DALTETEC.GARSALIX.SharePoint.Client;
using DALTETEC.GARSALIX.SharePointExplorer.List.Features.Download;
using DALTETEC.GARSALIX.SharePointExplorer.List.Features.Download.Models;

namespace DALTETEC.GARSALIX.SharePointExplorer.List.Features.Email.Services
{
    /// <summary>
    /// Opens a new Outlook mail holding SharePoint documents (as attachments) or links to SharePoint items.
    /// </summary>
    public sealed class EmailService : IEmailService
    {
        internal const string HtmlLinkFormat = "<br><a href='{0}'>{1}</a></br>";

        public EmailService(IDownloadService downloadService)
        {
            this.DownloadService = downloadService;
        }

        public IDownloadService DownloadService { get; private set; }

        #region IEmailService Members

        /// <summary>
        /// Downloads the documents into a new temp folder and opens a new mail with them attached.
        /// </summary>
        public void EmailDocuments(ISPList spList, ISPItemCollection spItems)
        {
            var items = new DownloadItemCollection(spItems, spList.NavigationModel.WebServiceContract, TempFolderHelper.CreateUniqueTempFolder());
            var attachments = new List<string>();

            foreach (IDownloadItem item in items)
            {
                try
                {
                    this.DownloadService.Download(item, CancellationToken.None);
                    if (item.IsDownloaded)
                    {
                        attachments.Add(item.LocalPath);
                    }
                }
                catch (Exception ex)
                {
                    Logger.Current.Log(ex.ToString(), Category.Exception, Priority.Medium);
                }
            }

            if (attachments.Count > 0)
            {
                MapiUtility.Current.CreateAndDisplayMail(null, null, attachments, null);
            }
        }

        /// <summary>
        /// Opens a new mail with a link to each item: the document URL in a library, else the item's display form.
        /// </summary>
        public void EmailHyperlinks(ISPList spList, ISPItemCollection spItems)
        {
            string plainTextBody = String.Empty;
            string htmlBody = String.Empty;

            foreach (ISPItem spItem in spItems)
            {
                string url = spList.DisplayFormUrl + spItem.Id;

                if (spList.IsDocumentLibrary && !String.IsNullOrWhiteSpace(spItem.FileRef))
                {
                    url = new Uri(new Uri(spList.ParentWebUrl), "/" + spItem.FileRef).AbsoluteUri;
                }

                plainTextBody += url + Environment.NewLine;
                htmlBody += String.Format(HtmlLinkFormat, url, spItem.Title);
            }

            MapiUtility.Current.CreateAndDisplayMail(plainTextBody, htmlBody, null, null);
        }

        /// <summary>
        /// Opens a new mail with the given links.
        /// </summary>
        public void EmailHyperlinks(ICollection<string> urls)
        {
            string plainTextBody = String.Empty;
            string htmlBody = String.Empty;

            foreach (string url in urls)
            {
                plainTextBody += url + Environment.NewLine;
                htmlBody += String.Format(HtmlLinkFormat, url, url);
            }

            MapiUtility.Current.CreateAndDisplayMail(plainTextBody, htmlBody, null, null);
        }

        #endregion
    }
}
