/*
 * A WPF list view for the table view of a list. It turns mouse clicks into item selection, opens a
 * context menu it keeps for itself, and starts a drag of the selected files. It also accepts
 * drops, which open the upload dialog, and scrolls or expands groups while something is dragged
 * over it. Input handlers are attached on Loaded and removed on Unloaded, and ViewModel is taken
 * from the DataContext. Three fields carry state between handlers: dragStartPosition holds (-1,-1)
 * while no drag may start, autoScrolling stops more than one scroll step being queued, and
 * autoExpandPendingItem names the item whose group may expand after the hover delay.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using DALTETEC.GARSALIX.Infrastructure;
using DALTETEC.GARSALIX.Infrastructure.Extensions;
using DALTETEC.GARSALIX.Infrastructure.Threading;
using DALTETEC.GARSALIX.Infrastructure.Composition;
using DALTETEC.GARSALIX.SharePoint.Client;
using DALTETEC.GARSALIX.SharePointExplorer.List.ViewModels;
using DALTETEC.GARSALIX.SharePointExplorer.List.Features.Upload;
using DALTETEC.GARSALIX.SharePointExplorer.List.Features.Upload.Models;

namespace DALTETEC.GARSALIX.SharePointExplorer.List.Views.TableView.Controls
{
    /// <summary>
    /// Creates its own row containers and exposes its ViewViewModel, through IViewContextProvider,
    /// as the view context for the list.
    /// </summary>
    public class ListItemsContainer : ListView, IViewContextProvider
    {
        #region Fields

        /// <summary>
        /// True while the item container generator is generating containers or has failed, and
        /// false once containers are generated or generation has not started; each change is passed
        /// on through IsSuspendedChanged.
        /// </summary>
        public static readonly DependencyProperty IsSuspendedProperty = DependencyProperty.Register("IsSuspended", typeof(bool), typeof(ListItemsContainer), new FrameworkPropertyMetadata(false, OnIsSuspendedChanged));
        /// <summary>
        /// Set to true on every preview drag-over and back to false on preview drag-leave and
        /// preview drop; the property has no change callback here.
        /// </summary>
        public static readonly DependencyProperty IsDragOverProperty = DependencyProperty.Register("IsDragOver", typeof(bool), typeof(ListItemsContainer), new UIPropertyMetadata(false));
        /// <summary>
        /// Height of the band at the top and at the bottom edge of the control, in
        /// device-independent pixels, inside which a drag scrolls the list.
        /// </summary>
        private readonly double AUTOSCROLL_DISTANCE = 40d;
        private double AUTOSCROLL_INTERVAL = 250d;
        /// <summary>
        /// Amount added to or taken from VerticalOffset on each auto-scroll step; its unit follows
        /// the scroll viewer's scrolling mode.
        /// </summary>
        private readonly double AUTOSCROLL_VERTICAL_OFFSET = 1d;
        /// <summary>
        /// Milliseconds the drag pointer must stay over the same item before AutoExpand may open
        /// it.
        /// </summary>
        private readonly double AUTOEXPAND_INTERVAL = 1200d;
        /// <summary>
        /// A position recorded on left press over an already selected item; (-1,-1) means no drag
        /// may start, and MouseMove only acts when both coordinates are above zero.
        /// </summary>
        private Point dragStartPosition;
        /// <summary>
        /// The menu assigned in markup, moved off the ContextMenu property on load so it opens only
        /// through OpenContextMenu.
        /// </summary>
        private ContextMenu CachedContextMenu;
        /// <summary>
        /// Found lazily by EnsureScrollViewer on the first drag-over that can find it, then reused.
        /// </summary>
        private ScrollViewer scrollViewer;
        /// <summary>
        /// The item under the pointer in the latest drag-over, compared by AutoExpand to see
        /// whether the pointer stayed put.
        /// </summary>
        private ItemViewModel autoExpandPendingItem;
        /// <summary>
        /// True from the moment a scroll step is queued until that step runs, so that drag-over
        /// events in between queue no more steps.
        /// </summary>
        private bool autoScrolling;

        #endregion

        #region Properties

        public bool IsSuspended
        {
            get { return (bool)GetValue(IsSuspendedProperty); }
            set { SetValue(IsSuspendedProperty, value); }
        }

        public bool IsDragOver
        {
            get { return (bool)GetValue(IsDragOverProperty); }
            set { SetValue(IsDragOverProperty, value); }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Only the lifecycle events are hooked here; the input and drag handlers wait until
        /// Loaded, so they are never attached before the DataContext and template are ready.
        /// </summary>
        public ListItemsContainer()
            : base()
        {
            this.Loaded += new RoutedEventHandler(ListItemsContainer_Loaded);
            this.Unloaded += new RoutedEventHandler(ListItemsContainer_Unloaded);
            this.DataContextChanged += new DependencyPropertyChangedEventHandler(ListItemsContainer_DataContextChanged);
        }

        #endregion
     
        #region Event Handlers

        /// <summary>
        /// GeneratingContainers and Error suspend the control; ContainersGenerated and NotStarted
        /// clear the flag.
        /// </summary>
        private void ItemContainerGenerator_StatusChanged(object sender, EventArgs e)
        {
            switch (this.ItemContainerGenerator.Status)
            {
                case GeneratorStatus.ContainersGenerated:
                    IsSuspended = false;
                    break;
                case GeneratorStatus.Error:
                    IsSuspended = true;
                    break;
                case GeneratorStatus.GeneratingContainers:
                    IsSuspended = true;
                    break;
                case GeneratorStatus.NotStarted:
                    IsSuspended = false;
                    break;
            }
        }

        /// <summary>
        /// Every generated row is a ListItemsContainerItem; the drop target lookup searches for
        /// that type.
        /// </summary>
        protected override DependencyObject GetContainerForItemOverride()
        {
            return new ListItemsContainerItem();
        }

        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return item is ListItemsContainerItem;
        }
        
        #endregion
     
        #region IViewContextProvider members

        /// <summary>
        /// Taken from DataContext on Loaded and on later DataContext changes, and cleared on
        /// Unloaded; it is null when the DataContext is not a ViewViewModel.
        /// </summary>
        public ViewViewModel ViewModel
        {
            get;
            private set;
        }

        public IViewContext ViewContext
        {
            get { return ViewModel; }
        }
        #endregion

        #region Methods

        /// <summary>
        /// Raises the instance event with the original arguments, so handlers see both the old and
        /// the new value.
        /// </summary>
        private static void OnIsSuspendedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var listItemsContainer = (ListItemsContainer)d;
            if (listItemsContainer.IsSuspendedChanged != null)
            {
                listItemsContainer.IsSuspendedChanged(listItemsContainer, e);
            }
        }

        public event DependencyPropertyChangedEventHandler IsSuspendedChanged;

        #endregion

        #region Mouse Event Handlers

        /// <summary>
        /// Can run again after an Unloaded; the handlers added here are removed in Unloaded, so a
        /// load and unload cycle does not subscribe twice.
        /// </summary>
        private void ListItemsContainer_Loaded(object sender, RoutedEventArgs e)
        {
            //Store the context menu for this container.
            if (this.ContextMenu != null)
            {
                // Clearing ContextMenu after caching it keeps WPF from opening the menu on its
                // own; the menu's DataContext is set here because it is no longer part of this
                // control.
                CachedContextMenu = this.ContextMenu;
                CachedContextMenu.DataContext = this.DataContext;
                this.ContextMenu = null;
            }

            this.ViewModel = this.DataContext as ViewViewModel;
            
            this.ItemContainerGenerator.StatusChanged += new EventHandler(ItemContainerGenerator_StatusChanged);
            this.ContextMenuOpening += new ContextMenuEventHandler(ListItemsContainer_ContextMenuOpening);
            this.ContextMenuClosing += new ContextMenuEventHandler(ListItemsContainer_ContextMenuClosing);
            this.PreviewMouseLeftButtonDown += new MouseButtonEventHandler(ListItemsContainer_PreviewMouseLeftButtonDown);
            this.PreviewMouseLeftButtonUp += new MouseButtonEventHandler(ListItemsContainer_PreviewMouseLeftButtonUp);
            this.PreviewMouseRightButtonUp += new MouseButtonEventHandler(ListItemsContainer_PreviewMouseRightButtonUp);
            this.PreviewMouseDoubleClick += new MouseButtonEventHandler(ListItemsContainer_PreviewMouseDoubleClick);
            this.MouseMove += new MouseEventHandler(ListItemsContainer_MouseMove);
            this.MouseLeave += new MouseEventHandler(ListItemsContainer_MouseLeave);
            this.DragEnter += new DragEventHandler(ListItemsContainer_DragEnter);
            this.DragOver += new DragEventHandler(ListItemsContainer_DragOver);
            this.Drop += new DragEventHandler(ListItemsContainer_Drop);
            this.PreviewDragOver += new DragEventHandler(ListItemsContainer_PreviewDragOver);
            this.PreviewDragLeave += new DragEventHandler(ListItemsContainer_PreviewDragLeave);
            this.PreviewDrop += new DragEventHandler(ListItemsContainer_PreviewDrop);
        }

        /// <summary>
        /// The workspace keeps this container when another view of the list is selected and only hands it the new view.
        /// </summary>
        private void ListItemsContainer_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Before loading, nothing is done, because the Loaded handler reads the DataContext
            // itself.
            if (this.IsLoaded)
            {
                this.ViewModel = this.DataContext as ViewViewModel;

                if (CachedContextMenu != null)
                {
                    CachedContextMenu.DataContext = this.DataContext;
                }
            }
        }

        private void ListItemsContainer_Unloaded(object sender, RoutedEventArgs e)
        {
            // Removal works with new delegate instances because delegates compare equal when
            // target and method match.
            this.ItemContainerGenerator.StatusChanged -= new EventHandler(ItemContainerGenerator_StatusChanged);
            this.ContextMenuOpening -= new ContextMenuEventHandler(ListItemsContainer_ContextMenuOpening);
            this.ContextMenuClosing -= new ContextMenuEventHandler(ListItemsContainer_ContextMenuClosing);
            this.PreviewMouseLeftButtonDown -= new MouseButtonEventHandler(ListItemsContainer_PreviewMouseLeftButtonDown);
            this.PreviewMouseLeftButtonUp -= new MouseButtonEventHandler(ListItemsContainer_PreviewMouseLeftButtonUp);
            this.PreviewMouseRightButtonUp -= new MouseButtonEventHandler(ListItemsContainer_PreviewMouseRightButtonUp);
            this.PreviewMouseDoubleClick -= new MouseButtonEventHandler(ListItemsContainer_PreviewMouseDoubleClick);
            this.MouseMove -= new MouseEventHandler(ListItemsContainer_MouseMove);
            this.MouseLeave -= new MouseEventHandler(ListItemsContainer_MouseLeave);
            this.DragEnter -= new DragEventHandler(ListItemsContainer_DragEnter);
            this.DragOver -= new DragEventHandler(ListItemsContainer_DragOver);
            this.Drop -= new DragEventHandler(ListItemsContainer_Drop);
            this.PreviewDragOver -= new DragEventHandler(ListItemsContainer_PreviewDragOver);
            this.PreviewDragLeave -= new DragEventHandler(ListItemsContainer_PreviewDragLeave);
            this.PreviewDrop -= new DragEventHandler(ListItemsContainer_PreviewDrop);

            this.ViewModel = null;
        }

        /// <summary>
        /// OpenContextMenu sets PlacementTarget before opening and ContextMenuClosing clears it
        /// again, so a null target marks an opening that did not come from this class.
        /// </summary>
        private void ListItemsContainer_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            ContextMenu contextMenu = GetContextMenu();

            if (contextMenu != null && contextMenu == CachedContextMenu && contextMenu.PlacementTarget == null)
            {
                //Handle to invoke dynamic visibility. Does not handle keyboard context menus.
                contextMenu.IsOpen = false;
            }
        }

        /// <summary>
        /// Clearing the target here lets the opening check tell the next unrequested opening apart.
        /// </summary>
        private void ListItemsContainer_ContextMenuClosing(object sender, ContextMenuEventArgs e)
        {
            ContextMenu contextMenu = GetContextMenu();

            if (contextMenu != null && contextMenu == CachedContextMenu)
            {
                //Required so that custom menu items can use it as their own PlacementTarget if they choose.
                contextMenu.PlacementTarget = null;
            }
        }

        /// <summary>
        /// Returns the menu currently assigned to the control, or the cached one when none is.
        /// </summary>
        private ContextMenu GetContextMenu()
        {
            ContextMenu result = this.ContextMenu;

            if (result == null)
            {
                result = CachedContextMenu;
            }

            return result;
        }

        /// <summary>
        /// A drag can only start from an item that is already selected and has an SPItem; pressing
        /// anywhere else stores the sentinel, and selection itself changes on button up.
        /// </summary>
        private void ListItemsContainer_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ItemViewModel item = GetItemFromMouseEventArgs(e);
            if (item != null && item.IsSelected)
            {
                this.dragStartPosition = e.GetPosition(this);
            }
            else
            {
                this.dragStartPosition = new Point(-1d, -1d);
            }
        }

        private void ListItemsContainer_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Any release ends a possible drag.
            this.dragStartPosition = new Point(-1d, -1d);
            // While the menu is open, the click does not change the selection.
            ContextMenu contextMenu = GetContextMenu();
            if (contextMenu != null && contextMenu.IsOpen) {
                return;
            } 
            ItemViewModel item = GetSelectableItemFromMouseEventArgs(e);
            if (item != null)
            {
                // DeselectAllItems and SelectItemsRange open their own DeferChanges scopes nested
                // inside this one.
                using (ViewModel.Selection.DeferChanges())
                {
                    // Checks in this order: menu button, selection checkbox, Ctrl, Shift, plain
                    // click; for example, Ctrl+click on the checkbox only toggles the item,
                    // because the checkbox branch comes first and ignores Ctrl.
                    if (CheckIfSourceIsMenuButton(e))
                    {
                        //Handles the context menu. Only here where we can reference the original source of the mouse event.
                        if (!item.IsSelected)
                        {
                            //Deselect all items.
                            DeselectAllItems();
                            item.IsSelected = true;
                        }

                        // The menu opens at the mouse point, with the clicked element as its
                        // placement target.
                        OpenContextMenu((UIElement)e.OriginalSource, PlacementMode.MousePoint);
                    }
                    else
                        if (CheckIfSourceISSelectionCheckBox(e))
                        {
                            if (IsShiftKeyPressed())
                            {
                                SelectItemsRange(item);
                            }
                            else
                            {
                                item.IsSelected = !item.IsSelected;
                            }
                        }
                        else
                            if (IsControlKeyPressed())
                            {
                                item.IsSelected = !item.IsSelected;
                            }
                            else
                                if (IsShiftKeyPressed())
                                {
                                    SelectItemsRange(item);
                                }
                                else
                                {
                                    DeselectAllItems();
                                    item.IsSelected = true;
                                }
                }
            }
            else {
                // A click outside any selectable item leaves the control with no assigned menu;
                // the cached copy remains in CachedContextMenu.
                this.ContextMenu = null;
            }
        }

        /// <summary>
        /// Right-clicking an already selected item keeps a multiple selection, so the menu acts on
        /// all of it; an unselected item replaces the selection first.
        /// </summary>
        private void ListItemsContainer_PreviewMouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            this.dragStartPosition = new Point(-1d, -1d);
            ItemViewModel item = GetSelectableItemFromMouseEventArgs(e);
            if (item != null)
            {
                using (ViewModel.Selection.DeferChanges())
                {
                    if (!item.IsSelected)
                    {
                        //Deselect all items.
                        DeselectAllItems();
                        item.IsSelected = true;
                    }
                }

                OpenContextMenu((UIElement)e.OriginalSource, PlacementMode.MousePoint);
            }
            else
            {
                this.ContextMenu = null;
            }
        }

        /// <summary>
        /// Clicks on the menu button or the selection checkbox are ignored, so a quick double
        /// toggle does not also open the item.
        /// </summary>
        private void ListItemsContainer_PreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (CheckIfSourceIsMenuButton(e)) {
                return;
            }

            if (CheckIfSourceISSelectionCheckBox(e))
            {
                return;
            }

            // This lookup requires an SPItem, so rows without one never run the open feature.
            var item = GetItemFromMouseEventArgs(e);
            if (item != null && item.IsSelected)
            {
                if (ViewModel.List.RunFeatureCommand.CanExecute("OpenDocumentOrFolderFeature"))
                {
                    ViewModel.List.RunFeatureCommand.Execute("OpenDocumentOrFolderFeature");
                }
            }
        }

        /// <summary>
        /// Starts the drag feature once the pointer has moved past the system drag threshold on
        /// either axis; for example, if both minimums are 4, a move from (100,50) to (103,55)
        /// starts it because 5 exceeds 4 on Y.
        /// </summary>
        private void ListItemsContainer_MouseMove(object sender, MouseEventArgs e)
        {
            //Verify mouse button state is up.
            if (e.LeftButton == MouseButtonState.Released)
            {
                this.dragStartPosition = new Point(-1d, -1d);
                return;
            }
            //Verify drag start position is not negative.
            if (e.LeftButton == MouseButtonState.Pressed && this.dragStartPosition.X > 0d && this.dragStartPosition.Y > 0d)
            {
                var currentPosition = e.GetPosition(this);
                var distance = this.dragStartPosition - currentPosition;
                if (Math.Abs(distance.X) > SystemParameters.MinimumHorizontalDragDistance || Math.Abs(distance.Y) > SystemParameters.MinimumVerticalDragDistance)
                {
                    // With no SharePoint files selected, the sentinel is restored, so later moves
                    // during the same press skip the check.
                    if (ViewModel.GetSelectedSPFiles().Count > 0)
                    {
                        if (ViewModel.List.RunFeatureCommand.CanExecute("DragDocumentsFeature"))
                        {
                            ViewModel.List.RunFeatureCommand.Execute("DragDocumentsFeature");
                        }
                    }
                    else {
                        this.dragStartPosition = new Point(-1d, -1d);
                    }
                }
            }
        }

        private void ListItemsContainer_MouseLeave(object sender, MouseEventArgs e)
        {
            //Reset the drag start position.
            this.dragStartPosition = new Point(-1d, -1d);
        }

        /// <summary>
        /// True when the original source is the menu button or has one as a parent found by
        /// GetParent.
        /// </summary>
        private bool CheckIfSourceIsMenuButton(MouseEventArgs args)
        {
            //Handle the menu button.
            if (args.OriginalSource is ListItemsContainerItemMenuButton)
            {
                return true;
            }
            else if (args.OriginalSource is UIElement &&
                ((UIElement)args.OriginalSource).GetParent<ListItemsContainerItemMenuButton>() != null)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Same test as the menu button check, for the selection checkbox.
        /// </summary>
        private bool CheckIfSourceISSelectionCheckBox(MouseEventArgs args)
        {
            //Handle the selection checkbox.
            if (args.OriginalSource is ListItemsContainerItemSelectionCheckBox)
            {
                return true;
            }
            else if (args.OriginalSource is UIElement &&
                ((UIElement)args.OriginalSource).GetParent<ListItemsContainerItemSelectionCheckBox>() != null)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Used for drag start and double-click; it rejects rows whose SPItem is null, while
        /// selectability is not checked.
        /// </summary>
        private ItemViewModel GetItemFromMouseEventArgs(MouseEventArgs args)
        {
            var element = args.OriginalSource as DependencyObject;
            if (element == null)
            {
                return null;
            }

            var listViewItem = element.GetParent<ListViewItem>();
            if (listViewItem == null)
            {
                return null;
            }

            var result = listViewItem.DataContext as ItemViewModel;
            if (result == null)
            {
                return null;
            }

            if (result.SPItem == null)
            {
                return null;
            }

            return result;
        }

        /// <summary>
        /// Used for selection and the context menu; it rejects rows that are not selectable, while
        /// SPItem is not checked.
        /// </summary>
        private ItemViewModel GetSelectableItemFromMouseEventArgs(MouseEventArgs args)
        {
            var element = args.OriginalSource as DependencyObject;
            if (element == null)
            {
                return null;
            }

            var listViewItem = element.GetParent<ListViewItem>();
            if (listViewItem == null)
            {
                return null;
            }

            var result = listViewItem.DataContext as ItemViewModel;
            if (result == null)
            {
                return null;
            }

            if (!result.IsSelectable)
            {
                return null;
            }

            return result;
        }
        #endregion

        #region Drag and drop events

        /// <summary>
        /// Starts with no effect; DragOver then decides the real effect.
        /// </summary>
        private void ListItemsContainer_DragEnter(object sender, DragEventArgs e)
        {
            //Set the drag effect to none.
            e.Effects = DragDropEffects.None;
            e.Handled = true;
        }

        /// <summary>
        /// The list's navigation model and the dragged data decide the allowed effect, and any
        /// exception turns it into None.
        /// </summary>
        private void ListItemsContainer_DragOver(object sender, DragEventArgs e)
        {
            e.Handled = true;
            try
            {
                // Data that is not a DataObject reaches the service as null.
                var dataObject = e.Data as DataObject;
                //Get the drag and drop service.
                var dragDropService = ServiceLocator.Current.GetInstance<IListDragDropService>();
                e.Effects = dragDropService.DragOver(ViewContext.ListContext.SPList.NavigationModel, dataObject);
            }
            catch
            {
                e.Effects = DragDropEffects.None;
            }
        }

        /// <summary>
        /// Accepts a drop only if the effect is not None and the service still allows the same
        /// data, then opens the upload dialog with a context built from it. Any exception is
        /// swallowed.
        /// </summary>
        private void ListItemsContainer_Drop(object sender, DragEventArgs e)
        {
            e.Handled = true;
            try
            {
                //Verify drag and drop is allowed.
                if (e.Effects != DragDropEffects.None)
                {
                    DataObject dataObject = e.Data as DataObject;
                    // The item under the drop point, if any, becomes the upload context's SPItem;
                    // a drop on empty space leaves it unset.
                    IItemContext itemContext = GetItemContexttFromEventArgs(e);
                    IListDragDropService dragDropService = ServiceLocator.Current.GetInstance<IListDragDropService>();

                    if (dragDropService.DragOver(ViewContext.ListContext.SPList.NavigationModel, dataObject) != DragDropEffects.None)
                    {
                        //Create the upload context.
                        UploadContext context = new UploadContext();
                        context.SPList = ViewContext.ListContext.SPList;
                        if (itemContext != null) { context.SPItem = itemContext.SPItem; }
                        context.Data = dragDropService.ConvertDataObject(dataObject);

                        //Get the list view model.
                        var listViewModel = ViewContext.ListContext as ListViewModel;
                        // DialogData is assigned before ShowDialogCommand runs, so the context is
                        // already in place when the dialog is requested.
                        listViewModel.DialogData = context;

                        //Show the window.
                        listViewModel.ShowDialogCommand.Execute(ViewNames.UploadDialog);
                    }
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// Starts at the original source, walks up to the nearest ListItemsContainerItem, and
        /// returns its DataContext as an IItemContext, or null when either is missing.
        /// </summary>
        private IItemContext GetItemContexttFromEventArgs(RoutedEventArgs args)
        {
            ListItemsContainerItem listViewItem = args.OriginalSource as ListItemsContainerItem;
            if (listViewItem == null) { listViewItem = ((DependencyObject)args.OriginalSource).GetParent<ListItemsContainerItem>(); }
            if (listViewItem == null) { return null; }

            IItemContext result = listViewItem.DataContext as IItemContext;
            if (result != null)
            {
                return result;
            }
            return null;
        }

        /// <summary>
        /// Unlike the mouse lookups, this one applies neither the SPItem nor the selectable filter,
        /// so group rows are returned too.
        /// </summary>
        private ItemViewModel GetItemFromDragEventArgs(DragEventArgs args)
        {
            var element = args.OriginalSource as DependencyObject;
            if (element == null)
            {
                return null;
            }

            var listViewItem = element.GetParent<ListViewItem>();
            if (listViewItem == null)
            {
                return null;
            }

            var result = listViewItem.DataContext as ItemViewModel;
            return result;
        }

        private void ListItemsContainer_PreviewDragOver(object sender, DragEventArgs e)
        {
            try
            {
                IsDragOver = true;
                EnsureScrollViewer();

                if (scrollViewer != null && !autoScrolling)
                {
                    // Scrolls faster the nearer the pointer is to the edge; for example, 10 pixels
                    // from the top queues a step after 10*10+1 = 101 ms, and on a 500-pixel-high
                    // control a pointer at 480 queues a downward step after (500-480)*10+1 = 201
                    // ms.
                    double offsetY = e.GetPosition(this).Y;

                    if (offsetY < AUTOSCROLL_DISTANCE)
                    {
                        // No step is queued at the top or bottom limit of the scroll range.
                        if (scrollViewer.VerticalOffset > 0d)
                        {
                            double interval = offsetY * 10d + 1d;
                            TimedAction.ExecuteWithDelay(AutoScrollUp, TimeSpan.FromMilliseconds(interval));
                            autoScrolling = true;
                        }
                    }
                    else if (offsetY > this.ActualHeight - AUTOSCROLL_DISTANCE)
                    {
                        if (scrollViewer.ScrollableHeight > scrollViewer.VerticalOffset)
                        {
                            double interval = (this.ActualHeight - offsetY) * 10d + 1d;
                            TimedAction.ExecuteWithDelay(AutoScrollDown, TimeSpan.FromMilliseconds(interval));
                            autoScrolling = true;
                        }
                    }
                }

                // Schedules AutoExpand only when the item under the pointer changes. Hovering
                // group G schedules it once and later events over G return early; moving to H
                // replaces the pending item, so G's delayed call then finds a mismatch and does
                // nothing.
                ItemViewModel itemViewModel = GetItemFromDragEventArgs(e);

                if (autoExpandPendingItem == null)
                {
                    autoExpandPendingItem = itemViewModel;
                }
                else
                {
                    if (autoExpandPendingItem == itemViewModel) { return; } //Nothing to do.

                    autoExpandPendingItem = itemViewModel;
                }

                // A null item, over empty space, clears the pending item and schedules nothing.
                if (autoExpandPendingItem != null)
                {
                    TimedAction.ExecuteWithDelay(AutoExpand, itemViewModel, TimeSpan.FromMilliseconds(AUTOEXPAND_INTERVAL));
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// Resetting the pending item makes any delayed AutoExpand still queued do nothing, and
        /// clearing autoScrolling lets the next drag start scrolling at once.
        /// </summary>
        private void ListItemsContainer_PreviewDragLeave(object sender, DragEventArgs e)
        {
            IsDragOver = false;
            autoScrolling = false;
            autoExpandPendingItem = null;
        }

        private void ListItemsContainer_PreviewDrop(object sender, DragEventArgs e)
        {
            IsDragOver = false;
            autoScrolling = false;
            autoExpandPendingItem = null;
        }

        /// <summary>
        /// One step per queued call; the flag is cleared even if scrolling throws, so the next
        /// drag-over can queue the next step.
        /// </summary>
        private void AutoScrollUp()
        {
            try { scrollViewer.ScrollToVerticalOffset(scrollViewer.VerticalOffset - AUTOSCROLL_VERTICAL_OFFSET); }
            catch { }
            autoScrolling = false;
        }

        private void AutoScrollDown()
        {
            try { scrollViewer.ScrollToVerticalOffset(scrollViewer.VerticalOffset + AUTOSCROLL_VERTICAL_OFFSET); }
            catch { }
            autoScrolling = false;
        }

        /// <summary>
        /// Expands only when the pointer is still over the item it was scheduled for, and only for
        /// groups; the pending item is cleared after any match, so continued hovering reschedules
        /// after another delay.
        /// </summary>
        private void AutoExpand(object item)
        {
            try
            {
                ItemViewModel itemViewModel = item as ItemViewModel;
                if ((itemViewModel != null) && (itemViewModel == autoExpandPendingItem))
                {
                    if (itemViewModel is ItemGroupViewModel)
                    {
                        ItemGroupViewModel itemGroupViewModel = (ItemGroupViewModel)itemViewModel;
                        if (!itemGroupViewModel.IsExpanded)
                        {
                            itemGroupViewModel.IsExpanded = true;
                        }
                    }
                    autoExpandPendingItem = null;
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Looks the scroll viewer up by its template part name; if it is not found, the lookup is
        /// repeated on the next drag-over.
        /// </summary>
        private void EnsureScrollViewer()
        {
            try
            {
                if (scrollViewer == null)
                {
                    scrollViewer = this.FindChild<ScrollViewer>("PART_ScrollViewer");
                }
            }
            catch
            {
            }
        }

        #endregion

        #region Helper Methods

        /// <summary>
        /// Reassigns the cached menu to the control and closes it first, so an open menu reopens at
        /// the new point; setting PlacementTarget before IsOpen keeps the opening handler from
        /// closing it.
        /// </summary>
        private void OpenContextMenu(UIElement placementTarget, PlacementMode placementMode)
        {
            ContextMenu contextMenu = GetContextMenu();

            if (contextMenu != null)
            {
                this.ContextMenu = contextMenu;
                contextMenu.IsOpen = false;
                contextMenu.DataContext = this.DataContext;
                contextMenu.PlacementTarget = (UIElement)placementTarget;
                contextMenu.Placement = placementMode;
                contextMenu.IsOpen = true;
            }
        }

        private bool IsControlKeyPressed()
        {
            return (Keyboard.IsKeyDown(Key.LeftCtrl) ||
                    Keyboard.IsKeyDown(Key.RightCtrl));
        }

        private bool IsShiftKeyPressed()
        {
            return (Keyboard.IsKeyDown(Key.LeftShift) ||
                    Keyboard.IsKeyDown(Key.RightShift));
        }

        /// <summary>
        /// Walks Selection from the end, so the loop still works if clearing IsSelected removes the
        /// entry from Selection.
        /// </summary>
        private void DeselectAllItems()
        {
            using (ViewModel.Selection.DeferChanges())
            {
                for ( var i = ViewModel.Selection.Count - 1; i > -1; i-- )
                {
                    ViewModel.Selection[i].IsSelected = false;
                }
            }
        }

        /// <summary>
        /// The first selected entry is the anchor, and it is read before everything is deselected;
        /// for example, with the anchor at index 2, clicking index 5 selects 2 through 5, and
        /// clicking index 0 selects 0 through 2.
        /// </summary>
        private void SelectItemsRange(ItemViewModel item)
        {
            using (ViewModel.Selection.DeferChanges())
            {
                // With nothing selected, Shift+click selects only the clicked item.
                if (ViewModel.Selection.Count == 0)
                {
                    item.IsSelected = true;
                }
                else
                {
                    int newIndex = ViewModel.Items.IndexOf(item);
                    var headItem = ViewModel.Selection[0];
                    int headIndex = ViewModel.Items.IndexOf(headItem);

                    DeselectAllItems();

                    ViewModel.Items[headIndex].IsSelected = true;

                    int startIndex = 0;
                    int endIndex = 0;

                    if (newIndex > headIndex)
                    {
                        startIndex = headIndex;
                        endIndex = newIndex;
                    }
                    else
                    {
                        startIndex = newIndex;
                        endIndex = headIndex;
                    }
                    for (int i = startIndex; i <= endIndex; i++)
                    {
                        ViewModel.Items[i].IsSelected = true;
                    }
                }
            }
        }
        #endregion
    }
}
