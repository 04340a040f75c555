namespace DALTETEC.GARSALIX.SharePoint.Client
{
    /// <summary>
    /// Represents the all day event field of a calendar.
    /// </summary>
    public interface ISPFieldAllDayEvent : ISPField
    {
    }
}
