/*
 * Mutable, ordered collection of search result items that meets ICollection by delegating every
 * member to a private list. Items keep insertion order. Duplicates and nulls are accepted as the
 * list accepts them. Contains and Remove use the item type's equality, which is reference equality
 * unless SxSearchResultItem overrides it.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace DALTETEC.GARSALIX.SharePoint.Sx
{
    public class SxSearchResult : ICollection<SxSearchResultItem>, IEnumerable<SxSearchResultItem>, IEnumerable
    {
        private List<SxSearchResultItem> items;

        public SxSearchResult()
        {
            items = new List<SxSearchResultItem>();
        }

        #region ICollection<SxSearchResultItem> Members

        public void Add(SxSearchResultItem item)
        {
            items.Add(item);
        }

        public void Clear()
        {
            items.Clear();
        }

        public bool Contains(SxSearchResultItem item)
        {
            return items.Contains(item);
        }

        public void CopyTo(SxSearchResultItem[] array, int arrayIndex)
        {
            items.CopyTo(array, arrayIndex);
        }

        public int Count
        {
            get
            {
                return items.Count;
            }
        }

        public bool IsReadOnly
        {
            get
            {
                // Always writable, so consumers may add, remove or clear items after results are
                // filled.
                return false;
            }
        }

        public bool Remove(SxSearchResultItem item)
        {
            // Only the first matching occurrence is removed. Remove returns false when the item is
            // not present.
            return items.Remove(item);
        }

        public IEnumerator<SxSearchResultItem> GetEnumerator()
        {
            return items.GetEnumerator();
        }

        #endregion

        #region IEnumerable Members

        IEnumerator IEnumerable.GetEnumerator()
        {
            return items.GetEnumerator();
        }

        #endregion
    }
}
