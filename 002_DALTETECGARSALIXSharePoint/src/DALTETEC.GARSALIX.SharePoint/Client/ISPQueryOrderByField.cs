namespace DALTETEC.GARSALIX.SharePoint.Client
{
    /// <summary>
    /// Represents a field of the order by clause of a query.
    /// </summary>
    public interface ISPQueryOrderByField
    {
        ISPField Field { get; set; }

        /// <summary>
        /// False sorts this field in descending order.
        /// </summary>
        bool Ascending { get; set; }
    }
}
