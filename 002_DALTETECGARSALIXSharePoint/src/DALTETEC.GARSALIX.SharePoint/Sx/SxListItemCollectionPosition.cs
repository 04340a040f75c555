/*
 * Holds a single settable PagingInfo string and nothing else.
 */
namespace DALTETEC.GARSALIX.SharePoint.Sx
{
    public class SxListItemCollectionPosition
    {
        #region Public Properties

        public string PagingInfo { get; set; }
        #endregion
    }
}
