/*
 * Keeps a list's visible views sorted by display name. Building from XML creates one SPView per
 * child node, drops hidden ones, then sorts once, using the collection itself as the comparer.
 * Add, the indexer setter and Remove do not re-sort, so after later changes callers must call Sort
 * to restore the order.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;

namespace DALTETEC.GARSALIX.SharePoint.Client.Models
{
    public class SPViewCollection : ISPViewCollection, IComparer<ISPView>
    {
        private List<ISPView> views;

        public SPViewCollection()
        {
            views = new List<ISPView>();
        }

        public SPViewCollection(XmlNode xmlViewCollection, ISPList list)
        {
            views = new List<ISPView>();
            SetProperties(xmlViewCollection, list);
        }

        private void SetProperties(XmlNode xmlViewCollection, ISPList list)
        {
            SPView view;

            // Each child node is handed to SPView together with the owning list.
            foreach (XmlNode node in xmlViewCollection)
            {
                view = new SPView(node, list);
                // Only views whose Hidden flag is false are kept.
                if (view != null && view.Hidden == false)
                {
                    this.Add(view);
                }
            }

            // Sorting happens once after all views are added, not on each insert.
            views.Sort(this);
        }

        public void Sort()
        {
            views.Sort(this);
        }

        #region ICollection<SPView> members
        public void Add(ISPView item)
        {
            views.Add(item);
        }

        public void Clear()
        {
            views.Clear();
        }

        public bool Contains(ISPView item)
        {
            return views.Contains(item);
        }

        public void CopyTo(ISPView[] array, int arrayIndex)
        {
            views.CopyTo(array, arrayIndex);
        }

        public int Count
        {
            get
            {
                return views.Count;
            }
        }

        public bool IsReadOnly
        {
            get
            {
                return false;
            }
        }

        public bool Remove(ISPView item)
        {
            return views.Remove(item);
        }

        #endregion


        #region IEnumerable<SPView> members
        public IEnumerator<ISPView> GetEnumerator()
        {
            return views.GetEnumerator();
        }
        #endregion


        #region IEnumerable Members

        IEnumerator IEnumerable.GetEnumerator()
        {
            return views.GetEnumerator();
        }

        #endregion

        public ISPView this[int index]
        {
            get
            {
                return views[index];
            }
            set
            {
                // The setter replaces an entry in place, and the name order holds only if the new
                // view fits that position.
                views[index] = value;
            }
        }

        #region IComparer<SPView> Members

        /// <summary>
        /// The comparison uses string.CompareTo, which is culture-sensitive under the current
        /// culture. For example, "Archive" sorts before "Zeta".
        /// </summary>
        public int Compare(ISPView x, ISPView y)
        {
            return x.DisplayName.CompareTo(y.DisplayName);
        }

        #endregion
    }
}
