namespace DALTETEC.GARSALIX.SharePoint.Client
{
    /// <summary>
    /// Represents the recurrence field of a calendar.
    /// </summary>
    public interface ISPFieldRecurrence : ISPField
    {
    }
}
