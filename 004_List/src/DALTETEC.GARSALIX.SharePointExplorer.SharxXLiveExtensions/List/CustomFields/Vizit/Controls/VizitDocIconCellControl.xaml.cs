/*
 * Code-behind for a cell icon that shows a thumbnail flyout on hover and opens a viewer dialog on
 * command. Entering the control schedules a check 300 ms later; if the pointer is still over the
 * icon button, the thumbnail command runs. Its completion stores the resource on DisplayValue and
 * then opens the flyout. DisplayValue follows DataContext, and the flyout closes through a 300 ms
 * loop once the pointer leaves both the icon and the flyout.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Caching;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DALTETEC.GARSALIX.Infrastructure.Extensions;
using DALTETEC.GARSALIX.Infrastructure.MVVM;
using DALTETEC.GARSALIX.Infrastructure.Threading;
using DALTETEC.GARSALIX.SharePoint.Client;
using DALTETEC.GARSALIX.SharePointExplorer.List;

namespace DALTETEC.GARSALIX.SharePointExplorer.SharxXLiveExtensions.List.CustomFields.Vizit.Controls
{
  public partial class VizitDocIconCellControl : UserControl
  {
    #region Constants

    private const int MOUSE_ENTER_DELAY = 300;
    private const int MOUSE_LEAVE_DELAY = 300;

    #endregion

    #region Private Fields

    private ISPResourceProvider spResourceProvider = null;

    #endregion

    #region Constructors

    public VizitDocIconCellControl()
    {
      InitializeComponent();

      Loaded += VizitDocIconCellControl_Loaded;
      DataContextChanged += VizitDocIconCellControl_DataContextChanged;

      DownloadThumbnailImageAsyncCommand = new AsyncCommand(
        DownloadThumbnailImageAsyncCommandExecute,
        DownloadThumbnailImageAsyncCommandCanExecute,
        DownloadThumbnailImageAsyncCommandOnError);

      OpenViewerCommand = new Command(OpenViewerCommandExecute, OpenViewerCommandCanExecute);
    }

    #endregion

    #region Public Properties

    /// <summary>
    /// True while either the left or the right button is down. ShowFlyout uses it so that a click
    /// on the icon does not open the flyout.
    /// </summary>
    public bool IsMousePressed
    {
      get
      {
        return (Mouse.LeftButton == MouseButtonState.Pressed || Mouse.RightButton == MouseButtonState.Pressed);
      }
    }

    #endregion

    #region Public Properties

    public AsyncCommand DownloadThumbnailImageAsyncCommand { get; set; }

    public Command OpenViewerCommand { get; private set; }

    public VizitDocIconFieldCellDisplayValue DisplayValue { get; private set; }

    #endregion

    #region Event Handlers

    /// <summary>
    /// Keeps DisplayValue in step with the cell's data; a DataContext of any other type sets it to
    /// null.
    /// </summary>
    private void VizitDocIconCellControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
      DisplayValue = DataContext as VizitDocIconFieldCellDisplayValue;
    }

    private void VizitDocIconCellControl_Loaded(object sender, RoutedEventArgs e)
    {
      Unloaded += VizitDocIconCellControl_Unloaded;
      MouseEnter += VizitDocIconCellControl_MouseEnter;
    }

    private void VizitDocIconCellControl_Unloaded(object sender, RoutedEventArgs e)
    {
      Unloaded -= VizitDocIconCellControl_Unloaded;
      MouseEnter -= VizitDocIconCellControl_MouseEnter;
    }

    private void VizitDocIconCellControl_MouseEnter(object sender, MouseEventArgs e)
    {
      // Checks PART_IconButton rather than the whole control, so passing over other parts of the
      // cell opens nothing.
      TimedAction.ExecuteWithDelay(() =>
      {
        if (PART_IconButton.IsMouseOver)
        {
          spResourceProvider = GetResourceProvider();

          if (DownloadThumbnailImageAsyncCommand.CanExecute(null))
          {
            DownloadThumbnailImageAsyncCommand.Execute(null);
          }
        }
      }
      , TimeSpan.FromMilliseconds(MOUSE_ENTER_DELAY));
    }

    #endregion

    #region Private Methods

    private ISPResourceProvider GetResourceProvider()
    {
      ISPResourceProvider spResourceProvider = null;

      IItemContextProvider itemContextProvider = null;

      for (DependencyObject element = this; element != null; element = element.GetParent())
      {
        itemContextProvider = element as IItemContextProvider;

        if (itemContextProvider != null) break;
      }

      IItemContext itemContext = null;

      if (itemContextProvider != null)
      {
        itemContext = itemContextProvider.ItemContext;
      }

      IViewContext viewContext = null;

      if (itemContext != null)
      {
        viewContext = itemContext.ViewContext;
      }

      if (viewContext != null)
      {
        spResourceProvider = viewContext.SPView.ResourceProvider;
      }

      return spResourceProvider;
    }

    /// <summary>
    /// Stops at the first IItemContextProvider ancestor and reads its list context through the item
    /// and view contexts; returns null when no provider is found.
    /// </summary>
    private SharePointExplorer.List.IListContext FindListContext()
    {
      SharePointExplorer.List.IListContext listContext = null;

      IItemContextProvider itemContextProvider = null;

      for (DependencyObject element = this; element != null; element = element.GetParent())
      {
        itemContextProvider = element as IItemContextProvider;

        if (itemContextProvider != null) break;
      }

      if (itemContextProvider != null)
      {
        listContext = itemContextProvider.ItemContext.ViewContext.ListContext;
      }

      return listContext;
    }

    private void ShowFlyout()
    {
      // Opens only with data, the pointer still on the icon, the flyout closed and no button
      // pressed. The close loop starts only when the flyout opens.
      if (DisplayValue != null && PART_IconButton.IsMouseOver && !PART_Flyout.IsOpen && !IsMousePressed)
      {
        PART_Flyout.StaysOpen = true;
        PART_Flyout.IsOpen = true;

        TimedAction.ExecuteWithDelay(() => CloseFlyout(), TimeSpan.FromMilliseconds(MOUSE_LEAVE_DELAY));
      }
    }

    private void CloseFlyout()
    {
      if (!PART_IconButton.IsMouseOver && !PART_Flyout.IsMouseOver)
      {
        if (PART_Flyout.IsOpen)
        {
          PART_Flyout.IsOpen = false;
        }
      }
      else
      {
        TimedAction.ExecuteWithDelay(() => CloseFlyout(), TimeSpan.FromMilliseconds(MOUSE_LEAVE_DELAY));
      }
    }

    #endregion

    #region Command Methodes

    private bool DownloadThumbnailImageAsyncCommandCanExecute(object param)
    {
      // Requires only a resource provider. A missing display value or URL is handled inside
      // Execute, which then completes with null.
      bool canExecute = spResourceProvider != null;

      return canExecute;
    }

    private void DownloadThumbnailImageAsyncCommandExecute(object param)
    {
      var asyncCommand = DownloadThumbnailImageAsyncCommand;

      ISPResource thumbnailImageResource = null;

      if (DisplayValue != null && !string.IsNullOrWhiteSpace(DisplayValue.ThumbnailImageUrl))
      {
        // A resource already on the display value is reused, so only the first hover over a row
        // downloads the thumbnail.
        if (DisplayValue.ThumbnailImageResource != null)
        {
          thumbnailImageResource = DisplayValue.ThumbnailImageResource;
        }
        else
        {
          thumbnailImageResource = spResourceProvider.DownloadFile(DisplayValue.ThumbnailImageUrl);
          asyncCommand.OnCompleted<ISPResource>(DownloadThumbnailImageAsyncCommandOnExecuted, thumbnailImageResource);
        }
      }

      // Completes with the cached resource, the downloaded one, or null, so OnExecuted and
      // ShowFlyout run in each of these cases.
      asyncCommand.OnCompleted<ISPResource>(DownloadThumbnailImageAsyncCommandOnExecuted, thumbnailImageResource);
    }

    /// <summary>
    /// Stores the result, possibly null, and then opens the flyout, so the flyout appears only
    /// after the command completes.
    /// </summary>
    private void DownloadThumbnailImageAsyncCommandOnExecuted(ISPResource thumbnailImageResource)
    {
      if (DisplayValue != null)
      {
        DisplayValue.ThumbnailImageResource = thumbnailImageResource;

        ShowFlyout();
      }
    }

    private void DownloadThumbnailImageAsyncCommandOnError(Exception error)
    {
    }

    private bool OpenViewerCommandCanExecute(object param)
    {
      bool canExecute = (DisplayValue != null && !string.IsNullOrWhiteSpace(DisplayValue.ViewerUrl));
 
      return canExecute;
    }

    private void OpenViewerCommandExecute(object param)
    {
      try
      {
        if (PART_Flyout.IsOpen) {
          PART_Flyout.IsOpen = false;
        }

        if (DisplayValue != null && DisplayValue.ViewerUrl != null)
        {
          var listContext = FindListContext();

          if (listContext != null)
          {
            // The dialog receives the viewer URL and the list's web service contract. It is shown
            // only if ShowDialogCommand accepts it, and any exception here is swallowed by the
            // empty catch.
            var viewerDialog = new VizitViewerDialog(DisplayValue.ViewerUrl, listContext.SPList.NavigationModel.WebServiceContract);
            if (listContext.ShowDialogCommand.CanExecute(viewerDialog))
            {
              listContext.ShowDialogCommand.Execute(viewerDialog);
            }
          }
        }
      }
      catch
      {
      }
    }
    #endregion
  }
}
