/*
 * Holds the items of one download as an ordered list. The constructor makes one document item per
 * SharePoint item, with a local path built from the item's file name under the target folder. The
 * remaining members hand list operations straight to the inner List, and GetNext lets a caller
 * walk the items in order.
 */
using System.Collections.Generic;
using System.IO;
using DALTETEC.GARSALIX.SharePoint;
using DALTETEC.GARSALIX.SharePoint.Client;

namespace DALTETEC.GARSALIX.SharePointExplorer.List.Features.Download.Models
{
    /// <summary>
    /// The documents of one download: one item per SharePoint document, each saved under its file name into the
    /// target folder.
    /// </summary>
    public class DownloadItemCollection : IDownloadItemCollection
    {
        private List<IDownloadItem> items;

        public DownloadItemCollection(ISPItemCollection spItems, IWebServiceContract webServiceContract, string targetFolderPath)
        {
            this.items = new List<IDownloadItem>();

            // A null item collection gives an empty download rather than an exception.
            if (spItems != null)
            {
                foreach (ISPItem spItem in spItems)
                {
                    // Path.GetFileName keeps the text after the last slash or backslash. For
                    // example, FileRef "/sites/a/Docs/report.docx" with target "C:\Temp" gives
                    // "C:\Temp\report.docx". Two items with the same file name map to the same
                    // local path, and a null target folder makes Path.Combine throw
                    // ArgumentNullException.
                    string localPath = Path.Combine(targetFolderPath, Path.GetFileName(spItem.FileRef));
                    this.Add(new DownloadDocumentItem(spItem, webServiceContract, localPath));
                }
            }
        }

        public IDownloadItem this[int index]
        {
            get { return this.items[index]; }
            set { this.items[index] = value; }
        }

        public int Count
        {
            get { return this.items.Count; }
        }

        public bool IsReadOnly
        {
            // The collection always allows Add, Remove and Clear.
            get { return false; }
        }

        public int IndexOf(IDownloadItem item)
        {
            return this.items.IndexOf(item);
        }

        /// <summary>
        /// Gets the item after the given one, or null at the end of the collection.
        /// </summary>
        public IDownloadItem GetNext(IDownloadItem item)
        {
            // IndexOf finds the first occurrence of the item and returns -1 when it is absent. An
            // unknown item therefore gives nextIndex 0, and GetNext returns the first item of a
            // non-empty collection.
            int nextIndex = this.items.IndexOf(item) + 1;

            // With 3 items, the last item has index 2, so nextIndex is 3, the test fails and the
            // method returns null.
            if (this.items.Count > nextIndex)
            {
                return this.items[nextIndex];
            }

            return null;
        }

        public void Add(IDownloadItem item)
        {
            this.items.Add(item);
        }

        public void Clear()
        {
            this.items.Clear();
        }

        public bool Contains(IDownloadItem item)
        {
            return this.items.Contains(item);
        }

        public void CopyTo(IDownloadItem[] array, int arrayIndex)
        {
            this.items.CopyTo(array, arrayIndex);
        }

        public bool Remove(IDownloadItem item)
        {
            return this.items.Remove(item);
        }

        public IEnumerator<IDownloadItem> GetEnumerator()
        {
            return this.items.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return this.items.GetEnumerator();
        }
    }
}
