namespace DALTETEC.GARSALIX.SharePoint.Client.Models
{
  /// <summary>
  /// An enum that represents possible date time format types
  /// </summary>
  public enum SPFieldDateTimeFormatType { DateOnly, DateTime }
}
