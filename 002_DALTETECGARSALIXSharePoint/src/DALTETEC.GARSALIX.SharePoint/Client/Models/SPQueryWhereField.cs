/*
 * Describes one where-condition on a field and renders it as a CAML fragment. GetCAML checks these
 * cases in order. An empty value with Eq or Neq becomes IsNull or IsNotNull. A ValueType produces
 * a typed Value element, using the inner XML as is or escaping the plain value. Inner XML without
 * a type becomes a LookupId FieldRef followed by that XML. Otherwise only the operator and
 * FieldRef are emitted.
 */
namespace DALTETEC.GARSALIX.SharePoint.Client.Models
{
    using System;
    using System.Text.RegularExpressions;

    public class SPQueryWhereField : ISPQueryWhereField
    {
        /// <summary>
        /// Sentinel ValueType that renders as an empty Type attribute. It lets a caller ask for a
        /// typed Value element without naming a type.
        /// </summary>
        internal const string EMPTY_VALUE_TYPE = "EMPTY_VALUE_TYPE";

        public SPQueryWhereField()
        {
        }

        public SPQueryWhereField(string whereOperator, ISPField field, string valueType, string valueOperator, string value, string valueInnerXml)
        {
            WhereOperator = whereOperator;
            Field = field;
            ValueType = valueType;
            ValueOperator = valueOperator;
            Value = value;
            ValueInnerXml = valueInnerXml;
        }

        /// <summary>
        /// Copies only the six constructor values. FormattedValue, IsDefault and IsFrozen are not
        /// carried over, and Field is the same object.
        /// </summary>
        public SPQueryWhereField Clone()
        {
            return new SPQueryWhereField(WhereOperator, Field, ValueType, ValueOperator, Value, ValueInnerXml);
        }

        public string GetCAML()
        {
            // Eq and Neq are matched ignoring case. Every branch reads Field.InternalName, so
            // Field must be set.
            if (string.IsNullOrWhiteSpace(ValueInnerXml) && string.IsNullOrWhiteSpace(Value) && ValueOperator.Equals("Eq", StringComparison.InvariantCultureIgnoreCase))
            {
                return string.Format("<IsNull><FieldRef Name=\"{0}\"/></IsNull>", Field.InternalName);
            }
            if (string.IsNullOrWhiteSpace(ValueInnerXml) && string.IsNullOrWhiteSpace(Value) && ValueOperator.Equals("Neq", StringComparison.InvariantCultureIgnoreCase))
            {
                return string.Format("<IsNotNull><FieldRef Name=\"{0}\"/></IsNotNull>", Field.InternalName);
            }
            if (!string.IsNullOrWhiteSpace(ValueType))
            {
                string valueOperator = ValueOperator;
                string fieldInternalName = Field.InternalName;
                string valueType = ValueType;
                if (valueType.Equals(EMPTY_VALUE_TYPE, StringComparison.InvariantCultureIgnoreCase))
                {
                    valueType = string.Empty;
                }
                string valueInnerXml = ValueInnerXml;
                if (!string.IsNullOrWhiteSpace(valueInnerXml))
                {
                    // The inner XML is inserted unescaped, so it must already be well-formed.
                    return string.Format("<{0}><FieldRef Name=\"{1}\"/><Value Type=\"{2}\">{3}</Value></{0}>", valueOperator, fieldInternalName, valueType, valueInnerXml);
                }
                // For example, operator Eq, field Status, type Text and value "A&B" give
                // <Eq><FieldRef Name="Status"/><Value Type="Text">A&amp;B</Value></Eq>.
                return string.Format("<{0}><FieldRef Name=\"{1}\"/><Value Type=\"{2}\">{3}</Value></{0}>", valueOperator, fieldInternalName, valueType, EnsureXmlString(Value));
            }
            if (!string.IsNullOrWhiteSpace(ValueInnerXml))
            {
                // With no type but with inner XML, that XML takes the place of the Value element
                // and the FieldRef is marked LookupId.
                return string.Format("<{0}><FieldRef Name=\"{1}\" LookupId=\"TRUE\"/>{2}</{0}>", ValueOperator, Field.InternalName, ValueInnerXml);
            }
            // Emits the operator around a bare FieldRef.
            return string.Format("<{0}><FieldRef Name=\"{1}\"/></{0}>", ValueOperator, Field.InternalName);
        }

        public string WhereOperator { get; set; }

        public ISPField Field { get; set; }

        public string ValueType { get; set; }

        public string ValueOperator { get; set; }

        public string Value { get; set; }

        public string ValueInnerXml { get; set; }

        public string FormattedValue { get; set; }

        public bool IsDefault { get; set; }

        public bool IsFrozen { get; set; }

        /// <summary>
        /// Null becomes an empty Value body. Any other text is escaped.
        /// </summary>
        private string EnsureXmlString(string value)
        {
            if (value == null)
            {
                return string.Empty;
            }
            return CreateValidXML(value);
        }

        /// <summary>
        /// Escapes the five XML special characters. "&amp;" goes first so the entities produced by
        /// later steps are not escaped again. For example, "&lt;a&gt;" becomes "&amp;lt;a&amp;gt;".
        /// </summary>
        private string CreateValidXML(string strXML)
        {
            strXML = Regex.Replace(strXML, @"&", "&amp;"); // Must always be replaced first
            strXML = Regex.Replace(strXML, @"'", "&apos;");
            strXML = Regex.Replace(strXML, @"<", "&lt;");
            strXML = Regex.Replace(strXML, @">", "&gt;");
            strXML = Regex.Replace(strXML, "\"", "&quot;");
            return strXML;
        }
    }
}
