namespace DALTETEC.GARSALIX.SharePointExplorer.List.Views.TableView.Fields.LinkTitle
{
    /// <summary>
    /// Column layout of the linked title field: as wide as its longest title.
    /// </summary>
    public class LinkTitleFieldLayoutManager : FieldLayoutManager
    {
        /// <summary>
        /// There is no override here, so the column width comes entirely from the base
        /// FieldLayoutManager sizing.
        /// </summary>
        public LinkTitleFieldLayoutManager()
            : base()
        {
        }
    }
}
