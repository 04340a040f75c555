namespace DALTETEC.GARSALIX.SharePointExplorer.List.Features.Forms
{
    /// <summary>
    /// Opens the display form of the selected item in a form dialog.
    /// </summary>
    public class ViewItemFeature : ItemFormFeature
    {
        /// <summary>
        /// Same flow as EditItemFeature, but it opens the display form with FormType.View.
        /// </summary>
        public ViewItemFeature()
            : base(BuiltInListFeatureId.ViewItem, FormType.View)
        {
        }
    }
}
