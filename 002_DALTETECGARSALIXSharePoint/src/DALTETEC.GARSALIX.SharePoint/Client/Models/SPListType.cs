namespace DALTETEC.GARSALIX.SharePoint.Client.Models
{
  /// <summary>
  /// An enum of the list templates (the ServerTemplate attribute of a list schema); some templates have two names
  /// </summary>
  public enum SPListType
  {
    GenericList = 100,
    /// <summary>
    /// Aliases share a value, so converting a value back to a name may give either alias. Compare
    /// values, not names.
    /// </summary>
    Generic = 100,
    DocumentLibrary = 101,
    Survey = 102,
    Links = 103,
    Announcements = 104,
    Contacts = 105,
    Events = 106,
    Tasks = 107,
    DiscussionBoard = 108,
    PictureLibrary = 109,
    XMLForm = 115,
    WebPageLibrary = 119,
    DataConnectionLibrary = 130,
    WorkflowHistory = 140,
    GanttTasks = 150,
    TasksWithTimelineAndHierarchy = 171,
    Agenda = 201,
    MeetingAgenda = 201,
    MeetingDecision = 204,
    MeetingObjective = 207,
    MeetingThingsToBring = 211,
    HomePageLibrary = 212,
    Comments = 302,
    Circulation = 405,
    TimeCard = 420,
    ReportLibrary = 433,
    Microfeed = 544,
    MySiteDocumentLibrary = 700,
    MyDocumentLibrary = 700,
    PageLibrary = 850,
    IssueTracking = 1100,
    Issues = 1100,
    WordPublish = 10000
  }
}
