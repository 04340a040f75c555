/*
 * Turns the raw value of a SharePoint Boolean field into display text for a list. The raw value
 * counts as true only when its string form is exactly "1". The list's regional locale number then
 * chooses between Ja/Nein and Yes/No, and filter display returns the same text.
 */
using System.Xml;

namespace DALTETEC.GARSALIX.SharePoint.Client.Models
{
    public class SPFieldBoolean : SPField, ISPFieldBoolean
    {
        public SPFieldBoolean()
            : base()
        {
        }

        public SPFieldBoolean(ISPList spList, XmlNode xmlField)
            : base(spList, xmlField)
        {
            // This runs after the base constructor has read the field XML, so the type is fixed to
            // Boolean whatever the base set.
            this.Type = SPFieldType.Boolean;
        }

        public override object GetDisplayValue(ISPList spList, ISPView spView, ISPItem spItem, object rawValue)
        {
            object result = null;
            // A null raw value returns null; any non-null value always yields one of the four
            // words.
            if (rawValue != null)
            {
                bool boolValue = false;
                // Only "1" means true, so "0", "True" or "-1" all display as false.
                if (rawValue.ToString().Equals("1", System.StringComparison.InvariantCultureIgnoreCase))
                {
                    boolValue = true;
                }

                // Needs spList and its RegionalSettings to be set. Five listed locale numbers
                // select Ja/Nein, and any other number selects Yes/No.
                int locale = spList.RegionalSettings.Locale;
                if (boolValue)
                {
                    if (locale == 3079 || locale == 1031 || locale == 5127 || locale == 4103 || locale == 2055)
                    {
                        result = "Ja";
                    }
                    else
                    {
                        result = "Yes";
                    }
                }
                else
                {
                    if (locale == 3079 || locale == 1031 || locale == 5127 || locale == 4103 || locale == 2055)
                    {
                        result = "Nein";
                    }
                    else
                    {
                        result = "No";
                    }
                }
                
                
            }

            return result;
        }

        public override object GetFilterDisplayValue(ISPList spList, ISPView spView, ISPItem spItem, object rawValue)
        {
            return GetDisplayValue(spList, spView, spItem, rawValue);
        }
    }
}
