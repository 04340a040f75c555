using System;
using System.Collections.Generic;
using DALTETEC.GARSALIX.Infrastructure.Composition;
using DALTETEC.GARSALIX.Infrastructure.IO;
using DALTETEC.GARSALIX.Outlook.Utilities;
using DALTETEC.GARSALIX.SharePoint.Client;
using DALTETEC.GARSALIX.SharePointExplorer.List.Features.Download;

namespace DALTETEC.GARSALIX.SharePointExplorer.List.Features.Email.Services
{
    /// <summary>
    /// Opens a new Outlook mail holding SharePoint documents (as attachments) or links to SharePoint items.
    /// </summary>
    public sealed class EmailService : IEmailService
    {
        internal const string HtmlLinkFormat = "<br><a href='{0}'>{1}</a></br>";

        #region IEmailService Members

        /// <summary>
        /// Downloads the documents into a new temp folder through the download window, then opens a new mail with the
        /// downloaded ones attached.
        /// </summary>
        public void EmailDocuments(ISPList spList, ISPItemCollection spItems)
        {
            // The feature registered as DownloadDocuments has to be a DownloadDocumentsFeature, or
            // downloadFeature is null.
            var downloadFeature = ServiceLocator.Current.GetInstance<IListFeatureService>().GetFeature(BuiltInListFeatureId.DownloadDocuments) as DownloadDocumentsFeature;
            // A new temp folder per call. OnDocumentsDownloaded runs once the download window has
            // finished.
            downloadFeature.Download(spList, spItems, TempFolderHelper.CreateUniqueTempFolder(), this.OnDocumentsDownloaded);
        }

        private void OnDocumentsDownloaded(IDownloadItemCollection downloadedItems)
        {
            var attachments = new List<string>();
            foreach (IDownloadItem item in downloadedItems)
            {
                // Only items that downloaded are attached. If none did, no mail opens.
                if (item.IsDownloaded)
                {
                    attachments.Add(item.LocalPath);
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
                // DisplayFormUrl is joined straight onto the Id, so it must end ready for it, e.g.
                // ".../DispForm.aspx?ID=" plus "7".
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
                // The URL serves as both the link target and its text.
                htmlBody += String.Format(HtmlLinkFormat, url, url);
            }

            MapiUtility.Current.CreateAndDisplayMail(plainTextBody, htmlBody, null, null);
        }

        #endregion
    }
}
