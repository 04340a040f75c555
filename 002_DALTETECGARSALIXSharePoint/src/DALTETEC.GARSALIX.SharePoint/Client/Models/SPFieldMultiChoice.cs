/*
 * Field that allows several choices: the constructor sets Type to MultiChoice after the base
 * constructor copies the XML attributes, and display values go through
 * SPUtility.StripValueDelimter, with a null raw value staying null.
 */
using System;
using System.Xml;

namespace DALTETEC.GARSALIX.SharePoint.Client.Models
{
    public class SPFieldMultiChoice : SPField, ISPFieldMultiChoice
    {
        public SPFieldMultiChoice()
        {
        }

        public SPFieldMultiChoice(ISPList spList, XmlNode xmlField)
            : base(spList, xmlField)
        {
            this.Type = SPFieldType.MultiChoice;
        }

        public override object GetDisplayValue(ISPList spList, ISPView spView, ISPItem spItem, object rawValue)
        {
            object displayValue = null;

            if (rawValue != null)
            {
                displayValue = SPUtility.StripValueDelimter(rawValue.ToString(), false);
            }
            return displayValue;
        }
    }
}
