using System.Collections.Generic;
using System.Xml;

namespace DALTETEC.GARSALIX.SharePoint.Client.Models
{
    /// <summary>
    /// Ordered set of GroupBy field references, plus the Collapse and GroupLimit settings.
    /// SetProperties reads them from a GroupBy element, and ToXml writes them back in the same
    /// order.
    /// </summary>
    public class SPQueryGroupByFieldCollection : ISPQueryGroupByFieldCollection
    {
        private List<ISPQueryGroupByField> groupByFields;

        public SPQueryGroupByFieldCollection()
        {
            groupByFields = new List<ISPQueryGroupByField>();
            // Collapse defaults to true and GroupLimit to 0. Parsing keeps these values when the
            // attributes are absent.
            Collapse = true;
        }

        public SPQueryGroupByFieldCollection(XmlNode xmlGroupBy, ISPList list)
        {
            groupByFields = new List<ISPQueryGroupByField>();
            Collapse = true;

            // The defaults must be set before parsing, because SetProperties only overwrites
            // values whose attributes are present.
            SetProperties(xmlGroupBy, list);
        }

        #region ICollection Members

        /// <summary>
        /// Adds a GroupBy field to the collection.
        /// </summary>
        /// <param name="item">The Field to add to the collection.</param>
        public void Add(ISPQueryGroupByField item)
        {
            groupByFields.Add(item);
        }

        /// <summary>
        /// Clears the GroupBy fields collection.
        /// </summary>
        public void Clear()
        {
            groupByFields.Clear();
        }

        /// <summary>
        /// Determines whether [contains] the specified item.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <returns>
        /// 	<c>true</c> if [contains] the specified item; otherwise, <c>false</c>.
        /// </returns>
        public bool Contains(ISPQueryGroupByField item)
        {
            return groupByFields.Contains(item);
        }

        /// <summary>
        /// Copies to.
        /// </summary>
        /// <param name="array">The array.</param>
        /// <param name="arrayIndex">Index of the array.</param>
        public void CopyTo(ISPQueryGroupByField[] array, int arrayIndex)
        {
            groupByFields.CopyTo(array, arrayIndex);
        }

        /// <summary>
        /// Gets the count.
        /// </summary>
        /// <value>The count.</value>
        public int Count
        {
            get { return groupByFields.Count; }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is read only.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this instance is read only; otherwise, <c>false</c>.
        /// </value>
        public bool IsReadOnly
        {
            get { return false; }
        }

        /// <summary>
        /// Removes the specified item.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <returns></returns>
        public bool Remove(ISPQueryGroupByField item)
        {
            return groupByFields.Remove(item);
        }

        #endregion ICollection Members

        #region IEnumerable Members 

        /// <summary>
        /// Returns an enumerator that iterates through a collection.
        /// </summary>
        /// <returns>
        /// An <see cref="T:System.Collections.IEnumerator"/> object that can be used to iterate through the collection.
        /// </returns>
        public IEnumerator<ISPQueryGroupByField> GetEnumerator()
        {
            return groupByFields.GetEnumerator();
        }

        #endregion IEnumerable Members

        #region IEnumerable Members

        /// <summary>
        /// Returns an enumerator that iterates through a collection.
        /// </summary>
        /// <returns>
        /// An <see cref="T:System.Collections.IEnumerator"/> object that can be used to iterate through the collection.
        /// </returns>
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return groupByFields.GetEnumerator();
        }

        #endregion IEnumerable Members

        #region ISPQueryFieldCollection Members

        /// <summary>
        /// Gets the <see cref="DALTETEC.GARSALIX.SharePoint.Client.Models.ISPQueryGroupByField"/> at the specified index.
        /// </summary>
        public ISPQueryGroupByField this[int index]
        {
            get
            {
                // The getter returns null for an out-of-range index instead of throwing, unlike
                // the setter below.
                if (index > -1 && index < groupByFields.Count)
                {
                    return groupByFields[index];
                }

                return null;
            }
            set
            {
                if (index > -1 && index < groupByFields.Count)
                {
                    groupByFields[index] = value;
                }
                else
                {
                    // The setter only replaces an existing slot and never appends, so use Add to
                    // grow the collection.
                    throw new System.IndexOutOfRangeException("GroupBy field index.");
                }
            }
        }

