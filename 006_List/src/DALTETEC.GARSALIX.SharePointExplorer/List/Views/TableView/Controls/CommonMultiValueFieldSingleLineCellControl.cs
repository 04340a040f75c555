/*
 * Shows a multi-valued DataContext as one line of text in a TextBlock, and rebuilds that text
 * whenever the DataContext changes. The static constructor hooks a change callback into the
 * DataContext metadata, and the callback calls UpdateText. UpdateText uses the string-list
 * formatter when it can, falls back to any enumerable, and otherwise clears the text. Both
 * formatters join values with "; ".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows;

namespace DALTETEC.GARSALIX.SharePointExplorer.List.Views.TableView.Controls
{
  public class CommonMultiValueFieldSingleLineCellControl : TextBlock
  {
    #region Static Constructor

    static CommonMultiValueFieldSingleLineCellControl()
    {
      // The override applies to every instance of this type, so each DataContext change reaches
      // OnDataContextChanged without any per-instance subscription.
      FrameworkElement.DataContextProperty.OverrideMetadata(
        typeof(CommonMultiValueFieldSingleLineCellControl),
        new FrameworkPropertyMetadata(OnDataContextChanged));
    }

    private static void OnDataContextChanged(DependencyObject sender,
                                             DependencyPropertyChangedEventArgs args)
    {
      var control = sender as CommonMultiValueFieldSingleLineCellControl;
      if (control != null)
      {
        control.UpdateText();
      }
    }

    #endregion

    #region Methods

    internal void UpdateText()
    {
      // The IList<string> check must come before the IEnumerable check, because a list of strings
      // is also IEnumerable and would otherwise take the generic path.
      var stringList = DataContext as System.Collections.Generic.IList<string>;
      if (null != stringList)
      {
        SetText(stringList);
      }
      else
      {
        var enumerable = DataContext as System.Collections.IEnumerable;
        if (null != enumerable)
        {
          SetText(enumerable);
        }
        else
        {
          Text = null;
        }
      }
    }

    private void SetText(System.Collections.Generic.IList<string> items)
    {
      Text = null;
      if (items.Count > 0)
      {
        if (items.Count == 1)
        {
          Text = items[0];
        }
        else
        {
          // The separator is added only when more items remain, so ["a","b","c"] becomes "a; b; c"
          // with no trailing separator.
          var counter = 0;
          while (true)
          {
            Text += items[counter];
            ++counter;
            if (counter == items.Count)
            {
              break;
            }

            Text += "; ";
          }
        }
      }
    }

    private void SetText(System.Collections.IEnumerable enumerable)
    {
      Text = null;
      foreach (var e in enumerable)
      {
        // ToString() is called on each element, and each element is followed by "; ".
        Text = Text + e.ToString() + "; ";
      }

      // This strips the trailing separator, so "x; y; " becomes "x; y".
      if (Text.Length > 1)
      {
        Text = Text.Remove(Text.Length - 2, 2);
      }
    }

    #endregion

  }
}
