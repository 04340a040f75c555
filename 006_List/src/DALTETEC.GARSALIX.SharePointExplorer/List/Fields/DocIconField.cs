/*
 * Recognizes the DocIcon column among a list's computed fields by its StaticName, and supplies
 * each row's cell with a display value built from the item's icon resource, overlay resource and
 * title.
 */
using System;
using System.Xml;
using DALTETEC.GARSALIX.SharePoint.Client;
using DALTETEC.GARSALIX.SharePoint.Client.Models;

namespace DALTETEC.GARSALIX.SharePointExplorer.List.Fields
{
    /// <summary>
    /// The computed document icon field (DocIcon): shows the icon of the item's type.
    /// </summary>
    public class DocIconField : SPField, ISPFieldComputed
    {
        public DocIconField(ISPList spList, XmlNode xmlField)
            : base(spList, xmlField)
        {
            // This assignment runs after the base constructor has read the schema, so the field
            // always ends up as Computed whatever the base set.
            this.Type = SPFieldType.Computed;
        }

        /// <summary>
        /// Checks if the passed computed field is the DocIcon field.
        /// </summary>
        public static bool CheckIfFieldIsDocIconField(ISPList spList, XmlNode xmlField)
        {
            bool result = false;

            // Any failure here, such as a null node or a node without attributes, is caught and
            // reported as "not the DocIcon field" instead of being thrown.
            try
            {
                var attribute = xmlField.Attributes["StaticName"];
                if (attribute != null && attribute.Value != null)
                {
                    // The match ignores case, so a StaticName of "docicon" also counts.
                    result = string.Equals(attribute.Value, "DocIcon", StringComparison.InvariantCultureIgnoreCase);
                }
            }
            catch
            {
                result = false;
            }

            return result;
        }

        /// <summary>
        /// The cell value is built from the item alone; rawValue, the list and the view do not
        /// affect it.
        /// </summary>
        public override object GetDisplayValue(ISPList spList, ISPView spView, ISPItem spItem, object rawValue)
        {
            if (spItem == null)
            {
                return null;
            }

            // Each call returns a new object, whose title serves as the icon's tooltip.
            return new DocIconFieldCellDisplayValue
            {
                ImageResource = spItem.DocIconResource,
                ImageOverlayResource = spItem.DocIconOverlayResource,
                TooltipText = spItem.Title
            };
        }
    }
}
