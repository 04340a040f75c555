/*
 * Lookup field built from field XML. It stores the List attribute as a lowercased id without
 * braces and marks itself as multi-valued, and also as unsortable when multiple values are
 * allowed. Display and filter values are parsed from the raw string by
 * SPUtility.ParseMultiColumnValue, while the group value strips the delimiters instead. The group
 * and filter methods turn any exception into a null result.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Xml;
using DALTETEC.GARSALIX.SharePoint.Client;
using DALTETEC.GARSALIX.SharePoint.Client.Models;

namespace DALTETEC.GARSALIX.SharePointExplorer.List.Fields
{	
	public class LookupField : SPField, ISPFieldLookup
	{
		public string List { get; set; }

		public LookupField(ISPList spList, XmlNode xmlField)
            : base(spList, xmlField)
		{
			this.Type = SPFieldType.Lookup;

            XmlAttributeCollection attrs = xmlField.Attributes;

            if (attrs["List"] != null && attrs["List"].Value != null)
            {
                string val = attrs["List"].Value;
                // For example, "{AB-12}" becomes "ab-12".
                this.List = val.ToLower().Replace("{", String.Empty).Replace("}", String.Empty);
            }

            // Reads AllowMultipleValues after the base constructor has processed the same XML.
            if (this.AllowMultipleValues == true)
            {
                this.Sortable = false;
            }

            // Set for every lookup field, single-valued ones included.
            this.IsMultiValueField = true;
		}

        public override object GetDisplayValue(ISPList spList, ISPView spView, ISPItem spItem, object rawValue)
        {
            if (rawValue == null)
            {
                return rawValue;
            }

            var lookupValues = SPUtility.ParseMultiColumnValue(rawValue.ToString(), true);
            return lookupValues;
        }

        public override object GetGroupDisplayValue(ISPList spList, ISPView spView, ISPItem spItem, object rawValue)
        {
            // A null rawValue throws inside the try block and yields null.
            object displayvalue = null;

            try
            {
                displayvalue = SPUtility.StripValueDelimter(rawValue.ToString(), true);
            }
            catch (Exception)
            {
            }
            return displayvalue;
        }

        /// <summary>
        /// This Functions should be used to retrieve a filter value that can be used in a
        /// filter tree.
        /// </summary>
        public override object GetFilterDisplayValue(ISPList spList, ISPView spView, ISPItem spItem, object rawValue)
        {
            object displayvalue = null;

            // A null raw value or a parse failure gives null.
            if (rawValue != null)
            {
                try
                {
                    displayvalue = SPUtility.ParseMultiColumnValue(rawValue.ToString(), true);
                }
                catch (Exception)
                {
                }
            }

            return displayvalue;
        }
    }
}
