/*
 * Holds the settings of a list query as plain settable properties, with no checks or defaults.
 */
namespace DALTETEC.GARSALIX.SharePoint.Sx
{
    public class SxCamlQuery
    {
        #region Public Properties

        public bool DatesInUtc { get; set; }

        public string FolderServerRelativeUrl { get; set; }

        public SxListItemCollectionPosition ListItemCollectionPosition { get; set; }

        public string ViewXml { get; set; }

        #endregion
    }
}
