/*
 * List-backed collection of versioning items in insertion order; it allows duplicates and null
 * entries and can always be changed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DALTETEC.GARSALIX.SharePoint.Client;
using DALTETEC.GARSALIX.SharePointExplorer.List.Features.Versioning.Services;

namespace DALTETEC.GARSALIX.SharePointExplorer.List.Features.Versioning.Models
{
    public class VersioningItemCollection : IVersioningItemCollection
    {
        /// <summary>
        /// Backing list; all members pass straight through to it.
        /// </summary>
        private List<IVersioningItem> items;

        public VersioningItemCollection()
        {
            items = new List<IVersioningItem>();
        }

        public int Count
        {
            get { return items.Count; }
        }

        public bool IsReadOnly
        {
            // Always writable; Add, Remove and Clear change the backing list directly.
            get { return false; }
        }

        public void Add(IVersioningItem item)
        {
            items.Add(item);
        }

        public void Clear()
        {
            items.Clear();
        }

        public bool Contains(IVersioningItem item)
        {
            return items.Contains(item);
        }

        public void CopyTo(IVersioningItem[] array, int arrayIndex)
        {
            items.CopyTo(array, arrayIndex);
        }

        public bool Remove(IVersioningItem item)
        {
            return items.Remove(item);
        }

        public IEnumerator<IVersioningItem> GetEnumerator()
        {
            return items.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return items.GetEnumerator();
        }
    }
}
