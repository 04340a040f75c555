/*
 * A ListViewItem that exposes its data context as an IItemContext with change notification. On a
 * row that is already selected, it delays selection changes until the mouse is released, and it
 * highlights itself while something is dragged over it.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace DALTETEC.GARSALIX.SharePointExplorer.List.Views.TableView.Controls
{
    public class ListItemsContainerItem : ListViewItem, IItemContextProvider
    {
        #region Staic Construction
        static ListItemsContainerItem()
        {
            // Overriding the DataContext metadata sends every data context change of this type to
            // OnDataContextChanged, which keeps ItemContext in sync. A context that is not an
            // IItemContext sets it to null.
            DataContextProperty.OverrideMetadata(typeof(ListItemsContainerItem), new FrameworkPropertyMetadata(OnDataContextChanged));
        }
        #endregion

        #region Construction

        public ListItemsContainerItem()
        {
        }

        #endregion

        #region Data Context Implementation

        public event PropertyChangedEventHandler PropertyChanged;

        private IItemContext itemContext;
        public IItemContext ItemContext
        {
            get { return this.itemContext; }
            set
            {
                if (this.itemContext != value)
                {
                    this.itemContext = value;
                    this.NotifyPropertyChanged("ItemContext");
                }
            }
        }

        private static void OnDataContextChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            var listItemsContainerItem = (sender as ListItemsContainerItem);
            if (listItemsContainerItem != null)
            {
                listItemsContainerItem.ItemContext = (args.NewValue as IItemContext);
            }
        }
        #endregion

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            // Pressing on an already selected row without Ctrl skips the base handling, so a
            // multiple selection survives a press that may start a drag.
            if (this.IsSelected && ((Keyboard.Modifiers & ModifierKeys.Control) ==  0))
            {
                return;
            }

            base.OnMouseLeftButtonDown(e);
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            // Without Ctrl, the base press handling runs at release instead, so a click that did
            // not drag still updates the selection.
            if ((Keyboard.Modifiers & ModifierKeys.Control) == 0)
            {
                base.OnMouseLeftButtonDown(e);
            }
            
            base.OnMouseLeftButtonUp(e);
        }

        protected override void OnDragEnter(DragEventArgs e)
        {
            this.Background = this.FindResource("SelectedActiveBackgroundBrush") as SolidColorBrush;
            base.OnDragEnter(e);
        }
        protected override void OnDragLeave(DragEventArgs e)
        {
            base.OnDragLeave(e);

            // ClearValue removes the local brush set on drag enter so the style's background
            // applies again. The same happens after a drop.
            this.ClearValue(Control.BackgroundProperty);
        }
        protected override void OnDrop(DragEventArgs e)
        {
            base.OnDrop(e);

            this.ClearValue(Control.BackgroundProperty);
        }

        public void NotifyPropertyChanged(String propertyName)
        {
            if (this.PropertyChanged != null) {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
