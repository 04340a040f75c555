namespace DALTETEC.GARSALIX.SharePoint.Client.Models
{
  /// <summary>
  /// An enum of possible navigation types
  /// </summary>
  public enum SPNavigationElementType { None, Web, List, Link, Placeholder, Unkown, Folder, Client}
}
