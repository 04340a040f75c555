/*
 * TextBlock that shows a multi-valued cell as several lines. Its DataContext metadata is
 * overridden so that every DataContext change reruns UpdateText. A string list is checked before
 * the general enumerable case. Any other value clears the text.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;

namespace DALTETEC.GARSALIX.SharePointExplorer.List.Views.TableView.Controls
{

	public class CommonMultiValueFieldMultiLineCellControl : TextBlock
	{

		static CommonMultiValueFieldMultiLineCellControl()
		{
			FrameworkElement.DataContextProperty.OverrideMetadata(typeof(CommonMultiValueFieldMultiLineCellControl),
				new FrameworkPropertyMetadata(OnDataContextChanged));
		}

		private static void OnDataContextChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
		{
			var ctrl = sender as CommonMultiValueFieldMultiLineCellControl;
			if (ctrl != null)
				ctrl.UpdateText();
		}


		internal void UpdateText()
		{
			// A string list is matched first, so a single value shows plainly without the "; "
			// suffix.
			var items = this.DataContext as IList<String>;
			if (items != null)
			{
				this.SetText(items);
				return;
			}

			var enumerable = this.DataContext as System.Collections.IEnumerable;
			if (enumerable != null)
			{
				this.SetText(enumerable);
				return;
			}

			this.Text = null;
		}

		private void SetText(IList<String> items)
		{
			// Setting Text to null also clears the Inlines, so lines from an earlier DataContext
			// do not pile up.
			this.Text = null;
			if (items.Count <= 0)
				return;
			if (items.Count == 1)
			{
				this.Text = items[0];
			}
			else
			{
				// For example, ["a","b"] gives "a; ", a line break, then "b; ", with no break
				// after the last value.
				for (int i = 0; i < items.Count; i++)
				{
					this.Inlines.Add(items[i] + "; ");
					if (i != items.Count - 1)
						this.Inlines.Add(Environment.NewLine);
				}
			}
		}

		private void SetText(System.Collections.IEnumerable enumerable)
		{
			this.Text = null;
			foreach (var o in enumerable)
			{
				// Each item is followed by a line break, including the last one.
				this.Inlines.Add(o.ToString() + Environment.NewLine);
			}
		}
	}
}
