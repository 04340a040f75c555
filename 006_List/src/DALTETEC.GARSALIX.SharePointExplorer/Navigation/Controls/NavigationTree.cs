/*
 * A ListBox that generates NavigationTreeItem containers and adds context-menu tracking, drag and
 * drop, edge auto-scrolling and delayed auto-expand on top. All event handlers are attached on
 * Loaded and detached on Unloaded. Drag effects and drops are delegated to
 * INavigationDragDropService using the SharePoint navigation element behind the hovered item.
 * PreviewDragOver schedules timed scroll steps and expand checks, and the autoScrolling and
 * autoExpandPendingItem fields make sure that only a current, single request takes effect. A
 * double-click opens the item through the NavigationViewModel's OpenItemFromHeaderCommand.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Threading;
using DALTETEC.GARSALIX.Infrastructure.Composition;
using DALTETEC.GARSALIX.Infrastructure.Extensions;
using DALTETEC.GARSALIX.Infrastructure.Threading;
using DALTETEC.GARSALIX.SharePoint.Client;
using DALTETEC.GARSALIX.SharePointExplorer.Navigation.ViewModels;

namespace DALTETEC.GARSALIX.SharePointExplorer.Navigation.Controls
{
  public class NavigationTree : ListBox
  {
    /// <summary>
    /// The container the context menu was opened on; ActiveObject holds its DataContext. Both are
    /// cleared when the menu closes.
    /// </summary>
    public static readonly DependencyProperty ActiveItemProperty = DependencyProperty.Register("ActiveItem", typeof(NavigationTreeItem),
      typeof(NavigationTree), new UIPropertyMetadata(null));

    public static readonly DependencyProperty ActiveObjectProperty = DependencyProperty.Register("ActiveObject", typeof(object),
      typeof(NavigationTree), new UIPropertyMetadata(null));

    /// <summary>
    /// True while a drag is over the tree; reset on leave and on drop.
    /// </summary>
    public static readonly DependencyProperty IsDragOverProperty = DependencyProperty.Register("IsDragOver", typeof(bool),
      typeof(NavigationTree), new UIPropertyMetadata(false));

    private ContextMenu contextMenu;
    private ScrollViewer scrollViewer;
    /// <summary>
    /// Height of the band at the top and at the bottom edge where a drag triggers scrolling, in the
    /// same units as e.GetPosition.
    /// </summary>
    private readonly double AUTOSCROLL_DISTANCE = 40;
    /// <summary>
    /// Delay in milliseconds before a hovered item is expanded during a drag.
    /// </summary>
    private readonly double AUTOEXPAND_INTERVAL = 1200;
    private double AUTOSCROLL_INTERVAL = 250;
    /// <summary>
    /// Amount added to or subtracted from VerticalOffset per scroll step.
    /// </summary>
    private readonly double AUTOSCROLL_VERTICAL_OFFSET = 1;
    private INavigationDragDropService navigationDragDropService;
    /// <summary>
    /// View model last hovered during a drag; a delayed AutoExpand acts only if it still matches.
    /// </summary>
    private NavigationItemViewModelBase autoExpandPendingItem;
    /// <summary>
    /// True while a scroll step is scheduled, so only one step is pending at a time.
    /// </summary>
    private bool autoScrolling;
    /// <summary>
    /// Nested dispatcher frame pushed when a context-menu entry gets focus and ended when it loses
    /// focus.
    /// </summary>
    private DispatcherFrame _frame;

    public NavigationTree()
    {
      // Without AllowDrop the tree would receive no drag or drop events.
      this.AllowDrop = true;

      // Loaded stays subscribed, so a tree that is unloaded and loaded again gets its handlers
      // back.
      this.Loaded += NavigationTree_Loaded;
    }

    public NavigationTreeItem ActiveItem
    {
      get { return this.GetValue(ActiveItemProperty) as NavigationTreeItem; }
      set { this.SetValue(ActiveItemProperty, value); }
    }

    public object ActiveObject
    {
      get { return this.GetValue(ActiveObjectProperty); }
      set { this.SetValue(ActiveObjectProperty, value); }
    }

    public bool IsDragOver
    {
      get { return (bool)this.GetValue(IsDragOverProperty); }
      set { this.SetValue(IsDragOverProperty, value); }
    }

    protected override DependencyObject GetContainerForItemOverride()
    {
      return new NavigationTreeItem();
    }

    protected override bool IsItemItsOwnContainerOverride(object item)
    {
      return item is NavigationTreeItem;
    }

    private void NavigationTree_Loaded(object sender, RoutedEventArgs e)
    {
      // The service is resolved only on the first load and reused afterwards.
      if (this.navigationDragDropService == null)
      {
        this.navigationDragDropService = ServiceLocator.Current.GetInstance<INavigationDragDropService>();
      }

      this.Unloaded += NavigationTree_Unloaded;
      this.ContextMenuOpening += NavigationTree_ContextMenuOpening;
      this.ContextMenuClosing += NavigationTree_ContextMenuClosing;
      this.DragEnter += NavigationTree_DragEnter;
      this.DragOver += NavigationTree_DragOver;
      this.Drop += NavigationTree_Drop;
      this.PreviewDragOver += NavigationTree_PreviewDragOver;
      this.PreviewDragLeave += NavigationTree_PreviewDragLeave;
      this.PreviewDrop += NavigationTree_PreviewDrop;
      this.PreviewMouseDown += NavigationTree_PreviewMouseDown;
      this.PreviewMouseDoubleClick += NavigationTree_PreviewMouseDoubleClick;

      // The context menu is captured at load time; a menu assigned later gets no focus handlers.
      this.contextMenu = this.ContextMenu;

      if (this.contextMenu != null)
      {
        this.contextMenu.AddHandler(UIElement.GotFocusEvent, new RoutedEventHandler(ContextMenu_GotFocus));
        this.contextMenu.AddHandler(UIElement.LostFocusEvent, new RoutedEventHandler(ContextMenu_LostFocus));
      }
    }

    private void NavigationTree_Unloaded(object sender, RoutedEventArgs e)
    {
      this.Unloaded -= NavigationTree_Unloaded;
      this.ContextMenuOpening -= NavigationTree_ContextMenuOpening;
      this.ContextMenuClosing -= NavigationTree_ContextMenuClosing;
      this.DragEnter -= NavigationTree_DragEnter;
      this.DragOver -= NavigationTree_DragOver;
      this.Drop -= NavigationTree_Drop;
      this.PreviewDragOver -= NavigationTree_PreviewDragOver;
      this.PreviewDragLeave -= NavigationTree_PreviewDragLeave;
      this.PreviewDrop -= NavigationTree_PreviewDrop;
      this.PreviewMouseDown -= NavigationTree_PreviewMouseDown;
      this.PreviewMouseDoubleClick -= NavigationTree_PreviewMouseDoubleClick;

      if (this.contextMenu != null)
      {
        // Passing new delegate instances still removes the handlers, because delegates compare
        // equal by target and method.
        this.contextMenu.RemoveHandler(UIElement.GotFocusEvent, new RoutedEventHandler(ContextMenu_GotFocus));
        this.contextMenu.RemoveHandler(UIElement.LostFocusEvent, new RoutedEventHandler(ContextMenu_LostFocus));
      }
    }

    /// <summary>
    /// Clears any previous active item, then finds the container under the pointer by walking its
    /// visual parents. Over empty space the event is marked handled, so no menu opens there.
    /// </summary>
    private void NavigationTree_ContextMenuOpening(object sender, ContextMenuEventArgs e)
    {
      try
      {
        this.ResetActiveItem();

        NavigationTreeItem item = GetNavigationTreeItemFromDependencyObject(e.OriginalSource as DependencyObject);

        if (item != null)
        {
          this.ActiveItem = item;
          this.ActiveItem.IsActive = true;

          this.ActiveObject = item.DataContext;

          base.OnContextMenuOpening(e);
        }
        else
        {
          e.Handled = true;
        }
      }
      catch
      {
      }
    }

    private void NavigationTree_ContextMenuClosing(object sender, ContextMenuEventArgs e)
    {
      this.ResetActiveItem();
    }

    /// <summary>
    /// DragEnter reports no effect; the real effect is worked out in DragOver for the element under
    /// the pointer.
    /// </summary>
    private void NavigationTree_DragEnter(object sender, DragEventArgs e)
    {
      this.IsDragOver = true;
      e.Effects = DragDropEffects.None;
      e.Handled = true;
    }

    /// <summary>
    /// The service decides the allowed effect for the target element. The effect is None when the
    /// pointer is not over an item backed by NavigationItemViewModel, or when the check throws.
    /// </summary>
    private void NavigationTree_DragOver(object sender, DragEventArgs e)
    {
      e.Handled = true;

      try
      {
        DataObject data = e.Data as DataObject;

        ISPNavigationElement targetElement = this.GetNavigationElementFromEventArgs(e);

        if (targetElement != null)
        {          
          e.Effects = this.navigationDragDropService.DragOver(targetElement, data);
        }
        else
        {
          e.Effects = DragDropEffects.None;
        }
      }
      catch
      {
        e.Effects = DragDropEffects.None;
      }
    }

    /// <summary>
    /// The target is asked again through DragOver before Drop, so the drop is carried out only if
    /// the service still accepts it at that moment.
    /// </summary>
    private void NavigationTree_Drop(object sender, DragEventArgs e)
    {
      e.Handled = true;

      try
      {
        if (e.Effects != DragDropEffects.None)
        {
          DataObject data = e.Data as DataObject;

          ISPNavigationElement targetElement = this.GetNavigationElementFromEventArgs(e);

          if (targetElement != null && this.navigationDragDropService.DragOver(targetElement, data) != DragDropEffects.None)
          {
            this.navigationDragDropService.Drop(targetElement, data, e.OriginalSource as FrameworkElement);
          }
        }
      }
      catch
      {
      }
    }

    /// <summary>
    /// Starts auto-scroll and auto-expand while a drag moves over the tree.
    /// </summary>
    private void NavigationTree_PreviewDragOver(object sender, DragEventArgs e)
    {
      try
      {
        this.IsDragOver = true;

        this.EnsureScrollViewer();

        if (this.scrollViewer != null && !this.autoScrolling)
        {
          // The scroll delay is y*10+1 ms, so it shrinks near the edge. At the top, y=5 gives 51
          // ms and y=39 gives 391 ms. At the bottom, with ActualHeight 300 and y=290, the distance
          // is 10, which gives 101 ms. The next step is scheduled only after the pending one
          // clears autoScrolling.
          double y = e.GetPosition(this).Y;

          if (y < this.AUTOSCROLL_DISTANCE)
          {
            if (this.scrollViewer.VerticalOffset > 0)
            {
              double intervalOffset = (y * 10) + 1;

              TimedAction.ExecuteWithDelay(this.AutoScrollUp, TimeSpan.FromMilliseconds(intervalOffset));

              this.autoScrolling = true;
            }
          }
          else if (y > this.ActualHeight - this.AUTOSCROLL_DISTANCE)
          {
            if (this.scrollViewer.ScrollableHeight > this.scrollViewer.VerticalOffset)
            {
              double intervalOffset = ((this.ActualHeight - y) * 10) + 1;

              TimedAction.ExecuteWithDelay(this.AutoScrollDown, TimeSpan.FromMilliseconds(intervalOffset));

              this.autoScrolling = true;
            }
          }
        }

        // The same item still being hovered returns early, so the expand timer is not restarted on
        // every move. Moving to another item replaces the pending one, so the earlier timer's
        // AutoExpand finds no match and does nothing. Moving off any item sets the pending item to
        // null and schedules nothing.
        NavigationItemViewModelBase itemViewModel = this.GetNavigationItemViewModel(e.OriginalSource as DependencyObject);

        if (this.autoExpandPendingItem == null)
        {
          this.autoExpandPendingItem = itemViewModel;
        }
        else
        {
          if (this.autoExpandPendingItem == itemViewModel)
          {
            return;
          }
          else
          {
            this.autoExpandPendingItem = itemViewModel;
          }
        }

        if (this.autoExpandPendingItem != null)
        {
          TimedAction.ExecuteWithDelay(this.AutoExpand, itemViewModel, TimeSpan.FromMilliseconds(this.AUTOEXPAND_INTERVAL));
        }
      }
      catch
      {
      }
    }

    /// <summary>
    /// Clears the drag state so that the next drag starts fresh.
    /// </summary>
    private void NavigationTree_PreviewDragLeave(object sender, DragEventArgs e)
    {
      this.IsDragOver = false;
      this.autoScrolling = false;
      this.autoExpandPendingItem = null;
    }

    private void NavigationTree_PreviewDrop(object sender, DragEventArgs e)
    {
      this.IsDragOver = false;
      this.autoScrolling = false;
      this.autoExpandPendingItem = null;
    }

    /// <summary>
    /// A click on empty space, meaning neither on a scroll bar nor on an item, clears the
    /// selection.
    /// </summary>
    private void NavigationTree_PreviewMouseDown(object sender, MouseButtonEventArgs e)
    {
      try
      {
        DependencyObject origin = e.OriginalSource as DependencyObject;

        ScrollBar parentScrollBar = origin.GetParent<ScrollBar>();

        if (parentScrollBar == null)
        {
          NavigationItemViewModelBase itemViewModel = this.GetNavigationItemViewModel(origin);

          if (itemViewModel == null)
          {
            this.SelectedItem = null;
          }
        }
      }
      catch
      {
      }
    }

    /// <summary>
    /// The event is always marked handled. Clicks inside a ToggleButton are ignored, and otherwise
    /// the command receives a list holding the item view model first and the clicked element
    /// second.
    /// </summary>
    private void NavigationTree_PreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
    {
      try
      {
        e.Handled = true;

        DependencyObject dependencySource = e.OriginalSource as DependencyObject;

        ToggleButton parentToggleButton = dependencySource.GetParent<ToggleButton>();

        if (parentToggleButton != null)
        {
          return;
        }

        NavigationItemViewModelBase itemViewModel = this.GetNavigationItemViewModelFromEventArgs(e);

        if (itemViewModel != null)
        {
          NavigationViewModel viewModel = this.DataContext as NavigationViewModel;

          if (viewModel != null)
          {
            List<Object> parameters = new List<Object>();

            parameters.Add(itemViewModel);
            parameters.Add(e.OriginalSource);

            if (viewModel.OpenItemFromHeaderCommand.CanExecute(parameters))
            {
              viewModel.OpenItemFromHeaderCommand.Execute(parameters);
            }
          }
        }
      }
      catch
      {
      }
    }

    private void EnsureScrollViewer()
    {
      if (this.scrollViewer == null)
      {
        // The scroll viewer is looked up by name once and then cached.
        this.scrollViewer = this.FindChild<ScrollViewer>("PART_ScrollViewer");
      }
    }

    private void ResetActiveItem()
    {
      if (this.ActiveItem != null)
      {
        this.ActiveItem.IsActive = false;
        this.ActiveItem = null;
        this.ActiveObject = null;
      }
    }

    /// <summary>
    /// The cast throws if OriginalSource is not a DependencyObject; the calling handlers catch
    /// that.
    /// </summary>
    private ISPNavigationElement GetNavigationElementFromEventArgs(RoutedEventArgs args)
    {
      NavigationTreeItem item = args.OriginalSource as NavigationTreeItem;

      if (item == null)
      {
        item = ((DependencyObject)args.OriginalSource).GetParent<NavigationTreeItem>();
      }

      if (item == null)
      {
        return null;
      }

      NavigationItemViewModel itemViewModel = item.DataContext as NavigationItemViewModel;

      if (itemViewModel != null)
      {
        return itemViewModel.SPNavigationElement;
      }

      return null;
    }

    private ISPNavigationElement GetNavigationElementFromDependencyObject(DependencyObject dependencySource)
    {
      NavigationTreeItem item = dependencySource as NavigationTreeItem;

      if (item == null)
      {
        item = GetNavigationTreeItemFromDependencyObject(dependencySource);
      }

      if (item == null)
      {
        return null;
      }

      NavigationItemViewModel itemViewModel = item.DataContext as NavigationItemViewModel;

      if (itemViewModel != null)
      {
        return itemViewModel.SPNavigationElement;
      }

      return null;
    }

    /// <summary>
    /// Accepts null and then returns null.
    /// </summary>
    private NavigationTreeItem GetNavigationTreeItemFromDependencyObject(DependencyObject dependencySource)
    {
      NavigationTreeItem item = null;

      item = dependencySource as NavigationTreeItem;

      if (item == null && dependencySource != null)
      {
        item = dependencySource.GetParent<NavigationTreeItem>();
      }

      return item;
    }

    private NavigationItemViewModelBase GetNavigationItemViewModel(DependencyObject dependencySource)
    {
      NavigationTreeItem item = this.GetNavigationTreeItemFromDependencyObject(dependencySource);

      if (item != null)
      {
        return item.DataContext as NavigationItemViewModelBase;
      }

      return null;
    }

    /// <summary>
    /// Returns only NavigationItemViewModel contexts; other NavigationItemViewModelBase types give
    /// null here, unlike GetNavigationItemViewModel.
    /// </summary>
    private NavigationItemViewModelBase GetNavigationItemViewModelFromEventArgs(RoutedEventArgs args)
    {
      NavigationTreeItem item = args.OriginalSource as NavigationTreeItem;

      if (item == null)
      {
        item = ((DependencyObject)args.OriginalSource).GetParent<NavigationTreeItem>();
      }

      if (item == null)
      {
        return null;
      }

      return item.DataContext as NavigationItemViewModel;
    }

    /// <summary>
    /// Runs after AUTOEXPAND_INTERVAL. It expands only if the pointer is still on the same item and
    /// that item is collapsed and expandable, and it clears the pending item either way. Hovering
    /// on afterwards schedules another check that finds the item already expanded.
    /// </summary>
    private void AutoExpand(object item)
    {
      try
      {
        NavigationItemViewModelBase itemViewModel = item as NavigationItemViewModelBase;

        if (itemViewModel != null && itemViewModel == this.autoExpandPendingItem)
        {
          if (!itemViewModel.IsExpanded && itemViewModel.CanExpand)
          {
            itemViewModel.IsExpanded = true;
          }

          this.autoExpandPendingItem = null;
        }
      }
      catch
      {
      }
    }

    /// <summary>
    /// autoScrolling is cleared even if the scroll fails, so the next PreviewDragOver can schedule
    /// another step.
    /// </summary>
    private void AutoScrollUp()
    {
      try
      {
        this.scrollViewer.ScrollToVerticalOffset(this.scrollViewer.VerticalOffset - this.AUTOSCROLL_VERTICAL_OFFSET);
      }
      catch
      {
      }

      this.autoScrolling = false;
    }

    private void AutoScrollDown()
    {
      try
      {
        this.scrollViewer.ScrollToVerticalOffset(this.scrollViewer.VerticalOffset + this.AUTOSCROLL_VERTICAL_OFFSET);
      }
      catch
      {
      }

      this.autoScrolling = false;
    }

    /// <summary>
    /// When focus reaches a direct logical child of the context menu, a queued callback pushes a
    /// nested DispatcherFrame. That callback stays inside the nested loop, which keeps processing
    /// messages, until ContextMenu_LostFocus sets Continue to false.
    /// </summary>
    private void ContextMenu_GotFocus(object sender, RoutedEventArgs e)
    {      
      DependencyObject originalSource = (DependencyObject)e.OriginalSource;
      if (LogicalTreeHelper.GetParent(originalSource) == this.contextMenu)
      {
        this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new DispatcherOperationCallback(delegate(object unused)
        {
          _frame = new DispatcherFrame();
          Dispatcher.PushFrame(_frame);
          return null;
        }), null);
      }
    }

    private void ContextMenu_LostFocus(object sender, RoutedEventArgs e)
    {
      DependencyObject originalSource = (DependencyObject)e.OriginalSource;
      if (LogicalTreeHelper.GetParent(originalSource) == this.contextMenu)
      {
        if (_frame != null)
        {
          _frame.Continue = false;
        }
      }
    }
  }
}
