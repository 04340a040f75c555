/*
 * Keeps a mutable list of OutlookFolderInfo by forwarding each ICollection member to a private
 * List. It therefore keeps insertion order and allows duplicates, Contains and Remove use the
 * element's equality, and Remove drops only the first match.
 */
namespace DALTETEC.GARSALIX.Outlook
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;


    public class OutlookFolderInfoCollection : ICollection<OutlookFolderInfo>
    {
        /// <summary>
        /// Created in the constructor and never reassigned, so it is never null.
        /// </summary>
        private List<OutlookFolderInfo> items;

        #region Constructor

        public OutlookFolderInfoCollection()
        {
            this.items = new List<OutlookFolderInfo>();
        }

        #endregion

        #region Properties (ICollection<OutlookFolderInfo> Members)

        public int Count
        {
            get
            {
                return this.items.Count;
            }
        }

        public bool IsReadOnly
        {
            get
            {
                // Always false: callers may add, remove and clear freely.
                return false;
            }
        }

        #endregion

        #region Methods (ICollection<OutlookFolderInfo> Members)

        public void Add(OutlookFolderInfo item)
        {
            this.items.Add(item);
        }

        public void Clear()
        {
            this.items.Clear();
        }

        public bool Contains(OutlookFolderInfo item)
        {
            return this.items.Contains(item);
        }

        public void CopyTo(OutlookFolderInfo[] array, int arrayIndex)
        {
            // Throws, as List does, when the array is null or too short from arrayIndex onward.
            this.items.CopyTo(array, arrayIndex);
        }

        public bool Remove(OutlookFolderInfo item)
        {
            return this.items.Remove(item);
        }

        #endregion

        #region Methods (IEnumerable<OutlookFolderInfo> Members)

        public IEnumerator<OutlookFolderInfo> GetEnumerator()
        {
            // Returns the list's own enumerator, so adding, removing or clearing during a foreach
            // throws on the next step.
            return this.items.GetEnumerator();
        }

        #endregion

        #region Methods (IEnumerable Members)

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.items.GetEnumerator();
        }

        #endregion
    }
}
