namespace DALTETEC.GARSALIX.SharePoint.Client.Models
{
  /// <summary>
  /// An enum of the field types, named as the Type attribute of a field schema (values as in SharePoint's SPFieldType)
  /// </summary>
  public enum SPFieldType
  {
    /// <summary>
    /// Keep the gaps and the existing numbers when adding members, since each value matches
    /// SharePoint's own numbering.
    /// </summary>
    Invalid = 0,
    Text = 2,
    Note = 3,
    DateTime = 4,
    Choice = 6,
    Lookup = 7,
    Boolean = 8,
    Number = 9,
    Currency = 10,
    URL = 11,
    Computed = 12,
    MultiChoice = 15,
    GridChoice = 16,
    Calculated = 17,
    File = 18,
    Attachments = 19,
    User = 20,
    Recurrence = 21,
    CrossProjectLink = 22,
    ModStat = 23,
    PageSeparator = 26,
    WorkflowStatus = 28,
    AllDayEvent = 29,
    /// <summary>
    /// The taxonomy type and the members after it start at 100, past the core range.
    /// </summary>
    TaxonomyFieldType = 100,
    TaxonomyFieldTypeMulti = 101,
    Rating = 102,
    ModerationStatus = 103,
    Status = 104,
    MultiLineText = 105,
    Custom = 106
  }
}
