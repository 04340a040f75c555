/*
 * Builds and sizes the columns of a GridView from a list's fields. Replacing FieldsSource rebuilds
 * the columns: one field column per field except two selection fields, plus a single menu column
 * placed right after the first title-style field. Setting Owner subscribes to the owner's unload
 * and visibility events, to column auto-sizing requests and to column header thumb drags. A drag
 * fixes a column's width, and auto-sizing later resizes only columns whose FixedWidth is still
 * NaN. Auto-sizing requested while the owner is hidden is put off through a flag and retried when
 * the owner's visibility changes.
 */
using System.Windows.Controls.Primitives;
using System.Windows.Controls;
using System.Windows;
using System.Collections.ObjectModel;
using DALTETEC.GARSALIX.SharePointExplorer.List.ViewModels;
using System;
using System.Collections.Specialized;
using System.Collections.Generic;
using DALTETEC.GARSALIX.Infrastructure.Composition;
using DALTETEC.GARSALIX.Infrastructure.Configuration;

namespace DALTETEC.GARSALIX.SharePointExplorer.List.Views.TableView.Controls
{
    public class ListItemsContainerTableView : GridView
    {
        #region Public Members

        /// <summary>
        /// Only replacing the collection triggers a rebuild; items added to or removed from the
        /// same ObservableCollection are not observed here.
        /// </summary>
        public static readonly DependencyProperty FieldsSourceProperty =
            DependencyProperty.Register("FieldsSource", typeof(ObservableCollection<FieldViewModel>), typeof(ListItemsContainerTableView),
            new PropertyMetadata(null, OnFieldsSourcePropertyChanged));

        /// <summary>
        /// Changing Owner moves the event subscriptions from the old owner to the new one through
        /// OnOwnerChanged.
        /// </summary>
        public static readonly DependencyProperty OwnerProperty =
            DependencyProperty.Register("Owner", typeof(ListItemsContainer), typeof(ListItemsContainerTableView),
            new PropertyMetadata(null, OnOwnerPropertyChanged));

        public ObservableCollection<FieldViewModel> FieldsSource
        {
            get
            {
                return GetValue(FieldsSourceProperty) as ObservableCollection<FieldViewModel>;
            }
            set
            {
                SetValue(FieldsSourceProperty, value);
            }
        }

        public ListItemsContainer Owner
        {
            get
            {
                return GetValue(OwnerProperty) as ListItemsContainer;
            }
            set
            {
                SetValue(OwnerProperty, value);
            }
        }

        #endregion

        #region Private Members

        private static void OnFieldsSourcePropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            ListItemsContainerTableView view = sender as ListItemsContainerTableView;
            if (view != null)
            {
                // A new non-null collection clears existing columns only when an old collection
                // was present, then creates columns; a null value only clears.
                if (e.NewValue != null)
                {
                    if (e.OldValue != null)
                    {
                        view.ClearColumns();
                    }
                    view.CreateColumns();
                }
                else
                {
                    view.ClearColumns();
                }
            }
        }

