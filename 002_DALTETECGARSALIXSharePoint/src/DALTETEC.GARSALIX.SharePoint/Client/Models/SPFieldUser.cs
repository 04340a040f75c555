/*
 * Gives the display and grouping text for a SharePoint user field. When its XML constructor marks
 * the field multi-valued, a raw value is split into a list of user entries. Otherwise, or if
 * splitting throws, the value is returned as one string with its delimiters stripped.
 */
using System.Collections.Generic;
using System.Xml;

namespace DALTETEC.GARSALIX.SharePoint.Client.Models
{
    public class SPFieldUser : SPField, ISPFieldUser
    {
        public SPFieldUser()
            : base()
        {
        }

        public SPFieldUser(ISPList spList, XmlNode xmlField)
            : base(spList, xmlField)
        {
            this.Filterable = true;
            this.IsMultiValueField = true;
        }

        public override object GetDisplayValue(ISPList spList, ISPView spView, ISPItem spItem, object rawValue)
        {
            object displayValue = null;

            if (rawValue != null)
            {
                try
                {
                    // Any exception from parsing is swallowed, so a malformed value falls through
                    // to the single stripped string.
                    List<string> userFields = SPUtility.ParseMultiColumnValue(rawValue.ToString(), true);
                    if (this.IsMultiValueField)
                        return userFields;
                }
                catch
                {
                }
                displayValue = SPUtility.StripValueDelimter(rawValue.ToString(), true);
            }

            return displayValue;
        }

        /// <summary>
        /// Grouping always uses the single stripped string, never the split list.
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
