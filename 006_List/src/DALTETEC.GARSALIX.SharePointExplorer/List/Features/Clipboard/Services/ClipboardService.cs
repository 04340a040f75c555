/*
 * Puts SharePoint list items on the system clipboard or into a drag operation. Documents go
 * through an AsyncDataObject carrying file descriptors and a byte-converted ClipboardDocumentList
 * stored under that type's full name. Hyperlinks go on as plain text, one URL per line, taken from
 * the item's file path in document libraries and from the list's display form otherwise.
 */
using System;
using System.Linq;
using System.Windows;
using System.Collections.Generic;
using DALTETEC.GARSALIX.Infrastructure.DragDrop;
using DALTETEC.GARSALIX.SharePoint.Client;
using DALTETEC.GARSALIX.SharePointExplorer.List.Features.Clipboard.Models;

namespace DALTETEC.GARSALIX.SharePointExplorer.List.Features.Clipboard.Services
{
    public sealed class ClipboardService : IClipboardService
    {
        public ClipboardService()
        {
        }

        #region IClipboardService Members

        public void CopyDocuments(ISPList spList, ISPItemCollection spItems)
        {
            var dataObject = CreateDataObject(spList, spItems);

            System.Windows.Clipboard.Clear();
            System.Windows.Clipboard.SetDataObject(dataObject);
        }

        internal const string htmlFormat = "<br><a href='{0}'>{1}</a></br>";
        public void CopyHyperlinks(ISPList spList, ISPItemCollection spItems)
        {
            string plainText;
            string html;

            GetHyperlinksFromSPItems(spList, spItems, out plainText, out html);

            // Only the plain-text form is placed on the clipboard.
            System.Windows.Clipboard.SetDataObject(plainText);
        }

        /// <summary>
        /// Each URL is followed by a newline, the last one included: urls a and b give a, newline,
        /// b, newline; an empty collection puts an empty string on the clipboard.
        /// </summary>
        public void CopyHyperlinks(ICollection<string> urls)
        {
            string plainText = string.Empty;
            for (int i = 0; i < urls.Count; i++)
            {
                plainText += urls.ElementAt(i) + Environment.NewLine;
            }
            System.Windows.Clipboard.SetDataObject(plainText);
        }

        public void DragDocuments(ISPList spList, ISPItemCollection spItems)
        {
            AsyncDataObject dataObject = CreateDataObject(spList, spItems);
            // Starts a drag with no source element and only the Copy effect allowed.
            AsyncDataObject.DoDragDrop(null, dataObject, DragDropEffects.Copy);
        }

        #endregion

        #region Helper methods

        private AsyncDataObject CreateDataObject(ISPList spList, ISPItemCollection spItems)
        {
            var dataObject = new AsyncDataObject();

            // spList must be non-null, since the contract is read from its NavigationModel; a null
            // spItems yields a data object with no documents.
            var clipboardDocumentCollection = new ClipboardDocumentCollection(spItems, spList.NavigationModel.WebServiceContract);
            dataObject.SetData(clipboardDocumentCollection.GetFileDescriptors());
            // The second format is keyed by ClipboardDocumentList's full type name and holds the
            // list as a byte array, so a reader using the same name can rebuild the FileRefs and
            // contract.
            dataObject.SetDataEx(typeof(ClipboardDocumentList).FullName, ObjectConverter.ObjectToByteArray(clipboardDocumentCollection.GetClipboardDocumentList()));

            return dataObject;
        }

        private void GetHyperlinksFromSPItems(ISPList spList, ISPItemCollection spItems,
            out string plainTextBody, out string htmlBody)
        {
            plainTextBody = string.Empty;
            htmlBody = string.Empty;

            string url;
            string title;

            foreach (var spItem in spItems)
            {
                // Default link is DisplayFormUrl with the item Id appended as text: a form URL
                // ending in ID= and an Id of 7 give one ending in ID=7.
                url = spList.DisplayFormUrl + spItem.Id;
                title = spItem.Title;

                if (spList.IsDocumentLibrary && !string.IsNullOrWhiteSpace(spItem.FileRef))
                {
                    // The leading slash makes FileRef host-relative, so only the scheme and host
                    // of ParentWebUrl remain and its path is replaced by FileRef.
                    var fullUrl = new Uri(new Uri(spList.ParentWebUrl), "/" + spItem.FileRef);
                    url = fullUrl.AbsoluteUri;
                }

                plainTextBody += url + Environment.NewLine;
                htmlBody += string.Format(htmlFormat, url, title);
            }
        }

        #endregion
    }
}