        private static void OnOwnerPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            ListItemsContainerTableView view = sender as ListItemsContainerTableView;
            if (view != null)
            {
                view.OnOwnerChanged(e.OldValue as ListItemsContainer, e.NewValue as ListItemsContainer);
            }
        }

        /// <summary>
        /// The property callback runs after the new value is stored, so AttachOwnerEvents reads the
        /// new owner from this.Owner while the old one comes in as a parameter.
        /// </summary>
        public void OnOwnerChanged(ListItemsContainer oldOwner, ListItemsContainer newOwner)
        {
            this.DetachOwnerEvents(oldOwner);
            this.AttachOwnerEvents();
        }

        private void AttachOwnerEvents()
        {
            if (this.Owner != null)
            {
                this.Owner.Unloaded += Owner_Unloaded;
                this.Owner.IsVisibleChanged += Owner_IsVisibleChanged;

                // The auto-size subscription is made only if the owner's DataContext is a
                // ViewViewModel at this moment.
                var viewViewModel = this.Owner.DataContext as DALTETEC.GARSALIX.SharePointExplorer.List.ViewModels.ViewViewModel;
                if (viewViewModel != null)
                {
                    viewViewModel.ColumnAutoSizingRequested += viewViewModel_ColumnAutoSizingRequested;
                }

                ownerDragCompletedHandler = new DragCompletedEventHandler(this.Owner_Thumb_DragCompleted);
                // handledEventsToo is true, so the thumb drag events arrive here even after the
                // column header has marked them handled.
                this.Owner.AddHandler(Thumb.DragCompletedEvent, this.ownerDragCompletedHandler, true);

                ownerDragDeltaHandler = new DragDeltaEventHandler(this.Owner_Thumb_DragDelta);
                this.Owner.AddHandler(Thumb.DragDeltaEvent, this.ownerDragDeltaHandler, true);
            }
        }

        /// <summary>
        /// Reverses AttachOwnerEvents for the given owner; the ViewViewModel unsubscription uses
        /// that owner's DataContext as it is now.
        /// </summary>
        private void DetachOwnerEvents(ListItemsContainer owner)
        {
            if (owner != null)
            {
                owner.Unloaded -= Owner_Unloaded;
                owner.IsVisibleChanged -= Owner_IsVisibleChanged;

                var viewViewModel = owner.DataContext as DALTETEC.GARSALIX.SharePointExplorer.List.ViewModels.ViewViewModel;
                if (viewViewModel != null)
                {
                    viewViewModel.ColumnAutoSizingRequested -= viewViewModel_ColumnAutoSizingRequested;
                }

                if (this.ownerDragCompletedHandler != null)
                {
                    owner.RemoveHandler(Thumb.DragCompletedEvent, this.ownerDragCompletedHandler);
                    this.ownerDragCompletedHandler = null;
                }

                if (this.ownerDragDeltaHandler != null)
                {
                    owner.RemoveHandler(Thumb.DragDeltaEvent, this.ownerDragDeltaHandler);
                }
            }
        }

        private void Owner_Unloaded(object sender, RoutedEventArgs e)
        {
            this.DetachOwnerEvents(Owner);
        }

        /// <summary>
        /// Retries a resize that TryResizeColumns put off while the owner was hidden;
        /// TryResizeColumns checks IsVisible again, so a change to hidden only sets the flag again.
        /// </summary>
        private void Owner_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (this.isColumnResizingSuspended)
            {
                this.TryResizeColumns();
            }
        }

        /// <summary>
        /// Stored so that the same delegate instances can be passed to RemoveHandler in
        /// DetachOwnerEvents.
        /// </summary>
        private DragCompletedEventHandler ownerDragCompletedHandler;
        private DragDeltaEventHandler ownerDragDeltaHandler;

        /// <summary>
        /// Flag set if the column resizing was suspended due to the view 
        /// being hidden. If the value is set to true, the resizing is retried
        /// when the visibility of the Owner changes.
        /// </summary>
        private bool isColumnResizingSuspended = false;

        #endregion

        #region Event Handlers

        private void viewViewModel_ColumnAutoSizingRequested(object sender, EventArgs e)
        {
            this.TryResizeColumns();
        }

        private void Owner_Items_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
        }

        /// <summary>
        /// Runs on every drag step of a header gripper: the thumb's TemplatedParent is the
        /// GridViewColumnHeader whose Column is being resized.
        /// </summary>
        private void Owner_Thumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            Thumb thumb = e.OriginalSource as Thumb;
            if (thumb != null)
            {
                GridViewColumnHeader header = thumb.TemplatedParent as GridViewColumnHeader;
                if (header != null)
                {
                    ListItemsContainerTableViewColumn column = header.Column as ListItemsContainerTableViewColumn;
                    if (column != null)
                    {
                        // When the column header thumb is double clicked, it automatically sizes to the smallest
                        // width required to display it's contents. To avoid this, store the ActualWidth locally
                        // and reset it to min width if required.
                        column.FixedWidth = column.ActualWidth;
                        // FixedWidth is taken before this MinWidth correction, so it can briefly
                        // hold the smaller width; DragCompleted records it again after its own
                        // correction. For example, dragging a column with MinWidth 50 down to 30
                        // sets Width back to 50.
                        if (column.ActualWidth < column.MinWidth)
                        {
                            column.Width = column.MinWidth;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// When the drag ends, the MinWidth floor is applied first and FixedWidth is taken
        /// afterwards, so the stored width is the corrected one; a FixedWidth that is not NaN keeps
        /// the column out of ResizeColumns.
        /// </summary>
        private void Owner_Thumb_DragCompleted(object sender, DragCompletedEventArgs e)
        {
            Thumb thumb = e.OriginalSource as Thumb;
            if (thumb != null)
            {
                GridViewColumnHeader header = thumb.TemplatedParent as GridViewColumnHeader;
                if (header != null)
                {
                    ListItemsContainerTableViewColumn column = header.Column as ListItemsContainerTableViewColumn;
                    if (column != null)
                    {
                        // Deal with an edge-case where a single-click event is called on the thumb, 
                        // resulting in the column width being set to 0
                        if (column.ActualWidth < column.MinWidth)
                        {
                            column.Width = column.MinWidth;
                        }

                        // Fix the width of the column
                        column.FixedWidth = column.ActualWidth;
                    }
                }
            }
        }

        #endregion

        #region Private Methods

        public void CreateColumns()
        {
            // Configuration is read on every rebuild, so a changed limit applies the next time
            // FieldsSource is replaced.
            var cfgService = ServiceLocator.Current.GetInstance<IConfigurationService>();
            var configurationProvider = cfgService.GetConfigurationProvider<ConfigurationProvider>();

            // Every field column starts at 60; the maximum is 4096 unless the configuration
            // override flag is set, in which case the configured limit replaces it.
            int initialListViewColumnWidth = 60;
            int maxListViewColumnWidth = 4096; // Default maximum width of list view columns.

            if (configurationProvider.ListViewOverrideMaximumColumnWidths == true)
            {
                maxListViewColumnWidth = configurationProvider.ListViewMaximumColumnWidthsLimit;
            }

            bool menuColumnAdded = false;
            if (FieldsSource != null)
            {
                // Without an Owner no columns are created, since the menu column is built from the
                // owner.
                if (this.Owner != null)
                {
                    foreach (FieldViewModel field in FieldsSource)
                    {
                        // Checkmark and SelectedFlag fields get no column.
                        if (field.InternalName == "Checkmark" || field.InternalName == "SelectedFlag")
                        {
                            continue;
                        }

                        // Add all fields.
                        this.Columns.Add(new ListItemsContainerTableViewFieldColumn(field, initialListViewColumnWidth, maxListViewColumnWidth, 
                                                                                    configurationProvider.ListViewOverrideMaximumColumnWidths, configurationProvider.ListViewMaximumColumnWidthsLimit));

                        // The menu column is inserted right after the first of the four
                        // title-style fields, and only once; e.g. fields Checkmark, ID, LinkTitle,
                        // LinkFilename give columns ID, LinkTitle, menu, LinkFilename.
                        if (menuColumnAdded == false)
                        {
                            if (field.InternalName == "LinkDiscussionTitle" || field.InternalName == "LinkDiscussionTitle2" || field.InternalName == "LinkFilename" || field.InternalName == "LinkTitle")
                            {
                                this.Columns.Add(new ListItemsContainerTableViewMenuColumn(this.Owner));
                                menuColumnAdded = true;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Removes columns from the last one down to index 1, so the column at index 0 is kept and
        /// newly created columns are added after it.
        /// </summary>
        public void ClearColumns()
        {
            if (this.Columns != null)
            {
                for (int i = this.Columns.Count - 1; i > 0; i--)
                {
                    this.Columns.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// Returns true only when a resize ran. A hidden owner sets isColumnResizingSuspended and
        /// returns false, and any exception, including one from a null Owner, also yields false.
        /// </summary>
        public bool TryResizeColumns()
        {
            bool result = false;
            try
            {
                if (!this.Owner.IsVisible)
                {
                    this.isColumnResizingSuspended = true;
                }
                else
                {
                    this.ResizeColumns();
                    result = true;
                }
            }
            catch (Exception)
            {
            }
            return result;
        }

        /// <summary>
        /// Sets Width to GetDesiredWidth only on columns whose FixedWidth is NaN, so user-dragged
        /// columns keep their width; columns of other types are skipped, and an exception ends the
        /// loop silently.
        /// </summary>
        private void ResizeColumns()
        {
            try
            {
                foreach (var c in this.Columns)
                {
                    ListItemsContainerTableViewColumn column = c as ListItemsContainerTableViewColumn;
                    if (column != null)
                    {
                        if (Double.IsNaN(column.FixedWidth))
                        {
                            column.Width = column.GetDesiredWidth();
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        #endregion
    }
}
