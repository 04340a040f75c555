using System.Xml;
using DALTETEC.GARSALIX.SharePoint.Net;

namespace DALTETEC.GARSALIX.SharePoint.Client.Models
{
    /// <summary>
    /// A choice field.
    /// </summary>
    public class SPFieldChoice : SPField, ISPFieldChoice
    {
        /// <summary>
        /// Initializes a new instance of the SPFieldChoice class.
        /// </summary>
        public SPFieldChoice()
        { 
        }

        /// <summary>
        /// Initializes a new instance of the SPFieldChoice class.
        /// </summary>
        public SPFieldChoice(ISPList spList, XmlNode xmlField)
            : base(spList, xmlField)
        {
            // The base constructor runs first, so this assignment overrides any Type it set.
            this.Type = SPFieldType.Choice;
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
            // A null raw value gives null, not an empty string, so callers must allow a null
            // display value.
            object value = null;
            if (rawValue != null)
            {
                // Only the string form of the raw value is used, so any non-null object is handled
                // through ToString.
                value = SPUtility.StripValueDelimter(rawValue.ToString(), false);
            }
            return value;
        }
    }
}
