namespace DALTETEC.GARSALIX.SharePoint.Client.Models
{
    /// <summary>
    /// Represents a field of the group by clause of a query.
    /// </summary>
    public class SPQueryGroupByField : ISPQueryGroupByField
    {
        public SPQueryGroupByField()
        {
            // Grouping is ascending unless set otherwise.
            this.Ascending = true;
        }

        public ISPField Field { get; set; }

        public bool Ascending { get; set; }
    }
}
