/*
 * Estimates how wide a table view column must be by measuring cell text with the application's
 * body text settings. The constructor copies the font, size and brush from a TextBlock styled with
 * BodyTextBlockStyle, so Application.Current must exist when it runs. The measuring methods reuse
 * those stored settings. GetDesiredTableViewColumnWidth goes through the view's items and measures
 * each display value plus the left and right cell margins. It keeps the widest result it finds.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using DALTETEC.GARSALIX.SharePointExplorer.Extensibility.List.View;

namespace DALTETEC.GARSALIX.SharePointExplorer.List.Views.TableView
{
  public class FieldLayoutManager : ICustomFieldLayoutManager, IListFieldLayoutManager
  {
    public FieldLayoutManager()
    {
      // If the style resource is absent, the TextBlock keeps its default font, size and brush, and
      // measurement still works with those defaults.
      var textBlockStyle = Application.Current.TryFindResource("BodyTextBlockStyle") as Style;

      var textBlock = new TextBlock();
      if (textBlockStyle != null)
      {
        textBlock.SetValue(TextBlock.StyleProperty, textBlockStyle);
      }

      // The margins are 16 units on each side, so every measured text width has 32 added before it
      // is compared.
      CellMargin = new Thickness(16.0, 0.0, 16.0, 0.0);
      TextBrush = textBlock.Foreground;
      TextFontSize = textBlock.FontSize;

      TextTypeface = new Typeface(textBlock.FontFamily, textBlock.FontStyle, textBlock.FontWeight, textBlock.FontStretch);
    }

    public Thickness CellMargin { get; set; }

    public Brush TextBrush { get; set; }

    public Double TextFontSize { get; set; }

    public Typeface TextTypeface { get; set; }

    public virtual FormattedText GetFormattedText(String rawText)
    {
      var result = new FormattedText(rawText, System.Globalization.CultureInfo.CurrentUICulture, FlowDirection.LeftToRight, TextTypeface, TextFontSize, TextBrush);
      return result;
    }

    /// <summary>
    /// Trailing whitespace is counted, so a value that ends in spaces measures its full rendered
    /// width.
    /// </summary>
    public virtual Double GetFormatterTextWidth(String rawText)
    {
      var result = new FormattedText(rawText, System.Globalization.CultureInfo.CurrentUICulture, FlowDirection.LeftToRight, TextTypeface, TextFontSize, TextBrush);
      return result.WidthIncludingTrailingWhitespace;
    }

    /// <summary>
    /// The result starts at minWidth and only grows. Scanning stops once it reaches maxWidth, but
    /// the last value measured can still exceed maxWidth because the result is not clamped.
    /// Example: minWidth 50 and a widest text of 80 give 80 + 16 + 16 = 112. If GetItems returns
    /// null, handled stays false and desiredWidth stays NaN.
    /// </summary>
    public virtual void GetDesiredTableViewColumnWidth(IViewContext viewContext, IFieldContext fieldContext, Double minWidth, Double maxWidth, out Double desiredWidth, out Boolean handled)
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
          var displayValue = itemContext.GetDisplayValue(fieldContext.SPField.InternalName);
          // Items with a null display value add no width and are skipped.
          if (displayValue != null)
          {
            var tempWidth = GetFormatterTextWidth(displayValue.ToString());
            if (tempWidth + CellMargin.Left + CellMargin.Right > desiredWidthValue)
            {
              desiredWidthValue = tempWidth + CellMargin.Left + CellMargin.Right;
            }
          }
        }
        handled = true;
        desiredWidth = desiredWidthValue;
      }
    }
  }
}
