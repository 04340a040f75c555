using System;
using System.Windows;
using System.Windows.Controls;
using DALTETEC.GARSALIX.SharePointExplorer.List.ViewModels;

namespace DALTETEC.GARSALIX.SharePointExplorer.List.Views.TableView.Controls
{
    /// <summary>
    /// Class that represents a column in the SharePointExplorer TableView. The column can be derivated
    /// to custom the behavior how the column width is computed and the column rendered. All columns are shown in 
    /// a ListItemsContainerTableView and put inside a ListItemsGrid content.
    /// </summary>
    public class ListItemsContainerTableViewColumn : GridViewColumn
    {
        #region Dependency Properties

        /// <summary>
        /// The dependency Property of the MinWidth
        /// </summary>
        public static readonly DependencyProperty MinWidthProperty;

        /// <summary>
        /// The dependency Property of the MaxWidth
        /// </summary>
        public static readonly DependencyProperty MaxWidthProperty;

        /// <summary>
        /// The dependency Property of the FixedWidth
        /// </summary>
        public static readonly DependencyProperty FixedWidthProperty;

        #endregion

        /// <summary>
        /// Initializes the <see cref="ListItemsContainerTableViewColumn"/> class.
        /// </summary>
        static ListItemsContainerTableViewColumn()
        {
            // NaN is the default for all three widths and means "not set".
            MinWidthProperty = DependencyProperty.Register("MinWidth", typeof(Double), typeof(ListItemsContainerTableViewColumn), new FrameworkPropertyMetadata(Double.NaN));
            MaxWidthProperty = DependencyProperty.Register("MaxWidth", typeof(Double), typeof(ListItemsContainerTableViewColumn), new FrameworkPropertyMetadata(Double.NaN));
            FixedWidthProperty = DependencyProperty.Register("FixedWidth", typeof(Double), typeof(ListItemsContainerTableViewColumn), new FrameworkPropertyMetadata(Double.NaN));

            // OverrideMetadata throws if it is called twice for the same type, so it sits in the
            // static constructor, which runs once. The override applies only to
            // ListItemsContainerTableViewFieldColumn.
            GridViewColumn.WidthProperty.OverrideMetadata(typeof(ListItemsContainerTableViewFieldColumn), new FrameworkPropertyMetadata(null, new CoerceValueCallback(OnCoerceWidth)));
        }

        /// <summary>
        /// Gets or sets the minimum width of a column.
        /// </summary>
        /// <value>The width of the min.</value>
        public double MinWidth
        {
            get { return (double)GetValue(MinWidthProperty); }
            set { SetValue(MinWidthProperty, value); }
        }

        /// <summary>
        /// Gets or sets the maximum width of a column.
        /// </summary>
        /// <value>The width of the max.</value>
        public double MaxWidth
        {
            get { return (double)GetValue(MaxWidthProperty); }
            set { SetValue(MaxWidthProperty, value); }
        }

        /// <summary>
        /// Gets or sets the width of a column that is fixed (no dynamic width computation will be processed)
        /// </summary>
        /// <value>The width of the fixed.</value>
        public double FixedWidth
        {
            get { return (double)GetValue(FixedWidthProperty); }
            set { SetValue(FixedWidthProperty, value); }
        }

        /// <summary>
        /// Method that is called to coerce the width of the column
        /// </summary>
        /// <param name="o">Owner of the coerced dependency property</param>
        /// <param name="baseValue">Current value</param>
        /// <returns>Coerced value</returns>
        static object OnCoerceWidth(DependencyObject o, object baseValue)
        {
            // Passes the width through unchanged, so Width is never coerced.
            return baseValue;
        }

        /// <summary>
        /// Returns the desired width. Will return NaN if 
        /// the desired width depends on the content.
        /// </summary>
        public virtual double GetDesiredWidth()
        {
            // The base column always reports NaN, meaning its width comes from content. Subclasses
            // with a known width override this.
            return Double.NaN;
        }
    }
}
