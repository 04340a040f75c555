using DALTETEC.GARSALIX.Infrastructure.Controls;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;

namespace DALTETEC.GARSALIX.SharePointExplorer.List.Views.TableView.Controls
{
    /// <summary>
    /// Interaction logic for LookupFieldMultiLineCellControl.xaml
    /// </summary>
    public partial class LookupFieldMultiLineCellControl : BorderlessUserControl
    {
        /// <summary>
        /// Initializes the <see cref="LookupFieldMultiLineCellControl" /> class.
        /// </summary>
        static LookupFieldMultiLineCellControl()
        {
            // Overriding the DataContext metadata attaches a change callback for this control
            // type. Every DataContext change, including an inherited one, then refreshes the text.
            FrameworkElement.DataContextProperty.OverrideMetadata(
                typeof(LookupFieldMultiLineCellControl),
                new FrameworkPropertyMetadata(OnDataContextChanged)
            );
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LookupFieldMultiLineCellControl"/> class.
        /// </summary>
        public LookupFieldMultiLineCellControl()
            : base()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Called when [data context changed].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="args">The <see cref="DependencyPropertyChangedEventArgs"/> instance containing the event data.</param>
        private static void OnDataContextChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            LookupFieldMultiLineCellControl control = sender as LookupFieldMultiLineCellControl;
            if (control != null)
            {
                control.UpdateText();
            }
        }

        /// <summary>
        /// Updates the text.
        /// </summary>
        internal void UpdateText()
        {
            // PART_Text is null until InitializeComponent has run, and a DataContext change before
            // that point is ignored.
            if (PART_Text != null)
            {
                // IList<string> is tested before IEnumerable because every list is also
                // enumerable. The indexed path is preferred.
                IList<string> items = DataContext as IList<string>;
                if (items != null)
                {
                    SetText(items);
                    return;
                }

                IEnumerable enumerable = DataContext as IEnumerable;
                if (enumerable != null)
                {
                    SetText(enumerable);
                    return;
                }

                // Any other DataContext, including null, clears the text.
                PART_Text.Text = null;
            }
        }

        /// <summary>
        /// Sets the text from IList.
        /// </summary>
        /// <param name="items">The items.</param>
        private void SetText(IList<string> items)
        {
            StringBuilder sb = new StringBuilder();

            // ["A", "B", "C"] becomes "A; B; C". An empty list gives an empty string.
            if (items.Count > 0)
            {
                for (int i = 0; i < items.Count; i++)
                {
                    sb.Append(items[i]);

                    if (i < items.Count - 1)
                    {
                        sb.Append("; ");
                    }
                }
            }

            PART_Text.Text = sb.ToString();
        }

        /// <summary>
        /// Sets the text using enumerable.
        /// </summary>
        /// <param name="enumerable">The enumerable.</param>
        private void SetText(IEnumerable enumerable)
        {
            StringBuilder sb = new StringBuilder();

            // A null element appends nothing but still adds a separator.
            foreach (var item in enumerable)
            {
                sb.Append(item);
                sb.Append("; ");
            }

            // The trailing separator is removed, so "A; B; " becomes "A; B".
            if (sb.Length > 2)
            {
                sb = sb.Remove(sb.Length - 2, 2);
            }

            PART_Text.Text = sb.ToString();
        }
    }
}
