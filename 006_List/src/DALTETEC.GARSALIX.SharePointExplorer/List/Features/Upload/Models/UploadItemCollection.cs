/*
 * Keeps the items of an upload in a plain list in insertion order and exposes them as a collection
 * with index access. GetNext walks the list one item at a time and Split cuts it into consecutive
 * groups of a fixed size.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DALTETEC.GARSALIX.SharePointExplorer.List.Features.Upload.Services;
using System.Collections;
using DALTETEC.GARSALIX.Infrastructure;

namespace DALTETEC.GARSALIX.SharePointExplorer.List.Features.Upload.Models
{
    public class UploadItemCollection : IUploadItemCollection
    {
        private List<IUploadItem> uploads;

        public UploadItemCollection()
        {
            uploads = new List<IUploadItem>();
        }

        public void Add(IUploadItem item)
        {
            uploads.Add(item);
        }

        public void Clear()
        {
            uploads.Clear();
        }

        public bool Contains(IUploadItem item)
        {
            return uploads.Contains(item);
        }

        public void CopyTo(IUploadItem[] array, int arrayIndex)
        {
            uploads.CopyTo(array, arrayIndex);
        }

        public int Count
        {
            get { return uploads.Count; }
        }

        public bool IsReadOnly
        {
            get { return false; }
        }

        public bool Remove(IUploadItem item)
        {
            return uploads.Remove(item);
        }

        public IEnumerator<IUploadItem> GetEnumerator()
        {
            return uploads.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return uploads.GetEnumerator();
        }

        public IUploadItem this[int index]
        {
            get { return uploads[index]; }
            set { uploads[index] = value; }
        }

        public int IndexOf(IUploadItem item)
        {
            return uploads.IndexOf(item);
        }

        /// <summary>
        /// An item not in the list gives IndexOf -1 and so returns the first item, or null for an
        /// empty list; the last item returns null.
        /// </summary>
        public IUploadItem GetNext(IUploadItem item)
        {
            int index = uploads.IndexOf(item);
            int nextIndex = index + 1;
            if (uploads.Count > nextIndex)
            {
                return uploads[nextIndex];
            }

            return null;
        }

        /// <summary>
        /// 일정 개수로 업로드 작업 목록을 분리
        /// </summary>
        /// <param name="count">분리할 개수</param>
        /// <returns>업로드 작업 목록</returns>
        public List<IUploadItemCollection> Split(int count)
        {
            List<IUploadItemCollection> uploadingItems = new List<IUploadItemCollection>();

            uploadingItems.Add(new UploadItemCollection());
            // Starting one above count delays the first split by one step, so the first group also
            // holds count items.
            int cnt = count + 1;
            for (int i = 0; i < uploads.Count; i++)
            {
                cnt--;
                if (cnt == 0)
                {
                    uploadingItems.Add(new UploadItemCollection());
                    cnt = count;
                }

                uploadingItems[uploadingItems.Count - 1].Add(uploads[i]);
            }

            return uploadingItems;
        }
    }
}
