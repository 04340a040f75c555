/*
 * Formats raw number values of a list column for display using the list's locale. Decimals and
 * Percentage come from the field's XML attributes; a missing Decimals is stored as -1, which makes
 * each display call count the digits the value needs and write that count into a culture object
 * shared by all calls on this field. Percentages use the P format, other numbers the N format.
 */
using System;
using System.Collections.Generic;
using DALTETEC.GARSALIX.SharePoint.Client;
using DALTETEC.GARSALIX.SharePoint.Client.Models;
using System.Xml;
using System.Globalization;

namespace DALTETEC.GARSALIX.SharePointExplorer.List.Fields
{
    public class NumberField : SPField, ISPFieldNumber
    {
        private CultureInfo cultureInfo;

        public NumberField(ISPList spList, XmlNode xmlField) :
            base(spList, xmlField)
        {
            this.Type = SPFieldType.Number;

            var attributes = xmlField.Attributes;
            // -1 marks that no Decimals attribute was given; a given value fixes both number and
            // percent digits once, further down in this constructor.
            if (attributes["Decimals"] != null && !String.IsNullOrEmpty(attributes["Decimals"].Value))
                this.Decimals = Convert.ToInt32(attributes["Decimals"].Value);
            else
                this.Decimals = -1;

            if (attributes["Percentage"] != null && !String.IsNullOrEmpty(attributes["Percentage"].Value))
                this.Percentage = Convert.ToBoolean(attributes["Percentage"].Value);

            this.cultureInfo = new CultureInfo(spList.RegionalSettings.Locale);
            if (this.Decimals > -1)
            {
                this.cultureInfo.NumberFormat.NumberDecimalDigits = this.Decimals;
                this.cultureInfo.NumberFormat.PercentDecimalDigits = this.Decimals;
            }
        }

        public Int32 Decimals { get; set; }

        public Boolean Percentage { get; set; }

        #region ISPField Members

        public override Object GetDisplayValue(ISPList spList, ISPView spView, ISPItem spItem, Object rawValue)
        {
            Object displayValue = null;

            if (rawValue != null)
            {
                // Raw values are parsed with the invariant culture, so a stored "3.5" is read as
                // three and a half whatever the list locale.
                var value = Decimal.Parse(rawValue.ToString(), CultureInfo.InvariantCulture);

                if (this.Decimals == -1)
                {
                    var adjustedValue = value;
                    // P multiplies by 100 when formatting, so digits are counted on the scaled
                    // value: 0.125 becomes 12.5 and gets one decimal.
                    if (this.Percentage)
                        adjustedValue = adjustedValue * 100m;

                    var numberOfDecimals = this.GetDecimals(adjustedValue);

                    this.cultureInfo.NumberFormat.NumberDecimalDigits = numberOfDecimals;
                    this.cultureInfo.NumberFormat.PercentDecimalDigits = numberOfDecimals;
                }

                if (this.Percentage)
                {
                    displayValue = String.Format(this.cultureInfo, "{0:P}", value);
                }
                else
                {
                    displayValue = String.Format(this.cultureInfo, "{0:N}", value);
                }
                return displayValue;
            }

            return displayValue;
        }

        public override Object GetFilterDisplayValue(ISPList spList, ISPView spView, ISPItem spItem, Object rawValue)
        {

            return this.GetDisplayValue(spList, spView, spItem, rawValue);
        }

        private Int32 GetDecimals(decimal d, Int32 i = 0)
        {
            // Scales by 10 to the power i until the result is whole: for 1.25, i=0 gives 1.25, i=1
            // gives 12.5, i=2 gives 125, so 2 is returned.
            decimal result = (decimal)((double)d * Math.Pow(10, i));
            if (Math.Round(result) == result)
            {
                return i;
            }
            return GetDecimals(d, i + 1);
        }
        #endregion
    }
}
