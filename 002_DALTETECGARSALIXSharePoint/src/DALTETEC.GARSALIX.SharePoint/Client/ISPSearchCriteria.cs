namespace DALTETEC.GARSALIX.SharePoint.Client
{
    /// <summary>
    /// Represents the criteria of a keyword search in a list.
    /// </summary>
    public interface ISPSearchCriteria
    {
        /// <summary>
        /// This is the only text criterion; there is no field filter here.
        /// </summary>
        string Keyword { get; set; }

        int ItemLimit { get; set; }
    }
}
