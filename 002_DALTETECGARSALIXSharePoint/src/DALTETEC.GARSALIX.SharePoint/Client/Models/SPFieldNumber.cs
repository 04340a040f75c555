/*
 * Turns a raw number from a SharePoint list field into text formatted for the list's locale, as a
 * plain number or a percentage. The constructor reads the field's XML attributes and builds one
 * CultureInfo from the list's locale, which it keeps for the life of the field. A Decimals
 * attribute fixes the number of decimal places once. Without it, Decimals is -1 and
 * GetDisplayValue works out the places for each value, writing them into that same CultureInfo
 * before formatting.
 */
using System;
using System.Globalization;
using System.Xml;

namespace DALTETEC.GARSALIX.SharePoint.Client.Models
{
    public class SPFieldNumber : SPField, ISPFieldNumber
    {
        /// <summary>
        /// Shared by every GetDisplayValue call; when Decimals is -1 each call overwrites its
        /// decimal digit settings.
        /// </summary>
        private System.Globalization.CultureInfo cultureInfo;

        public SPFieldNumber()
            : base()
        {
        }

        public SPFieldNumber(ISPList spList, XmlNode xmlField)
            : base(spList, xmlField)
        {
            this.Type = SPFieldType.Number;

            XmlAttributeCollection attrs = xmlField.Attributes;
            // A missing or empty Decimals attribute leaves -1, meaning the places are worked out
            // per value. A missing Percentage attribute leaves the property false.
            if (attrs["Decimals"] != null && !string.IsNullOrEmpty(attrs["Decimals"].Value))
                this.Decimals = int.Parse(attrs["Decimals"].Value);
            else
                this.Decimals = -1;
            if (attrs["Percentage"] != null && !string.IsNullOrEmpty(attrs["Percentage"].Value))
                this.Percentage = bool.Parse(attrs["Percentage"].Value);

            this.cultureInfo = new CultureInfo(spList.RegionalSettings.Locale);
            if (this.Decimals > -1)
            {
                cultureInfo.NumberFormat.NumberDecimalDigits = this.Decimals;
                cultureInfo.NumberFormat.PercentDecimalDigits = this.Decimals;
            }
        }

        /// <summary>
        /// Counts the decimal places by scaling d by 10, 100, and so on until the result is whole:
        /// 1.25 gives 1.25, then 12.5, then 125, so it returns 2. The scaling goes through double.
        /// </summary>
        private int GetDecimals(decimal d, int i = 0)
        {
            decimal tmp = (decimal)((double)d * Math.Pow(10, i));
            if (Math.Round(tmp) == tmp)
                return i;
            else
                return this.GetDecimals(d, i + 1);
        }

        public override object GetDisplayValue(ISPList spList, ISPView spView, ISPItem spItem, object rawValue)
        {
            object displayValue = null;

            if (rawValue != null)
            {
                // Raw values arrive with a dot as the decimal separator, so they are parsed with
                // the invariant culture before being formatted with the list's culture.
                decimal rawValueD = decimal.Parse(rawValue.ToString(), System.Globalization.CultureInfo.InvariantCulture);

                if (this.Decimals == -1)
                {
                    decimal rawValueDtmp = rawValueD;
                    // The P format multiplies by 100, so the places are counted on the scaled
                    // value: 0.125 becomes 12.5, giving 1 place and a result like 12.5 %.
                    if (this.Percentage)
                        rawValueDtmp = rawValueDtmp * 100;
                    int decimals = this.GetDecimals(rawValueDtmp);
                    cultureInfo.NumberFormat.NumberDecimalDigits = decimals;
                    cultureInfo.NumberFormat.PercentDecimalDigits = decimals;
                }

                if (this.Percentage)
                    displayValue = string.Format(cultureInfo, "{0:P}", rawValueD);
                else
                    displayValue = string.Format(cultureInfo, "{0:N}", rawValueD);

                return displayValue;
            }

            return displayValue;
        }

        public override object GetFilterDisplayValue(ISPList spList, ISPView spView, ISPItem spItem, object rawValue)
        {
            return this.GetDisplayValue(spList, spView, spItem, rawValue);
        }

        public int Decimals 
        { 
            get; 
            set; 
        }

        public bool Percentage
        {
            get;
            set;
        }
    }
}
