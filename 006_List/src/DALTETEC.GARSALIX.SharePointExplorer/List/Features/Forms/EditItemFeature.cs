namespace DALTETEC.GARSALIX.SharePointExplorer.List.Features.Forms
{
    /// <summary>
    /// Opens the edit form of the selected item in a form dialog.
    /// </summary>
    public class EditItemFeature : ItemFormFeature
    {
        /// <summary>
        /// Opens the item with FormType.Edit; all selection and dialog logic lives in
        /// ItemFormFeature.
        /// </summary>
        public EditItemFeature()
            : base(BuiltInListFeatureId.EditItem, FormType.Edit)
        {
        }
    }
}
