/*
 * A file field: the schema constructor sets the type to File, and the display value is the raw
 * value with its delimiter removed by SPUtility.StripValueDelimter.
 */
using System.Xml;

namespace DALTETEC.GARSALIX.SharePoint.Client.Models
{
    /// <summary>
    /// A file field (FileLeafRef, FileRef): its raw value is "ID;#name".
    /// </summary>
    public class SPFieldFile : SPField
    {
        public SPFieldFile()
        {
        }

        public SPFieldFile(ISPList spList, XmlNode xmlField)
            : base(spList, xmlField)
        {
            this.Type = SPFieldType.File;
        }

        public override object GetDisplayValue(ISPList spList, ISPView spView, ISPItem spItem, object rawValue)
        {
            object displayValue = null;

            // A null raw value gives a null display value, so no string is built.
            if (rawValue != null)
            {
                displayValue = SPUtility.StripValueDelimter(rawValue.ToString(), true);
            }

            return displayValue;
        }
    }
}
