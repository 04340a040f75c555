using System;
using System.Xml;
using DALTETEC.GARSALIX.SharePoint.Client;
using DALTETEC.GARSALIX.SharePoint.Client.Models;

namespace DALTETEC.GARSALIX.SharePointExplorer.List.Fields
{
    /// <summary>
    /// The computed title field of a list item that links to the item (LinkTitle, LinkTitleNoMenu).
    /// </summary>
    public class LinkTitleField : SPField, ISPFieldComputed
    {
        public LinkTitleField(ISPList spList, XmlNode xmlField)
            : base(spList, xmlField)
        {
            this.Type = SPFieldType.Computed;
        }

        /// <summary>
        /// Checks if the passed computed field is the linked title of an item.
        /// </summary>
        public static bool CheckIfFieldIsLinkTitleField(ISPList spList, XmlNode xmlField)
        {
            // Either of two static names counts as the linked title, compared without regard to
            // case. A missing StaticName, or an exception while reading it, gives false.
            bool result = false;

            try
            {
                var attribute = xmlField.Attributes["StaticName"];
                if (attribute != null && attribute.Value != null)
                {
                    result = string.Equals(attribute.Value, "LinkTitle", StringComparison.InvariantCultureIgnoreCase) ||
                             string.Equals(attribute.Value, "LinkTitleNoMenu", StringComparison.InvariantCultureIgnoreCase);
                }
            }
            catch
            {
                result = false;
            }

            return result;
        }
    }
}
