/*
 * Mutable collection of navigation nodes. Every ICollection member is forwarded to an inner List,
 * so insertion order is kept.
 */
namespace DALTETEC.GARSALIX.SharePoint.Sx
{
	using System;
	using System.Collections.Generic;
	using System.Linq;

	public class SxNavigationNodeCollection : ICollection<SxNavigationNode>
	{
		private List<SxNavigationNode> items;

		public SxNavigationNodeCollection()
		{
			items = new List<SxNavigationNode>();
		}

        #region ICollection<SxNavigationNode> Members

        public int Count
        {
            get { return items.Count; }
        }

        public bool IsReadOnly
        {
            get { return false; }
        }

        /// <summary>
        /// Null items and duplicates are stored as given.
        /// </summary>
        public void Add(SxNavigationNode item)
        {
            items.Add(item);
        }

        public void Clear()
        {
            items.Clear();
        }

        /// <summary>
        /// Uses the node type's equality. Remove deletes only the first matching occurrence.
        /// </summary>
        public bool Contains(SxNavigationNode item)
        {
            return items.Contains(item);
        }

        public void CopyTo(SxNavigationNode[] array, int arrayIndex)
        {
            items.CopyTo(array, arrayIndex);
        }

        public bool Remove(SxNavigationNode item)
        {
            return items.Remove(item);
        }

        public IEnumerator<SxNavigationNode> GetEnumerator()
        {
            return items.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return items.GetEnumerator();
        }

        #endregion

    }
}
