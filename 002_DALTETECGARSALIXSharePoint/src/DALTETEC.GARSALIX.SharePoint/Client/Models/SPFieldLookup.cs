/*
 * A lookup field: the constructor keeps the id of the target list and marks the field as
 * multi-valued. GetDisplayValue returns the list of parsed values, or the raw value with its
 * delimiter stripped; GetGroupDisplayValue always strips.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace DALTETEC.GARSALIX.SharePoint.Client.Models
{
    /// <summary>
    /// A lookup field: its raw value is "ID;#value", or "ID;#value;#ID;#value" when it allows multiple values.
    /// </summary>
    public class SPFieldLookup : SPField, ISPFieldLookup
    {
        public SPFieldLookup()
            : base()
        {
        }

        public SPFieldLookup(ISPList spList, XmlNode xmlField)
            : base(spList, xmlField)
        {
            this.Type = SPFieldType.Lookup;

            XmlAttribute listAttribute = xmlField.Attributes["List"];
            if (listAttribute != null && listAttribute.Value != null)
            {
                // Lowercases the list id and drops its braces, so "{AB12}" is stored as "ab12".
                this.List = listAttribute.Value.ToLower().Replace("{", string.Empty).Replace("}", string.Empty);
            }

            // AllowMultipleValues is read after the base constructor has run, so only a value set
            // from the schema clears Sortable here.
            if (this.AllowMultipleValues)
            {
                this.Sortable = false;
            }

            // The flag is set for every field built from a schema, whether it allows one value or
            // many, so GetDisplayValue returns a list for each of them.
            this.IsMultiValueField = true;
        }

        /// <summary>
        /// Gets or sets the id of the list the field looks up its values in.
        /// </summary>
        public string List { get; set; }

        public override object GetDisplayValue(ISPList spList, ISPView spView, ISPItem spItem, object rawValue)
        {
            object displayValue = null;

            if (rawValue != null)
            {
                try
                {
                    // When ParseMultiColumnValue throws ArgumentException, or when the field is
                    // not multi-valued, control falls through to the stripped single value below.
                    List<string> lookupValues = SPUtility.ParseMultiColumnValue(rawValue.ToString(), true);
                    if (this.IsMultiValueField)
                        return lookupValues;
                }
                catch (ArgumentException)
                {
                }
                displayValue = SPUtility.StripValueDelimter(rawValue.ToString(), true);
            }

            return displayValue;
        }

        /// <summary>
        /// Grouping always uses the stripped single string, never the list, and a null raw value is
        /// returned as null.
        /// </summary>
        public override object GetGroupDisplayValue(ISPList spList, ISPView spView, ISPItem spItem, object rawValue)
        {
            if (rawValue != null)
                return SPUtility.StripValueDelimter(rawValue.ToString(), true);
            else
                return rawValue;
        }
    }
}
