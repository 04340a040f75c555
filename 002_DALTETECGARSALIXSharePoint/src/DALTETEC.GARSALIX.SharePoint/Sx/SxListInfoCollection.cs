/*
 * Keeps the list descriptions of a web in insertion order and adds a lookup by the server relative
 * URL of each list's root folder. All other members pass straight through to a private List.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace DALTETEC.GARSALIX.SharePoint.Sx
{
    /// <summary>
    /// Represents the lists of a web.
    /// </summary>
    public class SxListInfoCollection : ICollection<SxListInfo>, IEnumerable<SxListInfo>, IEnumerable
    {
        /// <summary>
        /// Created in the constructor and never replaced, so it is never null.
        /// </summary>
        private List<SxListInfo> items;

        public SxListInfoCollection()
        {
            items = new List<SxListInfo>();
        }

        /// <summary>
        /// Gets the list whose root folder has the given server relative URL, or null.
        /// </summary>
        /// <param name="url">The server relative URL of the root folder.</param>
        public SxListInfo this[string url]
        {
            // The lookup walks the items in order and returns the first whose RootFolderUrl equals
            // url, ignoring case, so with duplicate URLs the earlier entry wins. Items with a null
            // RootFolderUrl never match, and a null url matches nothing, which gives null. Each
            // call is a linear scan.
            get
            {
                SxListInfo listInfo = null;

                foreach (var item in items)
                {
                    if (item.RootFolderUrl != null && item.RootFolderUrl.Equals(url, StringComparison.OrdinalIgnoreCase))
                    {
                        listInfo = item;
                        break;
                    }
                }

                return listInfo;
            }
        }

        #region ICollection<SxListInfo> Members

        public int Count
        {
            get
            {
                return items.Count;
            }
        }

        /// <summary>
        /// Always false, so the collection can be changed freely.
        /// </summary>
        public bool IsReadOnly
        {
            get
            {
                return false;
            }
        }

        public void Add(SxListInfo item)
        {
            items.Add(item);
        }

        public void Clear()
        {
            items.Clear();
        }

        /// <summary>
        /// Contains and Remove compare using the default equality comparer of SxListInfo.
        /// </summary>
        public bool Contains(SxListInfo item)
        {
            return items.Contains(item);
        }

        public void CopyTo(SxListInfo[] array, int arrayIndex)
        {
            items.CopyTo(array, arrayIndex);
        }

        public bool Remove(SxListInfo item)
        {
            return items.Remove(item);
        }

        #endregion

        #region IEnumerable Members

        public IEnumerator<SxListInfo> GetEnumerator()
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