        #endregion ISPQueryFieldCollection Members

        /// <summary>
        /// Populates all GroupBy related properties.
        /// </summary>
        /// <param name="xmlGroupBy">The XML node representing the GroupBy.</param>
        public void SetProperties(XmlNode xmlGroupBy, ISPList list)
        {
            if (xmlGroupBy != null)
            {
                var collapseAtt = xmlGroupBy.Attributes["Collapse"];
                if (collapseAtt != null)
                {
                    // Only "true" in any casing gives true; any other value, including an empty
                    // one, sets Collapse to false.
                    Collapse = bool.TrueString.Equals(collapseAtt.Value, System.StringComparison.InvariantCultureIgnoreCase);
                }

                var groupLimitAtt = xmlGroupBy.Attributes["GroupLimit"];
                int groupLimit;
                // A missing or non-numeric GroupLimit is ignored, and the current value is kept.
                if (groupLimitAtt != null && int.TryParse(groupLimitAtt.Value, out groupLimit))
                {
                    GroupLimit = groupLimit;
                }

                // Every child node is read as a field reference; its element name is not checked.
                foreach (XmlNode xmlFieldRef in xmlGroupBy.ChildNodes)
                {
                    string fieldName = string.Empty;
                    // Ascending defaults to true when the attribute is absent. A missing Name
                    // leaves an empty name for the lookup.
                    string fieldAsc = bool.TrueString;

                    XmlAttribute fieldNameAtt = xmlFieldRef.Attributes["Name"];
                    if (fieldNameAtt != null)
                    {
                        fieldName = fieldNameAtt.Value;
                    }

                    XmlAttribute fieldAscAtt = xmlFieldRef.Attributes["Ascending"];
                    if (fieldAscAtt != null)
                    {
                        fieldAsc = fieldAscAtt.Value;
                    }

                    // ToXml reads Field.InternalName, so every entry added here needs a non-null
                    // Field.
                    Add(new SPQueryGroupByField { Field = list.Fields[fieldName], Ascending = bool.TrueString.Equals(fieldAsc, System.StringComparison.InvariantCultureIgnoreCase) });
                }
            }
        }

        public XmlNode ToXml(XmlDocument xmlDocument)
        {
            XmlNode nodeGroupBy = null;

            // An empty collection returns null rather than an empty GroupBy element, so callers
            // must check for null.
            if (this.Count > 0)
            {
                nodeGroupBy = xmlDocument.CreateElement("GroupBy");
                var attrCollapse = xmlDocument.CreateAttribute("Collapse");
                // bool.ToString writes "True" or "False", which SetProperties reads
                // case-insensitively, so the value survives a round trip.
                attrCollapse.Value = Collapse.ToString();
                nodeGroupBy.Attributes.Append(attrCollapse);

                var attrGroupLimit = xmlDocument.CreateAttribute("GroupLimit");
                // Always written, even when it is 0.
                attrGroupLimit.Value = GroupLimit.ToString();
                nodeGroupBy.Attributes.Append(attrGroupLimit);

                // Fields are written in collection order, which is the order SetProperties read
                // them.
                foreach (var field in this)
                {
                    XmlNode nodeFieldRef = xmlDocument.CreateElement("FieldRef");
                    nodeGroupBy.AppendChild(nodeFieldRef);

                    var attrName = xmlDocument.CreateAttribute("Name");
                    attrName.Value = field.Field.InternalName;
                    nodeFieldRef.Attributes.Append(attrName);

                    var attrAsc = xmlDocument.CreateAttribute("Ascending");
                    attrAsc.Value = field.Ascending.ToString();
                    nodeFieldRef.Attributes.Append(attrAsc);
                }
            }

            return nodeGroupBy;
        }

        #region ISPQueryGroupByFieldCollection Members 

        /// <summary>
        /// Gets or sets a value indicating whether the GroupBy elements should start collapsed or not.
        /// </summary>
        /// <value><c>true</c> if collapse; otherwise, <c>false</c>.</value>
        public bool Collapse { get; set; }

        /// <summary>
        /// Gets or sets the max number of rows initially visible for each group.
        /// </summary>
        /// <value>The group limit.</value>
        public int GroupLimit { get; set; }

        #endregion ISPQueryGroupByFieldCollection Members 
    }
}
