namespace DALTETEC.GARSALIX.SharePointExplorer.List.Views.TableView.Fields.Url
{
    /// <summary>
    /// Column layout of a hyperlink or picture field: hyperlinks as wide as their longest description,
    /// pictures a fixed thumbnail width.
    /// </summary>
    public class UrlFieldLayoutManager : FieldLayoutManager
    {
        /// <summary>
        /// The width of a picture cell.
        /// </summary>
        private const double URL_FIELD_IMAGE_WIDTH = 64d;

        public UrlFieldLayoutManager(bool isImage)
            : base()
        {
            this.IsImage = isImage;
        }

        /// <summary>
        /// Indicates whether the field shows pictures instead of hyperlinks.
        /// </summary>
        public bool IsImage { get; private set; }

        public override void GetDesiredTableViewColumnWidth(IViewContext viewContext, IFieldContext fieldContext, double minWidth, double maxWidth, out double desiredWidth, out bool handled)
        {
            // Pictures get a fixed width without reading any item, e.g. 64 + 4 + 4 = 72 with
            // 4-unit margins.
            if (this.IsImage)
            {
                desiredWidth = URL_FIELD_IMAGE_WIDTH + CellMargin.Left + CellMargin.Right;
                handled = true;
                return;
            }

            // Hyperlinks get the base sizing unchanged.
            base.GetDesiredTableViewColumnWidth(viewContext, fieldContext, minWidth, maxWidth, out desiredWidth, out handled);
        }
    }
}
