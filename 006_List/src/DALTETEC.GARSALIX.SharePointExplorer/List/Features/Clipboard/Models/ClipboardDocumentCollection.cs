/*
 * Mutable collection of clipboard documents built from SharePoint items and one web service
 * contract, with two exports: one FileDescriptor per document, and a ClipboardDocumentList holding
 * each document's FileRef plus the contract.
 */
using System.Collections;
using System.Collections.Generic;
using DALTETEC.GARSALIX.Infrastructure.DragDrop;
using DALTETEC.GARSALIX.SharePoint;
using DALTETEC.GARSALIX.SharePoint.Client;

namespace DALTETEC.GARSALIX.SharePointExplorer.List.Features.Clipboard.Models
{
    public sealed class ClipboardDocumentCollection : IClipboardDocumentCollection
    {
        private List<IClipboardDocument> items;

        /// <summary>
        /// A null spItems gives an empty collection rather than an exception; otherwise each item
        /// is wrapped in a ClipboardDocument with the same contract, in enumeration order.
        /// </summary>
        public ClipboardDocumentCollection(ISPItemCollection spItems, IWebServiceContract webServiceContract)
        {
            items = new List<IClipboardDocument>();

            WebServiceContract = webServiceContract;

            if (spItems != null)
            {
                foreach (var spItem in spItems)
                {
                    Add(new ClipboardDocument(spItem, webServiceContract));
                }
            }
        }

        #region IClipboardDocumentCollection Members

        public int Count
        {
            get
            {
                return items.Count;
            }
        }

        /// <summary>
        /// Always writable: Add, Remove and Clear change the underlying list directly.
        /// </summary>
        public bool IsReadOnly
        {
            get
            {
                return false;
            }
        }

        public IWebServiceContract WebServiceContract { get; private set; }

        public void Add(IClipboardDocument item)
        {
            items.Add(item);
        }

        public void Clear()
        {
            items.Clear();
        }

        public bool Contains(IClipboardDocument item)
        {
            return items.Contains(item);
        }

        public void CopyTo(IClipboardDocument[] array, int arrayIndex)
        {
            items.CopyTo(array, arrayIndex);
        }

        public bool Remove(IClipboardDocument item)
        {
            return items.Remove(item);
        }

        public IEnumerator<IClipboardDocument> GetEnumerator()
        {
            return items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return items.GetEnumerator();
        }

        /// <summary>
        /// One descriptor per item, in list order: three documents give three descriptors, and an
        /// empty collection gives an empty list.
        /// </summary>
        public List<FileDescriptor> GetFileDescriptors()
        {
            var fileDescriptors = new List<FileDescriptor>();

            foreach (var item in items)
            {
                fileDescriptors.Add(item.GetFileDescriptor());
            }

            return fileDescriptors;
        }

        /// <summary>
        /// Keeps only each item's FileRef plus the collection's contract, so the result holds
        /// strings rather than the documents themselves; ClipboardService converts it to bytes for
        /// the clipboard.
        /// </summary>
        public ClipboardDocumentList GetClipboardDocumentList()
        {
            var fileRefs = new List<string>();

            foreach (var item in items)
            {
                fileRefs.Add(item.SPItem.FileRef);
            }

            return new ClipboardDocumentList(fileRefs, WebServiceContract);
        }

        #endregion
    }
}
