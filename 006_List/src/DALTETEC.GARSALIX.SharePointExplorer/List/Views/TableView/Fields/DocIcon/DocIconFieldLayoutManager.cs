using System.Collections.Generic;

namespace DALTETEC.GARSALIX.SharePointExplorer.List.Views.TableView.Fields.DocIcon
{
    /// <summary>
    /// Gives the doc icon column a fixed width, whatever the minimum and maximum widths passed in.
    /// </summary>
    public class DocIconFieldLayoutManager : FieldLayoutManager
    {
        /// <summary>
        /// The docicon field image width
        /// </summary>
        private const double DOCICON_FIELD_IMAGE_WIDTH = 18d;

        /// <summary>
        /// Initializes a new instance of the <see cref="DocIconFieldLayoutManager"/> class.
        /// </summary>
        public DocIconFieldLayoutManager()
            : base()
        {
        }

        /// <summary>
        /// Gets the desired width of the table view column.
        /// </summary>
        /// <param name="viewContext">Current SPView instance available to the control panel content.</param>
        /// <param name="fieldContext">Current SPField instance available to the control panel content.</param>
        /// <param name="minWidth">The min width.</param>
        /// <param name="maxWidth">The maximum width.</param>
        /// <param name="desiredWidth">Desired width of the field.</param>
        /// <param name="handled">Indicates whether the desired width of the field was handled.</param>
        public override void GetDesiredTableViewColumnWidth(IViewContext viewContext, IFieldContext fieldContext, double minWidth, double maxWidth, out double desiredWidth, out bool handled)
        {
            // The width is the icon width plus the left and right cell margins, so margins of 4
            // and 4 give 26. Setting handled to true marks the width as decided here.
            desiredWidth = DOCICON_FIELD_IMAGE_WIDTH + CellMargin.Left + CellMargin.Right;
            handled = true;
        }
    }
}
