/*
 * Search request value: a keyword and an item limit, set through the constructor or the
 * properties.
 */
namespace DALTETEC.GARSALIX.SharePoint.Client.Models
{
    public class SPSearchCriteria : ISPSearchCriteria
    {
        #region Constructors

        public SPSearchCriteria()
        { 
        }

        /// <summary>
        /// Values are stored as given; nothing checks for an empty keyword or a non-positive limit.
        /// </summary>
        public SPSearchCriteria(string keyword, int itemLimit)
        {
            this.Keyword = keyword;
            this.ItemLimit = itemLimit;
        }

        #endregion

        #region ISPSearchCriteria Members

        public string Keyword { get; set; }

        public int ItemLimit { get; set; }

        #endregion
    }
}
