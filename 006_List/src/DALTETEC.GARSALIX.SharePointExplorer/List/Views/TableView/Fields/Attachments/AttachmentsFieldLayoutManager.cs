namespace DALTETEC.GARSALIX.SharePointExplorer.List.Views.TableView.Fields.Attachments
{
    /// <summary>
    /// Column layout of the attachments field: a fixed width that holds the paper-clip icon.
    /// </summary>
    public class AttachmentsFieldLayoutManager : FieldLayoutManager
    {
        /// <summary>
        /// The attachments field image width
        /// </summary>
        private const double ATTACHMENTS_FIELD_IMAGE_WIDTH = 16d;

        public AttachmentsFieldLayoutManager()
            : base()
        {
        }

        public override void GetDesiredTableViewColumnWidth(IViewContext viewContext, IFieldContext fieldContext, double minWidth, double maxWidth, out double desiredWidth, out bool handled)
        {
            // The width is fixed and no item is read. It is the 16-unit icon plus both cell
            // margins, e.g. 16 + 4 + 4 = 24 with 4-unit margins.
            desiredWidth = ATTACHMENTS_FIELD_IMAGE_WIDTH + CellMargin.Left + CellMargin.Right;
            handled = true;
        }
    }
}
