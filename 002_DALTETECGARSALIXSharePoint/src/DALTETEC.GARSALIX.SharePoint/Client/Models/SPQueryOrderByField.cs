/*
 * Describes one sort key of a query: the field to order by and its direction, which starts as
 * ascending.
 */
namespace DALTETEC.GARSALIX.SharePoint.Client.Models
{
    public class SPQueryOrderByField : ISPQueryOrderByField
    {
        public SPQueryOrderByField()
        {
            this.Ascending = true;
        }

        public ISPField Field
        {
            get;
            set;
        }

        public bool Ascending
        {
            get;
            set;
        }
    }
}
