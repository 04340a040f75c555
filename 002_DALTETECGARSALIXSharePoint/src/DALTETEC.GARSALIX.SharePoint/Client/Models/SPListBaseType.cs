namespace DALTETEC.GARSALIX.SharePoint.Client.Models
{
  /// <summary>
  /// An enum of the base types of a list (the BaseType attribute of a list schema)
  /// </summary>
  public enum SPListBaseType
  {
    GenericList = 0,
    DocumentLibrary = 1,
    /// <summary>
    /// There is no 2. The numbers follow the BaseType attribute and are not a count.
    /// </summary>
    DiscussionBoard = 3,
    Survey = 4,
    Issue = 5
  }
}
