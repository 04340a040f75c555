/*
 * Turns a list of where-filter objects into a CAML Where clause. Filters come from the collection
 * members or from an existing Where node, where each FieldRef becomes a default filter bound to a
 * field of the given list. GenerateQueryXml splits the filters into default, frozen and other
 * blocks and builds each block with GetGroupXML. It groups the other filters by field first, then
 * nests the block strings in And elements; ToXml wraps the result in a Where element. Every stored
 * filter must be an SPQueryWhereField, because the generators cast each one to that type.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;

namespace DALTETEC.GARSALIX.SharePoint.Client.Models
{
    /// <summary>
    /// Collection of where filters that builds a CAML where clause:
    ///     1. Supports OR/AND filters
    ///     2. Groups non-frozen filters by field
    ///     3. Places default and frozen filters in outer blocks
    /// </summary>
    public class SPQueryWhereFieldCollection : ISPQueryWhereFieldCollection
    {
        /// <summary>
        /// Backing list for all collection members; its insertion order decides the nesting order
        /// of the generated CAML.
        /// </summary>
        private List<ISPQueryWhereField> whereFields;

        /// <summary>
        /// Default constructor
        /// </summary>
        public SPQueryWhereFieldCollection()
        {
            whereFields = new List<ISPQueryWhereField>();
        }

        /// <summary>
        /// Constructor to set properties
        /// </summary>
        /// <param name="xmlWhere"></param>
        public SPQueryWhereFieldCollection(XmlNode xmlWhere, ISPList list)
        {
            whereFields = new List<ISPQueryWhereField>();
            // The list is needed to resolve each FieldRef name to one of its fields.
            SetProperties(xmlWhere, list);
        }

        #region ICollection<ISPQueryWhereField> Members

        /// <summary>
        /// The ICollection members pass straight to the list, so duplicates are accepted and
        /// nothing is checked on the way in.
        /// </summary>
        public void Add(ISPQueryWhereField item)
        {
            whereFields.Add(item);
        }

        public void Clear()
        {
            whereFields.Clear();
        }

        public bool Contains(ISPQueryWhereField item)
        {
            return whereFields.Contains(item);
        }

        public void CopyTo(ISPQueryWhereField[] array, int arrayIndex)
        {
            whereFields.CopyTo(array, arrayIndex);
        }

        public int Count
        {
            get { return whereFields.Count; }
        }

        public bool IsReadOnly
        {
            get { return false; }
        }

        public bool Remove(ISPQueryWhereField item)
        {
            return whereFields.Remove(item);
        }

        public IEnumerator<ISPQueryWhereField> GetEnumerator()
        {
            return whereFields.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return whereFields.GetEnumerator();
        }

        #endregion ICollection<ISPQueryWhereField> Members

        /// <summary>
        /// Set properties from xml
        /// </summary>
        /// <param name="xmlWhere"></param>
        public void SetProperties(XmlNode xmlWhere, ISPList list)
        {
            //To get the default filter fields specified in view definition
            if (xmlWhere != null)
            {
                // A null xmlWhere adds nothing; otherwise list must be non-null and xmlWhere must
                // be an XmlElement, or the next lines throw.
                var fields = list.Fields;
                var xmlWhereElement = xmlWhere as XmlElement;
                // GetElementsByTagName searches all descendants in document order, so FieldRefs
                // nested at any depth of And/Or blocks each become one filter.
                var nodeFieldRef = xmlWhereElement.GetElementsByTagName("FieldRef");
                if (nodeFieldRef.Count > 0)
                {
                    for (int iFilterRef = 0; iFilterRef < nodeFieldRef.Count; iFilterRef++)
                    {
                        XmlNode nodeFieldRefData = nodeFieldRef.Item(iFilterRef);
                        string whereOperator = string.Empty;
                        string fieldName = string.Empty;
                        string valueOperator = string.Empty;
                        string valueType = string.Empty;
                        string valueContent = string.Empty;
                        string valueInnerXml = string.Empty;
                        bool issOrValueNode = false;

                        // Each FieldRef needs a Name attribute, and the name is also the key for
                        // list.Fields below.
                        fieldName = nodeFieldRefData.Attributes["Name"].Value;

                        // IsNull and IsNotNull carry no Value child, so they are stored as Eq and
                        // Neq with empty content.
                        if (nodeFieldRefData.ParentNode.Name.Equals("IsNull", StringComparison.InvariantCultureIgnoreCase))
                        {
                            valueOperator = "Eq";
                            valueContent = string.Empty;
                        }
                        else if (nodeFieldRefData.ParentNode.Name.Equals("IsNotNull", StringComparison.InvariantCultureIgnoreCase))
                        {
                            valueOperator = "Neq";
                            valueContent = string.Empty;
                        }
                        else
                        {
                            // Any other parent element name, such as Eq, Contains or
                            // DateRangesOverlap, becomes the value operator as written.
                            valueOperator = nodeFieldRefData.ParentNode.Name;
                            var nodeFieldValue = nodeFieldRefData.ParentNode["Value"];
                            if (nodeFieldValue == null)
                            {
                                // With no Value child a Values element is tried instead, and the
                                // flag makes its whole outer XML the stored raw value.
                                nodeFieldValue = nodeFieldRefData.ParentNode["Values"];//For OR
                                issOrValueNode = true;
                            }

                            if (nodeFieldValue != null)
                            {
                                valueContent = nodeFieldValue.InnerText;
                                var nodeFieldValueType = nodeFieldValue.Attributes["Type"];
                                if (nodeFieldValueType != null)
                                {
                                    valueType = nodeFieldValueType.Value;

                                    // A Type attribute that is present but blank becomes
                                    // EMPTY_VALUE_TYPE, while a missing Type leaves valueType
                                    // empty.
                                    if (string.IsNullOrWhiteSpace(valueType))
                                        valueType = SPQueryWhereField.EMPTY_VALUE_TYPE;
                                }

                                if (nodeFieldValue.ChildNodes != null && nodeFieldValue.ChildNodes.Count > 0)
                                {
                                    // Any child, text included, is copied as inner XML; content
                                    // starting with a Now element is cut down to a bare <Now/>,
                                    // dropping its attributes and anything after it.
                                    valueInnerXml = nodeFieldValue.InnerXml;

                                    if (valueInnerXml.StartsWith("<Now", StringComparison.InvariantCultureIgnoreCase))
                                        valueInnerXml = "<Now/>";
                                }

                                if (issOrValueNode)
                                {
                                    // For a Values node the outer XML, including the Values tags,
                                    // replaces the inner XML taken above.
                                    valueInnerXml = nodeFieldValue.OuterXml;
                                }
                            }
                        }

                        // The FieldRef's grandparent names the joining operator; for
                        // <Where><Eq><FieldRef/>…</Eq></Where> it is Where, which falls back to
                        // And, while two Eq nodes inside an Or both get Or.
                        whereOperator = nodeFieldRef.Item(iFilterRef).ParentNode.ParentNode.Name;// "And" or "Or"
                        if (whereOperator != "And" && whereOperator != "Or")
                            whereOperator = "And";

                        var whereField = new SPQueryWhereField(whereOperator, list.Fields[fieldName], valueType, valueOperator, valueContent, valueInnerXml);
                        // Marking the filter as default puts it into the outermost block in
                        // GenerateQueryXml.
                        whereField.IsDefault = true;
                        Add(whereField);
                    }
                }
            }
        }

        public ISPQueryWhereField this[int index]
        {
            get
            {
                return whereFields[index];
            }
            set
            {
                whereFields[index] = value;
            }
        }

        /// <summary>
        /// Convert to xml
        /// </summary>
        /// <param name="xmlDocument">Owner of document</param>
        /// <returns>XmlNode</returns>
        public XmlNode ToXml(System.Xml.XmlDocument xmlDocument)
        {
            // An empty collection yields null rather than an empty Where element, so callers must
            // handle null.
            XmlNode xmlWhere = null;
            if (Count > 0)
            {
                xmlWhere = xmlDocument.CreateElement("Where");
                var queryStr = GenerateQueryXml();
                // Assigning InnerXml parses the generated string, so it must be well-formed XML or
                // an XmlException is thrown.
                xmlWhere.InnerXml = queryStr;
            }
            return xmlWhere;
        }
        #region CAML string generators

        public string GenerateQueryXml()
        {
            var lstOfElement = new List<SPQueryWhereField>();
            if (whereFields.Count > 0)
            {
                for (var iWhere = 0; iWhere < whereFields.Count; iWhere++)
                {
                    lstOfElement.Add(((SPQueryWhereField)whereFields[iWhere]).Clone());
                }
            }

            var defaultFilters = new List<SPQueryWhereField>();
            var frozenFilters = new List<SPQueryWhereField>();
            var nonFrozenFilters = new List<SPQueryWhereField>();

            // IsDefault is tested before IsFrozen, so a filter that is both lands in the default
            // block.
            foreach (var filter in whereFields)
            {
                if (filter.IsDefault)
                    defaultFilters.Add((SPQueryWhereField)filter);
                else if (filter.IsFrozen)
                    frozenFilters.Add((SPQueryWhereField)filter);
                else
                    nonFrozenFilters.Add((SPQueryWhereField)filter);
            }

            // Filters on the same field are combined by their own operators inside one group,
            // while different fields are joined with And below.
            var filtersByField = GroupFilters(nonFrozenFilters);

            var defaultFiltersCamlString = new StringBuilder();
            defaultFiltersCamlString.Append(GetGroupXML(defaultFilters));

            var frozenFilterCamlString = new StringBuilder();
            frozenFilterCamlString.Append(GetGroupXML(frozenFilters));

            var nonFrozenFiltersCamlString = new StringBuilder();

            var fieldIndex = 0;

            // Each group after the first wraps everything built so far: groups X, Y and Z give
            // <And><And>XY</And>Z</And>.
            foreach (var filterByField in filtersByField.Keys)
            {
                nonFrozenFiltersCamlString.Append(GetGroupXML(filtersByField[filterByField]));

                if (fieldIndex > 0)
                {
                    nonFrozenFiltersCamlString.Insert(0, string.Format("<{0}>", "And"));
                    nonFrozenFiltersCamlString.Append(string.Format("</{0}>", "And"));
                }

                fieldIndex++;
            }

            var defaultFilterCaml = defaultFiltersCamlString.ToString();
            var frozenFilterCaml = frozenFilterCamlString.ToString();
            var nonFrozenFilterCaml = nonFrozenFiltersCamlString.ToString();
            var sb = new StringBuilder();

            // Blocks are joined in the order default, frozen, then other, each added block
            // And-wrapped around what came before; with all three the result is
            // <And><And>DF</And>N</And>, a single non-empty block is used bare, and all empty
            // gives an empty string.
            if (!string.IsNullOrWhiteSpace(defaultFilterCaml))
            {
                sb.Append(defaultFilterCaml);
                if (!string.IsNullOrWhiteSpace(frozenFilterCaml))
                {
                    sb.Append(frozenFilterCaml);
                    sb.Insert(0, string.Format("<{0}>", "And"));
                    sb.Append(string.Format("</{0}>", "And"));
                    if (!string.IsNullOrWhiteSpace(nonFrozenFilterCaml))
                    {
                        sb.Append(nonFrozenFilterCaml);
                        sb.Insert(0, string.Format("<{0}>", "And"));
                        sb.Append(string.Format("</{0}>", "And"));
                    }
                }
                else if (!string.IsNullOrWhiteSpace(nonFrozenFilterCaml))
                {
                    sb.Append(nonFrozenFilterCaml);
                    sb.Insert(0, string.Format("<{0}>", "And"));
                    sb.Append(string.Format("</{0}>", "And"));
                }
            }
            else if (!string.IsNullOrWhiteSpace(frozenFilterCaml))
            {
                sb.Append(frozenFilterCaml);
                if (!string.IsNullOrWhiteSpace(nonFrozenFilterCaml))
                {
                    sb.Append(nonFrozenFilterCaml);
                    sb.Insert(0, string.Format("<{0}>", "And"));
                    sb.Append(string.Format("</{0}>", "And"));
                }
            }
            else
            {
                sb.Append(nonFrozenFilterCaml);
            }
            return sb.ToString();
        }

        private bool ContainsDefaultFilters()
        {
            // Stops at the first filter with IsDefault set; an empty list gives false.
            var containsFilters = false;
            if (whereFields != null && whereFields.Count > 0)
            {
                foreach (var filter in whereFields)
                {
                    if (filter.IsDefault)
                    {
                        containsFilters = true;
                        break;
                    }
                }
            }
            return containsFilters;
        }

        private bool ContainsNonDefaultFilters()
        {
            // Stops at the first filter without IsDefault; an empty list gives false.
            var containsFilters = false;
            if (whereFields != null && whereFields.Count > 0)
            {
                foreach (var filter in whereFields)
                {
                    if (!filter.IsDefault)
                    {
                        containsFilters = true;
                        break;
                    }
                }
            }
            return containsFilters;
        }

        private Dictionary<ISPField, List<SPQueryWhereField>> GroupFilters(List<SPQueryWhereField> filters)
        {
            // Keys are the field objects, so two filters share a group only when their Field
            // values match under the key type's Equals and GetHashCode; a null Field makes the
            // dictionary throw ArgumentNullException.
            var groupFilters = new Dictionary<ISPField, List<SPQueryWhereField>>();
            foreach (var filter in filters)
            {
                List<SPQueryWhereField> filtersByField = null;
                if (groupFilters.ContainsKey(filter.Field))
                {
                    filtersByField = groupFilters[filter.Field];
                }
                else
                {
                    filtersByField = new List<SPQueryWhereField>();
                    groupFilters.Add(filter.Field, filtersByField);
                }
                filtersByField.Add(filter);
            }
            return groupFilters;
        }

        /// <summary>
        /// Returns a group of filters as CAML string
        /// </summary>
        /// <param name="filterGroup">Representatives group of filters</param>
        /// <returns>CAML string</returns>
        public string GetGroupXML(List<SPQueryWhereField> filterGroup)
        {
            var groupXml = string.Empty;

            var retStr = new StringBuilder();
            // Each filter after the first wraps the whole string in its own operator, so the first
            // filter's operator is unused; c1 (And), c2 (Or), c3 (And) give
            // <And><Or>c1c2</Or>c3</And>.
            for (var iWhere = 0; iWhere < filterGroup.Count; iWhere++)
            {
                var filter = filterGroup[iWhere];
                // The first DateRangesOverlap filter discards everything built so far and the
                // whole group becomes one DateRangesOverlap element built from every filter in the
                // group.
                if (filter.ValueOperator.Equals("DateRangesOverlap", StringComparison.InvariantCultureIgnoreCase))
                {
                    groupXml = GetDateRangesOverlap(filterGroup, filter.ValueInnerXml);
                    // DateRangesOverlap should in outside of whole where clause
                    break;
                }

                retStr.Append(filter.GetCAML());
                if (iWhere > 0)
                {
                    retStr.Insert(0, string.Format("<{0}>", filter.WhereOperator));
                    retStr.Append(string.Format("</{0}>", filter.WhereOperator));
                }
            }

            // An empty group leaves both strings empty, so the result is an empty string.
            if (string.IsNullOrWhiteSpace(groupXml))
                groupXml = retStr.ToString();

            return groupXml;
        }

        /// <summary>
        /// Emits one FieldRef per filter, by internal name, followed by a single DateTime Value
        /// holding the raw XML of the filter that triggered the call.
        /// </summary>
        private string GetDateRangesOverlap(List<SPQueryWhereField> filterGroup, string valueInnerXml)
        {
            var dateRangesOverlapCaml = new StringBuilder();
            dateRangesOverlapCaml.Append("<DateRangesOverlap>");

            for (var i = 0; i < filterGroup.Count; i++)
            {
                dateRangesOverlapCaml.Append(string.Format("<FieldRef Name=\"{0}\"/>", filterGroup[i].Field.InternalName)); // Should be internal name!
            }
            dateRangesOverlapCaml.Append(string.Format("<Value Type=\"{0}\">{1}</Value>", "DateTime", valueInnerXml));
            dateRangesOverlapCaml.Append("</DateRangesOverlap>");
            return dateRangesOverlapCaml.ToString();
        }

        /// <summary>
        /// Same left nesting as GetGroupXML but without the DateRangesOverlap case; wrapping starts
        /// at the second filter because the counter starts at 1, and an empty list gives an empty
        /// string.
        /// </summary>
        public string GenerateQueryPROT(List<SPQueryWhereField> lstOfElement)
        {
            StringBuilder strQuery = new StringBuilder();
            if (lstOfElement.Count > 0)
            {
                int iWhere = 0;
                foreach (SPQueryWhereField dtWhere in lstOfElement)
                {
                    iWhere++;
                    strQuery.Append(dtWhere.GetCAML());

                    if (iWhere >= 2)
                    {
                        strQuery.Insert(0, string.Format("<{0}>", dtWhere.WhereOperator));
                        strQuery.Append(string.Format("</{0}>", dtWhere.WhereOperator));
                    }
                }
            }
            return strQuery.ToString();
        }

        /// <summary>
        /// Null or empty input gives an empty string.
        /// </summary>
        public string GenerateQueryOLD(List<SPQueryWhereField> filters)
        {
            if (filters == null || (filters != null && filters.Count == 0))
                return string.Empty;

            string headXml = "";
            string bottomXml = "";
            var logicOperator = "";

            // Here the operator joining each new filter comes from the filter before it: c1 (o1),
            // c2 (o2), c3 give <o2><o1>c1c2</o1>c3</o2>, and the last filter's operator is unused.
            for (var iWhere = 0; iWhere < filters.Count; iWhere++)
            {
                var sp = filters[iWhere];
                if (iWhere > 0)
                {
                    bottomXml = "<" + logicOperator + ">" + bottomXml;
                }

                headXml = headXml + sp.GetCAML();

                if (iWhere > 0)
                {
                    headXml = headXml + "</" + logicOperator + ">";
                }
                logicOperator = sp.WhereOperator;
            }
            return bottomXml + headXml;
        }

        #endregion

    }
}
