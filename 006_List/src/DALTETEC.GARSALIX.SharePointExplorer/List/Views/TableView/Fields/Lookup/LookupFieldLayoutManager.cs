/*
 * Estimates column width for cells whose display value is a LookupFieldDisplayValue, which holds a
 * list of items with titles. The constructor flag chooses between two measurements. When line
 * breaks are allowed, each title sits on its own line, so only the widest title counts. Otherwise
 * the titles are laid end to end and their widths are added together. Both paths start at
 * minWidth, grow only when an item needs more room, add the cell margins, and stop scanning items
 * once maxWidth is reached. Display values of any other type are skipped.
 */
using System;
using DALTETEC.GARSALIX.SharePointExplorer.List.Fields;

namespace DALTETEC.GARSALIX.SharePointExplorer.List.Views.TableView.Fields.Lookup
{
  public class LookupFieldLayoutManager : FieldLayoutManager
  {
    #region Contructors
    public LookupFieldLayoutManager(Boolean isLineBreakAllowed)
    {
      this.IsLineBreakAllowed = isLineBreakAllowed;
    }
    #endregion

    /// <summary>
    /// Appended after every title in the single-line sum, including the last one, so each item adds
    /// its title plus this separator.
    /// </summary>
    private const String SINGLELINE_VALUE_SEPARATOR = "; ";
    /// <summary>
    /// Appended to every title except the last in the multi-line path, so each measured line
    /// matches a line that ends with the separator.
    /// </summary>
    private const String MULTILINE_VALUE_SEPARATOR = ";";

    public bool IsLineBreakAllowed { get; private set; }

    public override void GetDesiredTableViewColumnWidth(IViewContext viewContext, IFieldContext fieldContext, Double minWidth, Double maxWidth, out Double desiredWidth, out Boolean handled)
    {
      // The flag is fixed at construction, so a given instance always measures the same way.
      if (this.IsLineBreakAllowed)
      {
        this.GetDesiredTableViewColumnWidthForMultiLineCellControl(viewContext, fieldContext, minWidth, maxWidth, out desiredWidth, out handled);
      }
      else
      {
        this.GetDesiredTableViewColumnWidthForSingleLineCellControl(viewContext, fieldContext, minWidth, maxWidth, out desiredWidth, out handled);
      }
    }

    private void GetDesiredTableViewColumnWidthForMultiLineCellControl(IViewContext viewContext, IFieldContext fieldContext, Double minWidth, Double maxWidth, out Double desiredWidth, out Boolean handled)
    {
      desiredWidth = Double.NaN;
      handled = false;

      var items = viewContext.GetItems();
      if (items != null)
      {
        var desiredWidthValue = minWidth;
        foreach (var itemContext in items)
        {
          if (desiredWidthValue >= maxWidth)
          {
            break;
          }

          var lookupDisplayValue = itemContext.GetDisplayValue(fieldContext.SPField.InternalName) as LookupFieldDisplayValue;
          if (lookupDisplayValue != null)
          {
            //get the width of the largest line
            var tempWidthValue = 0.0;
            // tempWidthValue holds the widest title measured so far and is compared against
            // maxWidth to stop early. Null entries are skipped, but they still count for the
            // last-index check. So if the final entry is null, the title before it still gets the
            // separator.
            for (var i = 0; i < lookupDisplayValue.Items.Count; i++)
            {
              if (tempWidthValue >= maxWidth)
              {
                break;
              }

              if (lookupDisplayValue.Items[i] == null)
              {
                continue;
              }

              var valueText = lookupDisplayValue.Items[i].Title;
              // Example: titles A and B are measured as the lines "A;" and "B".
              if (i < lookupDisplayValue.Items.Count - 1)
              {
                valueText += MULTILINE_VALUE_SEPARATOR;
              }

              var tempWidth = GetFormatterTextWidth(valueText);
              if (tempWidth > tempWidthValue)
              {
                tempWidthValue = tempWidth;
              }
            }

            // Margins are added after the widest title is found. With a widest title of 60 and
            // margins of 16 each, 92 is compared against the running width.
            if (tempWidthValue + CellMargin.Left + CellMargin.Right > desiredWidthValue)
            {
              desiredWidthValue = tempWidthValue + CellMargin.Left + CellMargin.Right;
            }
          }
        }

        handled = true;
        desiredWidth = desiredWidthValue;
      }
    }

    private void GetDesiredTableViewColumnWidthForSingleLineCellControl(IViewContext viewContext, IFieldContext fieldContext, Double minWidth, Double maxWidth, out Double desiredWidth, out Boolean handled)
    {
      desiredWidth = Double.NaN;
      handled = false;

      var items = viewContext.GetItems();
      if (items != null)
      {
        var desiredWidthValue = minWidth;
        foreach (var itemContext in items)
        {
          if (desiredWidthValue >= maxWidth)
          {
            break;
          }

          var lookupDisplayValue = itemContext.GetDisplayValue(fieldContext.SPField.InternalName) as LookupFieldDisplayValue;
          if (lookupDisplayValue != null)
          {
            //add together the width of the lines
            var tempWidthValue = 0.0;
            // Example: titles A and B are measured as "A; " plus "B; ", including the trailing
            // separator on B.
            for (var i = 0; i < lookupDisplayValue.Items.Count; i++)
            {
              // Summing stops once the running total reaches maxWidth, so long lists are not fully
              // measured and the partial total may exceed maxWidth.
              if (tempWidthValue >= maxWidth)
              {
                break;
              }

              if (lookupDisplayValue.Items[i] == null)
              {
                continue;
              }

              var valueText = lookupDisplayValue.Items[i].Title + SINGLELINE_VALUE_SEPARATOR;

              var tempWidth = GetFormatterTextWidth(valueText);
              tempWidthValue += tempWidth;
            }

            if (tempWidthValue + CellMargin.Left + CellMargin.Right > desiredWidthValue)
            {
              desiredWidthValue = tempWidthValue + CellMargin.Left + CellMargin.Right;
            }
          }
        }

        // If GetItems returns null, handled stays false and desiredWidth remains NaN, the same as
        // in the multi-line path.
        handled = true;
        desiredWidth = desiredWidthValue;
      }
    }
  }
}
