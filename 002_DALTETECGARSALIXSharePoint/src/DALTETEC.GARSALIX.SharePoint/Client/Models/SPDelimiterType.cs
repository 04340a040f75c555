namespace DALTETEC.GARSALIX.SharePoint.Client.Models
{
  /// <summary>
  /// An enum that is holding some delimiter types for certain components of SharePoint
  /// </summary>
  public enum SPDelimiterType { Internal, InternalSub }
}
