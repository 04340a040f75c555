namespace DALTETEC.GARSALIX.SharePoint.Client.Models
{
  /// <summary>
  /// An enum that represents possible comparison operators of a query where clause
  /// </summary>
  public enum SPQueryWhereFieldType { 
    /// <summary>
    /// Values are implicit and follow declaration order, so reordering members changes the integer
    /// each one carries.
    /// </summary>
    Eq,
    Neq,
    Gt,
    Geq,
    Lt,
    Leq,
    IsNull,
    IsNotNull,
    BeginsWith,
    Contains,
    DateRangesOverlap
  }
}
