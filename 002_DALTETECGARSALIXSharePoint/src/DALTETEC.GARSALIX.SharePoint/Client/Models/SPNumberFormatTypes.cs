namespace DALTETEC.GARSALIX.SharePoint.Client.Models
{
  /// <summary>
  /// An enum that represents possible number format types
  /// </summary>
  public enum SPNumberFormatTypes
  {
    /// <summary>
    /// Automatic is -1 so it never clashes with a decimal count; the others equal their decimal
    /// places, so TwoDecimals is 2.
    /// </summary>
    Automatic = -1,
    NoDecimal = 0,
    OneDecimal = 1,
    TwoDecimals = 2,
    ThreeDecimals = 3,
    FourDecimals = 4,
    FiveDecimals = 5
  }
}
