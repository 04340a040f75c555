using System;
using System.Xml;
using DALTETEC.GARSALIX.SharePoint.Net;

namespace DALTETEC.GARSALIX.SharePoint.Client.Models
{
    /// <summary>
    /// A multi line text field component.
    /// </summary>
    public class SPFieldMultiLineText : SPField, ISPFieldMultiLineText
    {
        /// <summary>
        /// Initializes a new instance of the SPFieldMultiLineText.
        /// </summary>
        public SPFieldMultiLineText()
        { 
        }
        /// <summary>
        /// Initializes a new instance of the SPFieldMultiLineText.
        /// </summary>
        public SPFieldMultiLineText(ISPList spList, XmlNode xmlField)
            : base(spList, xmlField)
        {
            // Runs after the base constructor, so this Note type wins over any Type it set.
            this.Type = SPFieldType.Note;

            XmlAttributeCollection attributes = xmlField.Attributes;

            // Each attribute is read only when present; absent ones leave NumLines at 0, RichText
            // false and RichTextMode null.
            if (attributes["NumLines"] != null && attributes["NumLines"].Value != null)
            {
                // int.Parse throws FormatException on a non-numeric value, which aborts the whole
                // constructor.
                NumLines = int.Parse(attributes["NumLines"].Value);
            }
            if (attributes["RichText"] != null && attributes["RichText"].Value != null)
            {
                // bool.Parse accepts only "True" or "False" in any casing, so a value such as "1"
                // throws and aborts construction.
                RichText = bool.Parse(attributes["RichText"].Value);
            }
            if (attributes["RichTextMode"] != null && attributes["RichTextMode"].Value != null)
            {
                RichTextMode = attributes["RichTextMode"].Value;
            }
            // Set last so these values hold whatever the base constructor or schema supplied.
            this.Sortable = false;
            this.Filterable = false;
        }
        /// <summary>
        /// Gets the display value of the field.
        /// </summary>
        /// <param name="list">The parent SPList of this item.</param>
        /// <param name="view">The list view to provide context for any field rendering client settings.</param>
        /// <param name="item">The item containing this field.</param>
        /// <param name="rawValue">The raw value of the field.</param>
        /// <returns>The displayed value of the field.</returns>
        public override object GetDisplayValue(ISPList spList, ISPView spView, ISPItem spItem, object rawValue)
        {
            object value = null;
            if (rawValue != null)
            {
                // Any conversion failure is swallowed and leaves the value null, so a non-null raw
                // value can still produce a null display value.
                try
                {
                    value = SPUtility.ConvertSimpleHtmlToText(rawValue.ToString(), Int32.MaxValue);
                }
                catch(Exception) { }
            }
            return value;
        }
        #region ISPFieldMultiLineText Members

        /// <summary>
        /// Gets or sets the maximum number of rows that a user can enter.
        /// </summary>
        /// <value>The NumLines.</value>
        public int NumLines { get; set; }
        /// <summary>
        /// Gets or sets whether a field supports rich text, and therefore HTML content.
        /// </summary>
        /// <value>The RichText.</value>
        public bool RichText { get; set; }

        /// <summary>
        /// Gets or sets the rich text format.
        /// </summary>
        /// <value>The rich text mode.</value>
        public string RichTextMode { get; set; }

        #endregion ISPFieldMultiLineText Members
    }
}
