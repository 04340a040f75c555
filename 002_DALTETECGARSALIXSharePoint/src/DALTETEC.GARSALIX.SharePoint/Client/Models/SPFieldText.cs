/*
 * Text field model: the XML constructor lets the base parse the field definition, then sets the
 * type to Text.
 */
using System;
using System.Xml;

namespace DALTETEC.GARSALIX.SharePoint.Client.Models
{
    public class SPFieldText : SPField, ISPFieldText
    {
        public SPFieldText()
        {
        }

        public SPFieldText(ISPList spList, XmlNode xmlField)
            : base(spList, xmlField)
        {
            Type = SPFieldType.Text;
        }
    }
}
