/*
 * Keeps SxView items in an ordered, growable list and exposes them through ICollection and an
 * index. Every member forwards to the private list, so enumeration follows insertion order and
 * duplicates and nulls are accepted.
 */
namespace DALTETEC.GARSALIX.SharePoint.Sx
{
    using System.Collections;
    using System.Collections.Generic;

    public class SxViewCollection : ICollection<SxView>
    {
        #region Private Fields

        private List<SxView> items;

        #endregion

        #region Constructors and Destructors

        public SxViewCollection()
        {
            items = new List<SxView>();
        }

        #endregion


        #region Public Properties

        public SxView this[int index]
        {
            // An index outside 0 to Count-1 throws from the underlying list, for reads and writes
            // alike.
            get { return items[index]; }
            set { items[index] = value; }
        }

        public int Count
        {
            get { return items.Count; }
        }

        public bool IsReadOnly
        {
            get { return false; }
        }

        #endregion

        #region Public Methods and Operators

        public void Add(SxView item)
        {
            items.Add(item);
        }

        public void Clear()
        {
            items.Clear();
        }

        public bool Contains(SxView item)
        {
            // Uses the list's equality check, which is reference equality unless SxView overrides
            // Equals.
            return items.Contains(item);
        }

        public void CopyTo(SxView[] array, int arrayIndex)
        {
            items.CopyTo(array, arrayIndex);
        }

        public bool Remove(SxView item)
        {
            // Drops only the first matching item and returns false when nothing matched.
            return items.Remove(item);
        }

        public IEnumerator<SxView> GetEnumerator()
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
