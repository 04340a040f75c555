/*
 * Wraps a private List<SPNavigationElement> as a mutable, serializable collection. The standard
 * collection members forward straight to that list, and the class adds positional insert, bulk
 * append and a lookup by URL. Order follows the calls to Add, AddRange and Insert, and duplicates
 * are kept just as the list keeps them.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace DALTETEC.GARSALIX.SharePoint.Client.Models
{
    [Serializable]
    public class SPNavigationElementCollection : ISPNavigationElementCollection
    {
        #region Private Fields

        /// <summary>
        /// Backing store for every member. It is created empty in the constructor and never
        /// reassigned afterward.
        /// </summary>
        private List<SPNavigationElement> items;

        #endregion

        #region Constructors

        public SPNavigationElementCollection()
        {
            this.items = new List<SPNavigationElement>();
        }
         #endregion

        #region ICollection<SPNavigationElement> Implementation

        public void Add(SPNavigationElement item)
        {
            this.items.Add(item);
        }

        public void Clear()
        {
            this.items.Clear();
        }

        public bool Contains(SPNavigationElement item)
        {
            return this.items.Contains(item);
        }

        public void CopyTo(SPNavigationElement[] array, int arrayIndex)
        {
            this.items.CopyTo(array, arrayIndex);
        }

        public int Count
        {
            get { return this.items.Count; }
        }

        public bool IsReadOnly
        {
            // Reports the collection as writable because Add, Remove, Clear, Insert and the
            // positional setter all change the backing list.
            get { return false; }
        }

        public bool Remove(SPNavigationElement item)
        {
            return this.items.Remove(item);
        }

        #endregion

        #region IEnumerable<SPNavigationElement> Implementation

        public IEnumerator<SPNavigationElement> GetEnumerator()
        {
            return this.items.GetEnumerator();
        }

        #endregion

        #region Implementation of IEnumerable

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return this.items.GetEnumerator();
        }


        #endregion

        #region ISPNavigationElementCollection Implementation

        /// <summary>
        /// Positional access. An index outside 0..Count-1 makes the list throw
        /// ArgumentOutOfRangeException on both get and set.
        /// </summary>
        public SPNavigationElement this[int index]
        {
            get { return this.items[index]; }
            set { this.items[index] = value; }
        }

        /// <summary>
        /// Scans the list from the start and returns the first element whose Url compares equal to
        /// the argument, or null when none matches. For example, with URLs "/a", "/b", "/a", a
        /// lookup of "/a" yields the element at index 0. The setter always throws
        /// NotSupportedException, so elements can be replaced only by position.
        /// </summary>
        public SPNavigationElement this[string url]
        {
            get
            {
                SPNavigationElement result = null;

                foreach(SPNavigationElement item in this.items)
                {
                    if(item.Url == url)
                    {
                        result = item;
                        break;
                    }
                }

                return result;
            }
            set
            {
                throw new NotSupportedException();
            }
        }

        /// <summary>
        /// The index may equal Count, which appends. Outside 0..Count, List.Insert throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public void Insert(int index, SPNavigationElement element)
        {
            this.items.Insert(index, element);
        }

        /// <summary>
        /// Appends the sequence, in its enumeration order, after the existing items. A null
        /// sequence makes List.AddRange throw ArgumentNullException.
        /// </summary>
        public void AddRange(IEnumerable<SPNavigationElement> collection)
        {
            items.AddRange(collection);
        }

        #endregion        
    }
}
