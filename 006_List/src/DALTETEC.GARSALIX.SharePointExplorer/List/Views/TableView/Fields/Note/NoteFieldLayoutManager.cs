/*
 * Measures how wide a table column of a multi-line text field should be. It reads each item's
 * NoteFieldDisplayValue and measures either the single-line text or every line of the whole text,
 * depending on IsLineBreakAllowed. It keeps the largest width plus the cell margins, starting from
 * minWidth.
 */
using System;
using DALTETEC.GARSALIX.SharePointExplorer.List.Fields;

namespace DALTETEC.GARSALIX.SharePointExplorer.List.Views.TableView.Fields.Note
{
    /// <summary>
    /// Column layout of a multi-line text field: the first line of each value, or its widest line when
    /// line breaks are allowed.
    /// </summary>
    public class NoteFieldLayoutManager : FieldLayoutManager
    {
        public NoteFieldLayoutManager(bool isLineBreakAllowed)
            : base()
        {
            this.IsLineBreakAllowed = isLineBreakAllowed;
        }

        /// <summary>
        /// Indicates whether the whole text is shown on several lines.
        /// </summary>
        public bool IsLineBreakAllowed { get; private set; }

        public override void GetDesiredTableViewColumnWidth(IViewContext viewContext, IFieldContext fieldContext, double minWidth, double maxWidth, out double desiredWidth, out bool handled)
        {
            // Without an item list the method returns NaN and reports the width as not handled.
            desiredWidth = double.NaN;
            handled = false;

            var items = viewContext.GetItems();
            if (items == null)
            {
                return;
            }

            // Starting from minWidth means the result is never narrower than minWidth. For
            // example, with minWidth 50, margins of 4 and 4 and text widths of 30 and 80, the
            // result stays 50 after the first item and becomes 88 after the second.
            var desiredWidthValue = minWidth;
            foreach (var itemContext in items)
            {
                // Scanning stops once maxWidth is reached, but the width already found may be
                // larger than maxWidth.
                if (desiredWidthValue >= maxWidth)
                {
                    break;
                }

                // Items whose value is not a note display value, such as empty cells, are skipped.
                var displayValue = itemContext.GetDisplayValue(fieldContext.SPField.InternalName) as NoteFieldDisplayValue;
                if (displayValue == null)
                {
                    continue;
                }

                var tempWidth = 0.0;
                if (this.IsLineBreakAllowed)
                {
                    // Splitting on both CRLF and LF measures Windows and Unix line ends alike; a
                    // null text measures as one empty line.
                    var lines = (displayValue.MultiLineText ?? string.Empty).Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
                    foreach (var line in lines)
                    {
                        tempWidth = Math.Max(tempWidth, GetFormatterTextWidth(line));
                        // Once one line reaches maxWidth, no longer line can change the outcome.
                        if (tempWidth >= maxWidth)
                        {
                            break;
                        }
                    }
                }
                else
                {
                    tempWidth = GetFormatterTextWidth(displayValue.SingleLineText ?? string.Empty);
                }

                if (tempWidth + CellMargin.Left + CellMargin.Right > desiredWidthValue)
                {
                    desiredWidthValue = tempWidth + CellMargin.Left + CellMargin.Right;
                }
            }

            handled = true;
            desiredWidth = desiredWidthValue;
        }
    }
}
