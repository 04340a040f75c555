/*
 * Describes a currency column built from its field XML and formats raw values for display. The
 * constructor reads Decimals, defaulting to -1 when it is absent or empty. It builds a culture
 * from the LCID attribute or, failing that, from the list's regional locale. A Decimals of zero or
 * more overrides that culture's number and currency digits; a non-numeric attribute makes
 * int.Parse throw.
 */
using System;
using System.Xml;
using System.Globalization;
using DALTETEC.GARSALIX.SharePoint.Client;
using DALTETEC.GARSALIX.SharePoint.Client.Models;

namespace DALTETEC.GARSALIX.SharePointExplorer.List.Fields
{
  public class CurrencyField : SPField, ISPFieldCurrency
  {
    private CultureInfo cultureInfo;

    public CurrencyField(ISPList spList, XmlNode xmlField) : base(spList, xmlField)
    {
      Type = SPFieldType.Currency;
      XmlAttributeCollection attrs = xmlField.Attributes;
      if (attrs["Decimals"] != null && !String.IsNullOrEmpty(attrs["Decimals"].Value))
      {
        Decimals = int.Parse(attrs["Decimals"].Value);
      }
      else
      {
        Decimals = -1;
      }
      if (attrs["LCID"] != null && !String.IsNullOrEmpty(attrs["LCID"].Value))
      {
        LCID = attrs["LCID"].Value;
        cultureInfo = new CultureInfo(int.Parse(LCID));
      }
      else
      {
        cultureInfo = new CultureInfo(spList.RegionalSettings.Locale);
      }
      if (Decimals > -1)
      {
        cultureInfo.NumberFormat.NumberDecimalDigits = Decimals;
        cultureInfo.NumberFormat.CurrencyDecimalDigits = Decimals;
      }
    }

    public int Decimals { get; set; }

    public string LCID { get; set; }

    public override object GetDisplayValue(ISPList spList, ISPView spView, ISPItem spItem, object rawValue)
    {
      object displayValue = null;
      if (rawValue != null)
      {
        // Raw text is read with the invariant culture, so a dot is the decimal separator, then
        // formatted in the field's culture. Example: with an en-US culture and Decimals 2, raw
        // "1234.5" displays as "$1,234.50". A null raw value stays null.
        decimal rawDecimal = decimal.Parse(rawValue.ToString(), CultureInfo.InvariantCulture);
        displayValue = String.Format(cultureInfo, "{0:C}", rawDecimal);
      }
      return displayValue;
    }
  }
}
