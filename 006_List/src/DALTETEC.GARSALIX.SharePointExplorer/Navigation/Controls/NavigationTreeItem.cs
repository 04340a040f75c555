/*
 * A list box item for the navigation tree that adds an IsActive flag and highlights itself while
 * something is dragged over it. The drag-enter handler sets a local Background, and the drag-leave
 * and drop handlers clear that local value so the styled background shows again.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace DALTETEC.GARSALIX.SharePointExplorer.Navigation.Controls
{
    public class NavigationTreeItem : ListBoxItem
    {
        #region Dependency properties
        /// <summary>
        /// Defaults to false, and setting it to false also goes through the dependency property
        /// system.
        /// </summary>
        public static readonly DependencyProperty IsActiveProperty = DependencyProperty.Register("IsActive", typeof(bool), typeof(NavigationTreeItem), new UIPropertyMetadata(false));
        #endregion
        #region Dependency property backers
        /// <summary>
        /// Gets or sets a value indicating whether this node is the active view.
        /// </summary>
        public bool IsActive
        {
            get { return (bool)GetValue(IsActiveProperty); }
            set { SetValue(IsActiveProperty, value); }
        }
        #endregion
        #region Event overrides
        protected override void OnDragEnter(DragEventArgs e)
        {
            // FindResource throws when the key cannot be found. A resource of another brush type
            // gives null through the as cast, which leaves Background unset.
            Background = FindResource("SelectedActiveBackgroundBrush") as SolidColorBrush;

            base.OnDragEnter(e);
        }
        protected override void OnDragLeave(DragEventArgs e)
        {
            base.OnDragLeave(e);

            // ClearValue removes the local value instead of setting a new one, so style setters
            // and triggers control the background again.
            ClearValue(BackgroundProperty);
        }
        protected override void OnDrop(DragEventArgs e)
        {
            base.OnDrop(e);

            ClearValue(BackgroundProperty);
        }
        #endregion
    }
}
