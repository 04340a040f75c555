using System.Collections.Generic;
using System.Linq;
using System.Xml;
using DALTETEC.GARSALIX.SharePoint.Client;

namespace DALTETEC.GARSALIX.SharePointExplorer.SharxXLiveExtensions.List.CustomFields.SmartActionPro  {
    /// <summary>
    /// Field whose cell shows a fixed text.
    /// </summary>
    public class SmartActionProExecuteField : CustomFieldBase {
        public SmartActionProExecuteField(ISPList spList, XmlNode xmlField)
            : base(spList, xmlField) {

            this.TypeName = CustomFieldTypeNames.SmartActionProExecuteField;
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
            // The same constant is returned for every item; the list, view, item and raw value are
            // all ignored.
            return "SmartActionProExecute";
        }
    }
}
