/*
 * Displays a calculated field's raw value without any leading prefix that ends in the first ";#"
 * marker.
 */
namespace DALTETEC.GARSALIX.SharePoint.Client.Models
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Xml;

    public class SPFieldCalculated : SPField, ISPFieldCalculated
    {

        public SPFieldCalculated()
        {
        }

        public SPFieldCalculated(ISPList spList, XmlNode xmlField)
            : base(spList, xmlField)
        {
        }

        public override object GetDisplayValue(ISPList spList, ISPView spView, ISPItem spItem, object rawValue)
        {
            object result = null;
            // Only the text after the first ";#" is kept. For example, "float;#12.5" becomes
            // "12.5". Values without the marker, and null, pass through unchanged.
            if (rawValue != null && rawValue.ToString().Contains(";#"))
            {
                string val = rawValue.ToString();
                result = val.Remove(0, val.IndexOf(";#") + 2);
            }
            else
            {
                result = rawValue;
            }
            return result;
        }
    }
}
