using System.Collections.Generic;
using System.Linq;
using System.Xml;

using DALTETEC.GARSALIX.SharePoint.Client;
using DALTETEC.GARSALIX.SharePoint.Client.Models;

namespace DALTETEC.GARSALIX.SharePointExplorer.SharxXLiveExtensions.List.CustomFields.ContactLookup {
	/// <summary>
	/// Each contact lookup value is treated as multi-valued, so the display value is a list of
	/// parsed entries rather than one string.
	/// </summary>
	public class ContactLookupField : CustomFieldBase {
		public ContactLookupField(ISPList spList, XmlNode xmlField)
			: base(spList, xmlField) {
			this.TypeName = CustomFieldTypeNames.ContactLookupField;
			this.IsMultiValueField = true;
		}

		/// <summary>
		/// Defines what to return as display value.
		/// </summary>
		/// <param name="spList">The list provides the field.</param>
		/// <param name="spView">The view provides the field.</param>
		/// <param name="spItem">The item that provides the field value.</param>
		/// <param name="rawValue">The raw value to get from.</param>
		/// <returns>The display value.</returns>
		public override object GetDisplayValue(ISPList spList, ISPView spView, ISPItem spItem, object rawValue) {
			object displayValue = rawValue;

			// A null raw value is passed through unchanged. Callers must therefore handle null, a
			// List<string>, or the original object.
			if (rawValue != null) {
				try {
					List<string> values = SPUtility.ParseMultiColumnValue(rawValue.ToString(), true);

                    displayValue = values;

				} catch {
					// If the value cannot be parsed, the raw object is shown instead of failing
					// the cell.
					displayValue = rawValue;
				}
			}

			return displayValue;
		}

        public override object GetFilterDisplayValue(ISPList spList, ISPView spView, ISPItem spItem, object rawValue) {
            return this.GetDisplayValue(spList, spView, spItem, rawValue);
        }

        public override object GetGroupDisplayValue(ISPList spList, ISPView spView, ISPItem spItem, object rawValue) {
            object displayValue = rawValue;

            if (rawValue != null) {

                try {

                    List<string> values = SPUtility.ParseMultiColumnValue(rawValue.ToString(), true);

                    // Grouping uses only the first parsed contact, so an item with several
                    // contacts falls into the group of the first one. An empty list keeps the raw
                    // value.
                    if (values != null && values.Count > 0) {

                        displayValue = values[0];
                    }

                } catch {
                    displayValue = rawValue;
                }
            }

            return displayValue;

        }
	}

}
