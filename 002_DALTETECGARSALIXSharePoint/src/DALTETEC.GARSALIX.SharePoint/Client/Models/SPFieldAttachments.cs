namespace DALTETEC.GARSALIX.SharePoint.Client.Models
{
    using DALTETEC.GARSALIX.Infrastructure.Logging;
    using System.Collections.Concurrent;
    using System.Xml;

    /// <summary>
    /// Represents a column (also known as a field) in a SharePoint list associated with a binary attachment(s).
    /// </summary>
    /// <see cref="http://msdn.microsoft.com/en-us/library/microsoft.sharepoint.client.fieldattachments.aspx"/>
    public class SPFieldAttachments : SPField, ISPFieldAttachments
    {
        /// <summary>
        /// Initializes a new SPFieldAttachments instance.
        /// </summary>
        public SPFieldAttachments() : base() { }

        /// <summary>
        /// Initializes a new SPFieldAttachments instance.
        /// </summary>
        /// <param name="spList">A SPList or XmlList to represent as a SPList.</param>
        /// <param name="xmlField">The XmlNode of a given field to make as a SPField.</param>
        public SPFieldAttachments(ISPList spList, XmlNode xmlField) : base(spList, xmlField) { }

        #region ISPField Members

        /// <summary>
        /// Gets the filter value of this field.
        /// </summary>
        /// <param name="spList">A SPList or XmlList to represent as a SPList.</param>
        /// <param name="spView">A SPView or XmlView to represent as a SPView.</param>
        /// <param name="spItem">A SPListItem or XmlListItem to represent as a SPListItem.</param>
        /// <param name="rawValue">The real CSOM field value of this field.</param>
        /// <returns>Returns the SxList's filter value of this field.</returns>
        public override object GetFilterValue(ISPList spList, ISPView spView, ISPItem spItem, object rawValue)
        {
            // A null value gives an empty string rather than going to the base, so an item with no
            // attachment value filters as empty text.
            return rawValue != null ? base.GetFilterValue(spList, spView, spItem, rawValue) : string.Empty;
        }

        /// <summary>
        /// Gets the Disaply value of thie field within filter window/visible region.
        /// </summary>
        /// <param name="spList">A SPList or XmlList to represent as a SPList.</param>
        /// <param name="spView">A SPView or XmlView to represent as a SPView.</param>
        /// <param name="spItem">A SPListItem or XmlListItem to represent as a SPListItem.</param>
        /// <param name="rawValue">The real CSOM field value of this field.</param>
        /// <returns>Returns the the Disaply value of thie field within filter window/visible region.</returns>
        public override object GetFilterDisplayValue(ISPList spList, ISPView spView, ISPItem spItem, object rawValue)
        {
            // The raw value is expected to be integer text. Null goes to the base implementation
            // instead.
            if (rawValue != null)
            {
                // int.Parse is not guarded here. Non-numeric text throws FormatException, and a
                // number outside the Int32 range throws OverflowException.
                int valueTemp = int.Parse(rawValue.ToString());
                // Only exactly 1 shows as "Yes". Any other integer, such as 0, 2 or -1, shows as
                // "No".
                if (valueTemp == 1)
                    return "Yes";
                return "No";
            }
            else
            {
                return base.GetFilterDisplayValue(spList, spView, spItem, rawValue);
            }
        }

        #endregion
    }
}
