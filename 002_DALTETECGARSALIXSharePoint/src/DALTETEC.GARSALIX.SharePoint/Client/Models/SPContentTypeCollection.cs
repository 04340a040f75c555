/*
 * A content type collection that wraps a List<ISPContentType>; it can be filled from the children
 * of a ContentTypes element or item by item. Each member passes straight through to the list, so
 * the order is the order of adding, duplicates are kept, and nothing is sorted or checked.
 */
using System.Collections;
using System.Collections.Generic;
using System.Xml;

namespace DALTETEC.GARSALIX.SharePoint.Client.Models
{
    /// <summary>
    /// Represents the content types of a list (as GetListContentTypes returns them).
    /// </summary>
    public class SPContentTypeCollection : ISPContentTypeCollection
    {
        private List<ISPContentType> items;

        public SPContentTypeCollection()
        {
            this.items = new List<ISPContentType>();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SPContentTypeCollection"/> class from a ContentTypes element.
        /// </summary>
        /// <param name="xmlContentTypes">The ContentTypes element.</param>
        public SPContentTypeCollection(XmlNode xmlContentTypes)
        {
            // The node must not be null. Of its direct children, only elements whose local name is
            // ContentType are kept, whatever their namespace, so text, whitespace and other
            // elements are skipped; each one is parsed by the SPContentType constructor.
            this.items = new List<ISPContentType>();

            foreach (XmlNode xmlContentType in xmlContentTypes.ChildNodes)
            {
                if (xmlContentType.NodeType == XmlNodeType.Element && xmlContentType.LocalName == "ContentType")
                {
                    this.Add(new SPContentType(xmlContentType));
                }
            }
        }

        public ISPContentType this[int index]
        {
            // Indexes the inner list, so an index below 0 or at Count or above throws
            // ArgumentOutOfRangeException.
            get { return this.items[index]; }
            set { this.items[index] = value; }
        }

        #region ICollection<ISPContentType> Members

        public void Add(ISPContentType item)
        {
            this.items.Add(item);
        }

        public void Clear()
        {
            this.items.Clear();
        }

        /// <summary>
        /// Matches through the items' Equals, as List&lt;T&gt;.Contains does; Remove below takes
        /// out only the first match.
        /// </summary>
        public bool Contains(ISPContentType item)
        {
            return this.items.Contains(item);
        }

        public void CopyTo(ISPContentType[] array, int arrayIndex)
        {
            this.items.CopyTo(array, arrayIndex);
        }

        public int Count
        {
            get { return this.items.Count; }
        }

        public bool IsReadOnly
        {
            get { return false; }
        }

        public bool Remove(ISPContentType item)
        {
            return this.items.Remove(item);
        }

        public IEnumerator<ISPContentType> GetEnumerator()
        {
            return this.items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.items.GetEnumerator();
        }

        #endregion
    }
}
