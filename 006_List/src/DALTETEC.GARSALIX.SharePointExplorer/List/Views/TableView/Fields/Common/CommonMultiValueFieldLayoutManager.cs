using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace DALTETEC.GARSALIX.SharePointExplorer.List.Views.TableView.Fields.Common
{
    /// <summary>
    /// Provides standardized layout logic for multiple-value fields.
    /// </summary>
    public class CommonMultiValueFieldLayoutManager : FieldLayoutManager
    {
        /// <summary>
        /// This constant represents the separator character used between values in the non line-breaking version of a field.
        /// </summary>
        private const string SINGLELINE_VALUE_SEPARATOR = "; ";

        /// <summary>
        /// This constant represents the separator character used between values in the line-breaking version of a field.
        /// </summary>
        private const string MULTILINE_VALUE_SEPARATOR = ";";

        /// <summary>
        /// Initializes a new instance of the <see cref="CommonMultiValueFieldLayoutManager"/> class.
        /// </summary>
        /// <param name="isLineBreakAllowed">Indicates whether long content should be broken onto multiple lines.</param>
        public CommonMultiValueFieldLayoutManager(bool isLineBreakAllowed)
        {
            this.IsLineBreakAllowed = isLineBreakAllowed;
        }

        /// <summary>
        /// Indicates whether long content should be broken onto multiple lines.
        /// </summary>
        public bool IsLineBreakAllowed
        {
            get;
            private set;
        }

        /// <summary>
        /// Wrapped cells need only their widest line, while single-line cells need the sum of all
        /// their values.
        /// </summary>
        public override void GetDesiredTableViewColumnWidth(IViewContext viewContext, IFieldContext fieldContext, double minWidth, double maxWidth, out double desiredWidth, out bool handled)
        {
            if (this.IsLineBreakAllowed)
            {
                GetDesiredTableViewColumnWidthForMultiLineCellControl(viewContext, fieldContext, minWidth, maxWidth, out desiredWidth, out handled);
            }
            else
            {
                GetDesiredTableViewColumnWidthForSingleLineCellControl(viewContext, fieldContext, minWidth, maxWidth, out desiredWidth, out handled);
            }
        }

        private void GetDesiredTableViewColumnWidthForMultiLineCellControl(IViewContext viewContext, IFieldContext fieldContext, double minWidth, double maxWidth, out double desiredWidth, out bool handled)
        {
            // These defaults are returned when the view has no item collection, so the caller must
            // apply its own sizing.
            desiredWidth = double.NaN;
            handled = false;

            IEnumerable<IItemContext> items = viewContext.GetItems();
            if (items != null)
            {
                // Starting at minWidth means the result is never below it. It can exceed maxWidth,
                // because the limit is checked before each item is measured. Example: maxWidth
                // 200, current width 180, next item 250 wide gives 250 plus margins.
                double desiredCellWidth = minWidth;
                foreach (IItemContext item in items)
                {
                    // Exit the foreach loop if we already have to make the cell as wide as possible.
                    if (desiredCellWidth >= maxWidth)
                    {
                        break;
                    }

                    // Values that are not IEnumerable<object> are skipped and never widen the
                    // column. A plain string is IEnumerable<char>, so it does not qualify.
                    IEnumerable<object> fieldValues = item.GetDisplayValue(fieldContext.SPField.InternalName) as IEnumerable<object>;
                    if (fieldValues != null)
                    {
                        //One cell can have several values and every value is written on a separate line.
                        // Therefore, we calculate width for all lines and use the maximum value to decide
                        // how wide the cell control needs to be.
                        double currentItemMaxLineWidth = 0;
                        // Count() and ElementAt() run on every pass. For a lazy sequence, each
                        // call enumerates it again.
                        for (int index = 0; index < fieldValues.Count(); index++)
                        {
                            // Exit the for loop if we exceed the maximum width.
                            if (currentItemMaxLineWidth >= maxWidth)
                            {
                                // The line that reached maxWidth is kept, so the item's width can
                                // end above maxWidth.
                                break;
                            }

                            object fieldValue = fieldValues.ElementAt(index);
                            // Null values are skipped but still occupy an index. A trailing null
                            // therefore leaves a separator on the last value that is actually
                            // drawn.
                            if (fieldValue != null)
                            {
                                string fieldTextValue = fieldValue.ToString();

                                // Every value except the last carries the separator. Example: A,
                                // B, C are measured as "A;", "B;", "C".
                                if (index < fieldValues.Count() - 1)
                                {
                                    //Add separator character.
                                    fieldTextValue = fieldTextValue + MULTILINE_VALUE_SEPARATOR;
                                }

                                double fieldTextWidth = GetFormatterTextWidth(fieldTextValue);

                                if (fieldTextWidth > currentItemMaxLineWidth)
                                {
                                    currentItemMaxLineWidth = fieldTextWidth;
                                }
                            }
                        }

                        // Margins are added once per cell, not once per line.
                        if (currentItemMaxLineWidth + CellMargin.Left + CellMargin.Right > desiredCellWidth)
                        {
                            desiredCellWidth = currentItemMaxLineWidth + CellMargin.Left + CellMargin.Right;
                        }
                    }
                }

                handled = true;
                desiredWidth = desiredCellWidth;

            }
        }

        private void GetDesiredTableViewColumnWidthForSingleLineCellControl(IViewContext viewContext, IFieldContext fieldContext, double minWidth, double maxWidth, out double desiredWidth, out bool handled)
        {
            desiredWidth = double.NaN;
            handled = false;

            IEnumerable<IItemContext> items = viewContext.GetItems();
            if (items != null)
            {
                double desiredCellWidth = minWidth;
                foreach (IItemContext item in items)
                {
                    // Exit the foreach loop if we already have to make the cell as wide as possible.
                    if (desiredCellWidth >= maxWidth)
                    {
                        break;
                    }

                    IEnumerable<object> fieldValues = item.GetDisplayValue(fieldContext.SPField.InternalName) as IEnumerable<object>;
                    if (fieldValues != null)
                    {
                        //All the values are presented on the same row of table view. Therefore
                        // we have to sum up width for every value and use the sum to decide
                        // how wide the cell control needs to be.
                        double currentItemFieldCombinedWidths = 0;
                        // Example: values A, B, C are measured as "A; " + "B; " + "C". Widths 30,
                        // 30, 10 with margins 4 and 4 give 78.
                        for (int index = 0; index < fieldValues.Count(); index++)
                        {
                            // Exit the for loop if we exceed the maximum width.
                            if (currentItemFieldCombinedWidths >= maxWidth)
                            {
                                // The value that pushed the sum past maxWidth is already counted,
                                // so the total can overshoot maxWidth.
                                break;
                            }

                            object fieldValue = fieldValues.ElementAt(index);
                            if (fieldValue != null)
                            {
                                string fieldTextValue = fieldValue.ToString();

                                if (index < fieldValues.Count() - 1)
                                {
                                    //Add separator character.
                                    fieldTextValue = fieldTextValue + SINGLELINE_VALUE_SEPARATOR;
                                }

                                double fieldTextWidth = GetFormatterTextWidth(fieldTextValue);

                                currentItemFieldCombinedWidths = currentItemFieldCombinedWidths + fieldTextWidth;
                            }
                        }

                        if (currentItemFieldCombinedWidths + CellMargin.Left + CellMargin.Right > desiredCellWidth)
                        {
                            desiredCellWidth = currentItemFieldCombinedWidths + CellMargin.Left + CellMargin.Right;
                        }
                    }
                }

                handled = true;
                desiredWidth = desiredCellWidth;
            }
        }
    }
}
