using DALTETEC.GARSALIX.SharePoint.Client;
using DALTETEC.GARSALIX.SharePoint.Client.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace DALTETEC.GARSALIX.SharePointExplorer.List.Fields
{
    /// <summary>
    /// Attachments field whose filter value maps a missing raw value to an empty string and whose
    /// display value shows Yes or No.
    /// </summary>
    public class AttachmentsField : SPField, ISPFieldAttachments
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AttachmentsField" /> class.
        /// </summary>
        /// <param name="spList">The SP list.</param>
        /// <param name="xmlField">The XML field.</param>
        public AttachmentsField(ISPList spList, XmlNode xmlField)
            : base(spList, xmlField)
        {
        }

        /// <summary>
        /// Gets the filter value to use for filtering SPItems.
        /// </summary>
        /// <param name="spList">The SP list.</param>
        /// <param name="spView">The SP view.</param>
        /// <param name="spItem">The SP item.</param>
        /// <param name="rawValue">The raw value.</param>
        /// <returns>System.Object.</returns>
        public override object GetFilterValue(ISPList spList, ISPView spView, ISPItem spItem, object rawValue)
        {
            if (rawValue != null)
            {
                return base.GetFilterValue(spList, spView, spItem, rawValue);
            }
            // A null raw value maps to an empty string instead of being passed to the base.
            return string.Empty;
        }

        /// <summary>
        /// Gets the filter display value to use for showing the filter values.
        /// </summary>
        /// <param name="spList">Represents the SPList where the SPField belongs to.</param>
        /// <param name="spView">Represents the SPView that the SPField instance is showed in.</param>
        /// <param name="spItem">Represents the SPItem instance that the field has a value from.</param>
        /// <param name="rawValue">The raw value.</param>
        /// <returns>Object.</returns>
        public override object GetFilterDisplayValue(ISPList spList, ISPView spView, ISPItem spItem, object rawValue)
        {
            if (rawValue != null)
            {
                // The raw value must parse as an integer, otherwise int.Parse throws
                // FormatException, which is not caught here. Only 1 shows "Yes". 0 and every other
                // number show "No".
                int attachmentsValue = int.Parse(rawValue.ToString());
                if (attachmentsValue == 1)
                {
                    return "Yes";
                }
                return "No";
            }
            // Only a null raw value reaches the base here.
            return base.GetFilterDisplayValue(spList, spView, spItem, rawValue);
        }
    }
}
