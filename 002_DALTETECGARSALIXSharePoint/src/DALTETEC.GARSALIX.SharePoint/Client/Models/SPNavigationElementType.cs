namespace DALTETEC.GARSALIX.SharePoint.Client.Models
{
  /// <summary>
  /// An enum of possible navigation types
  /// </summary>
  public enum SPNavigationElementType { None, Web, List, Link, Placeholder, Unkown, Folder, Client, Follows, Webs, GROUP, LIST, Library, ArtificialGroup, AllItems, RecycleBin, Site, SiteGroup, NavigationUrl, Subsite, PageLink, Root, Heading, Separator, SharepointSite, OtherNavigationElement, AudioLibrary, PictureLibrary, Workspace}
}
