/*
 * Holds the ordered sort keys of a list query and converts them to and from an OrderBy XML
 * element. SetProperties reads each child node's Name and Ascending attributes, resolves the name
 * through the list's field collection and appends the result. ToXml writes each entry back as a
 * FieldRef carrying the field's internal name and the boolean's string form. Entries keep
 * insertion order, and that is the order in which they are written, so the first entry is the
 * primary sort key. The collection members pass straight through to a private list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;

namespace DALTETEC.GARSALIX.SharePoint.Client.Models
{
    public class SPQueryOrderByFieldCollection : ISPQueryOrderByFieldCollection
    {
        private List<ISPQueryOrderByField> orderByFields;

        public SPQueryOrderByFieldCollection()
        {
            orderByFields = new List<ISPQueryOrderByField>();
        }

        public SPQueryOrderByFieldCollection(XmlNode xmlOrderBy, ISPList list)
        {
            orderByFields = new List<ISPQueryOrderByField>();
            // The list is created before SetProperties runs because SetProperties appends through
            // Add.
            SetProperties(xmlOrderBy, list);
        }

        #region ICollection<SPQueryOrderByField> Members

        public void Add(ISPQueryOrderByField item)
        {
            orderByFields.Add(item);
        }

        public void Clear()
        {
            orderByFields.Clear();
        }

        public bool Contains(ISPQueryOrderByField item)
        {
            return orderByFields.Contains(item);
        }

        public void CopyTo(ISPQueryOrderByField[] array, int arrayIndex)
        {
            orderByFields.CopyTo(array, arrayIndex);
        }

        public int Count
        {
            get
            {
                return orderByFields.Count;
            }
        }

        public bool IsReadOnly
        {
            get
            {
                return false;
            }
        }

        public bool Remove(ISPQueryOrderByField item)
        {
            return orderByFields.Remove(item);
        }

        #endregion

        #region IEnumerable<SPQueryOrderByField> Members

        public IEnumerator<ISPQueryOrderByField> GetEnumerator()
        {
            return orderByFields.GetEnumerator();
        }

        #endregion

        #region IEnumerable Members

        IEnumerator IEnumerable.GetEnumerator()
        {
            return orderByFields.GetEnumerator();
        }

        #endregion

        public void SetProperties(XmlNode xmlOrderBy, ISPList list)
        {
            // A null node leaves the collection as it is. Entries are appended without clearing,
            // so calling this again on a filled collection adds a second set.
            if (xmlOrderBy != null)
            {
                foreach (XmlNode field in xmlOrderBy.ChildNodes)
                {
                    // When the Name attribute is absent, the empty string is passed to the field
                    // lookup as is.
                    string name = string.Empty;
                    // The default is ascending. For example, a FieldRef with no Ascending
                    // attribute gives true, Ascending="FALSE" gives false, and any value other
                    // than "True" in some casing, such as "1", also gives false.
                    string ascending = bool.TrueString;
                    XmlAttribute attrib1 = field.Attributes["Name"];
                    if (attrib1 != null)
                    {
                        name = attrib1.Value;
                    }
                    XmlAttribute attrib2 = field.Attributes["Ascending"];
                    if (attrib2 != null)
                    {
                        ascending = attrib2.Value;
                    }
                    // The Field comes from the list's field indexer using the attribute's name, so
                    // the list must already have its fields loaded.
                    this.Add(new SPQueryOrderByField()
                    {
                        Field = list.Fields[name],
                        Ascending = bool.TrueString.Equals(ascending, StringComparison.InvariantCultureIgnoreCase)
                    });
                }
            }
        }

        public XmlNode ToXml(XmlDocument xmlDocument)
        {
            // Null is returned when the collection is empty, so callers must check for it before
            // appending the result to a parent node.
            XmlNode xmlOrderBy = null;

            if (this.Count > 0)
            {
                xmlOrderBy = xmlDocument.CreateElement("OrderBy");
                foreach (var orderBy in this)
                {
                    XmlNode xmlFieldRef = xmlDocument.CreateElement("FieldRef");
                    xmlOrderBy.AppendChild(xmlFieldRef);
                    
                    XmlAttribute attribName = xmlDocument.CreateAttribute("Name");
                    // The resolved field's InternalName is written, not the name that was read
                    // from the XML.
                    attribName.Value = orderBy.Field.InternalName;
                    xmlFieldRef.Attributes.Append(attribName);

                    XmlAttribute attribAscending = xmlDocument.CreateAttribute("Ascending");
                    // bool.ToString yields "True" or "False", which SetProperties parses back
                    // case-insensitively.
                    attribAscending.Value = orderBy.Ascending.ToString();
                    xmlFieldRef.Attributes.Append(attribAscending);
                }
            }

            return xmlOrderBy;          
        }
    }
}
