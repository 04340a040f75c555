/*
 * Holds one page of list items, as built by GetListItemsInternal, together with the position
 * needed to ask for the page after it. Every collection member passes straight through to a
 * private List, so items keep the order they were added in, and duplicates and null entries are
 * allowed.
 */
namespace DALTETEC.GARSALIX.SharePoint.Sx
{
    using System.Collections;
    using System.Collections.Generic;

    /// <summary>
    /// Represents a page of list items read through the client object model.
    /// </summary>
    public class SxItemCollection : ICollection<SxItem>
    {
        #region Private Fields

        /// <summary>
        /// Created in the constructor and never replaced, so it is never null.
        /// </summary>
        private List<SxItem> items;

        #endregion

        #region Constructors

        public SxItemCollection()
        {
            items = new List<SxItem>();
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets or sets the position of the next page, or null on the last page.
        /// </summary>
        public SxListItemCollectionPosition ListItemCollectionPosition { get; set; }

        /// <summary>
        /// Out-of-range indexes throw ArgumentOutOfRangeException, as List does.
        /// </summary>
        public SxItem this[int index]
        {
            get { return items[index]; }
            set { items[index] = value; }
        }

        #endregion

        #region ICollection<SxItem> Members

        public int Count
        {
            get { return items.Count; }
        }

        /// <summary>
        /// Always false, so callers may add and remove items.
        /// </summary>
        public bool IsReadOnly
        {
            get { return false; }
        }

        public void Add(SxItem item)
        {
            items.Add(item);
        }

        public void Clear()
        {
            items.Clear();
        }

        /// <summary>
        /// Contains and Remove compare using the default equality comparer of SxItem.
        /// </summary>
        public bool Contains(SxItem item)
        {
            return items.Contains(item);
        }

        public void CopyTo(SxItem[] array, int arrayIndex)
        {
            items.CopyTo(array, arrayIndex);
        }

        public bool Remove(SxItem item)
        {
            return items.Remove(item);
        }

        public IEnumerator<SxItem> GetEnumerator()
        {
            return items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return items.GetEnumerator();
        }

        #endregion
    }
}
