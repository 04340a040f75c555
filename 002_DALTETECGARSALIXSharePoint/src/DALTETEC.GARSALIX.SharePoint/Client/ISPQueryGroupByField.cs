namespace DALTETEC.GARSALIX.SharePoint.Client
{
    /// <summary>
    /// Represents a field of the group by clause of a query.
    /// </summary>
    public interface ISPQueryGroupByField
    {
        ISPField Field { get; set; }

        /// <summary>
        /// False orders the groups in descending order.
        /// </summary>
        bool Ascending { get; set; }
    }
}
