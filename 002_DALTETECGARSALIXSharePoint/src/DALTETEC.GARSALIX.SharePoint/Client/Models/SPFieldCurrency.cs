/*
 * Formats currency field values with a culture built from the field's XML definition. The
 * constructor reads the Decimals and LCID attributes. Without LCID it falls back to the list's
 * regional locale. When Decimals is given, it overrides the culture's decimal digits.
 * GetDisplayValue then parses raw values in invariant format and formats them with that culture.
 */
namespace DALTETEC.GARSALIX.SharePoint.Client.Models
{
    using System;
    using System.Globalization;
    using System.Xml;

    public class SPFieldCurrency : SPField, ISPFieldCurrency
    {
        /// <summary>
        /// Built only by the XML constructor. The parameterless constructor leaves it null.
        /// </summary>
        private CultureInfo cultureInfo;

        public SPFieldCurrency()
        {
        }

        public SPFieldCurrency(ISPList spList, XmlNode xmlField)
            : base(spList, xmlField)
        {
            Type = SPFieldType.Currency;
            XmlAttributeCollection attributes = xmlField.Attributes;

            if ((attributes["Decimals"] != null) && (!string.IsNullOrEmpty(attributes["Decimals"].Value)))
            {
                Decimals = int.Parse(attributes["Decimals"].Value);
            }
            else
            {
                // -1 means "not specified" and leaves the culture's default digit count in place.
                Decimals = -1;
            }

            if ((attributes["LCID"] != null) && (!string.IsNullOrEmpty(attributes["LCID"].Value)))
            {
                LCID = attributes["LCID"].Value;
                // LCID is kept as the raw attribute string. A non-numeric value makes int.Parse
                // throw.
                cultureInfo = new CultureInfo(int.Parse(LCID));
            }
            else
            {
                cultureInfo = new CultureInfo(spList.RegionalSettings.Locale);
            }

            if (Decimals > -1)
            {
                // Both the number and currency digit counts are set, so the "C" format below
                // follows Decimals. For example, with Decimals 2 the value 3.456 shows as 3.46
                // plus the culture's currency symbol.
                cultureInfo.NumberFormat.NumberDecimalDigits = Decimals;
                cultureInfo.NumberFormat.CurrencyDecimalDigits = Decimals;
            }
        }

        public override object GetDisplayValue(ISPList spList, ISPView spView, ISPItem spItem, object rawValue)
        {
            object result = null;
            if (rawValue != null)
            {
                // Raw values arrive in invariant format, such as "1234.5". A null raw value yields
                // null.
                decimal tmpValue = decimal.Parse(rawValue.ToString(), CultureInfo.InvariantCulture);
                result = string.Format(cultureInfo, "{0:C}", tmpValue);
            }
            return result;
        }

        public int Decimals { get; set; }

        public string LCID { get; set; }
    }
}
