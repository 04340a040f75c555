/*
 * Holds the list items returned by a SharePoint list query. The XML constructor reads the rowset
 * response and creates one SPItem for each z:row. It also keeps the rs:data attributes ItemCount
 * and ListItemCollectionPositionNext as strings. Apart from the standard collection members, which
 * pass through to a List, indexers find the first item whose field value equals a given value. Two
 * of them look only at group header items.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace DALTETEC.GARSALIX.SharePoint.Client.Models
{
    public class SPItemCollection : ISPItemCollection
    {
        private List<ISPItem> items;

        public SPItemCollection()
        {
            items = new List<ISPItem>();
        }

        public SPItemCollection(ISPList spList, ISPView spView, ISPFieldCollection spFields, XmlNode xmlItemCollection)
        {
            items = new List<ISPItem>();
            SetProperties(spList, spView, spFields, xmlItemCollection);
        }

        private void SetProperties(ISPList spList, ISPView spView, ISPFieldCollection fields, XmlNode xmlItemCollection)
        {
            // These prefixes match the rowset namespaces in the response, so the XPath queries
            // below only work with them registered.
            XmlNamespaceManager ns = new System.Xml.XmlNamespaceManager(xmlItemCollection.OwnerDocument.NameTable);
            ns.AddNamespace("rs", "urn:schemas-microsoft-com:rowset");
            ns.AddNamespace("z", "#RowsetSchema");
            ns.AddNamespace("rootNS", "http://schemas.microsoft.com/sharepoint/soap");

            // The path starts with //, so it searches the whole owner document rather than only
            // below xmlItemCollection. The same holds for the row query.
            XmlNode xmlData = xmlItemCollection.SelectSingleNode("//rs:data", ns);
            if (xmlData != null && xmlData.Attributes != null && xmlData.Attributes.Count > 0)
            {
                if (xmlData.Attributes["ItemCount"] != null)
                    this.ItemCount = xmlData.Attributes["ItemCount"].Value;

                // Stored as returned. The value marks where the next page of results starts, and
                // stays null when the attribute is absent.
                if (xmlData.Attributes["ListItemCollectionPositionNext"] != null)
                    this.ListItemCollectionPositionNext = xmlData.Attributes["ListItemCollectionPositionNext"].Value;                
            }

            XmlNodeList xmlRows = xmlItemCollection.SelectNodes("//z:row", ns);

            // Items keep the order of the rows in the XML.
            foreach (XmlNode xmlRow in xmlRows)
                this.Add(new SPItem(spList, spView, fields, xmlRow));
        }

        public void Add(ISPItem item)
        {
            items.Add(item);
        }

        public void Clear()
        {
            items.Clear();
        }

        public bool Contains(ISPItem item)
        {
            return items.Contains(item);
        }

        public void CopyTo(ISPItem[] array, int arrayIndex)
        {
            items.CopyTo(array, arrayIndex);
        }

        public int Count
        {
            get { return items.Count; }
        }

        public bool IsReadOnly
        {
            get { return false; }
        }

        public bool Remove(ISPItem item)
        {
            return items.Remove(item);
        }

        public IEnumerator<ISPItem> GetEnumerator()
        {
            return ((IEnumerable<ISPItem>)items).GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return ((System.Collections.IEnumerable)items).GetEnumerator();
        }

        public ISPItem this[int index]
        {
            get
            {
                return items[index];
            }
            set
            {
                items[index] = value;
            }
        }

        /// <summary>
        /// A linear search that returns the first match, or null when none is found. It compares
        /// with Equals on the item's value, so the types must match: a string "5" does not equal an
        /// int 5.
        /// </summary>
        public ISPItem this[ISPField field, object value]
        {
            get
            {
                ISPItem item = null;
                foreach (ISPItem i in items)
                {
                    if (i[field.InternalName].Equals(value))
                    {
                        item = i;
                        break;
                    }
                }

                return item;
            }
        }

        /// <summary>
        /// Only items with IsGroup set are considered, so this finds group headers and not the rows
        /// inside them.
        /// </summary>
        public ISPItem this[ISPQueryGroupByField groupByField, object value]
        {
            get
            {
                ISPItem item = null;
                foreach (ISPItem i in items)
                {
                    if (i.IsGroup && i[groupByField.Field.InternalName].Equals(value))
                    {
                        item = i;
                        break;
                    }
                }

                return item;
            }
        }

        /// <summary>
        /// Finds a second-level group header: both grouping fields must match, each against its own
        /// value.
        /// </summary>
        public ISPItem this[ISPQueryGroupByField groupByField1, object value1, ISPQueryGroupByField groupByField2, object value2]
        {
            get
            {
                ISPItem item = null;
                foreach (ISPItem i in items)
                {
                    if (i.IsGroup && 
                        i[groupByField1.Field.InternalName].Equals(value1) && 
                        i[groupByField2.Field.InternalName].Equals(value2))
                    {
                        item = i;
                        break;
                    }
                }

                return item;
            }
        }

        public string ItemCount
        {
            get;
            set;
        }

        public string ListItemCollectionPositionNext
        {
            get;
            set;
        }
    }
}
