/*
 * Code-behind for a grid cell that opens a thumbnail flyout on hover and launches the viewer URL
 * on command. Hovering for 600 ms opens the flyout, which stays open while the pointer is over the
 * cell or the flyout, checked every 300 ms. On display the thumbnail is downloaded through the
 * resource provider of the nearest IItemContextProvider ancestor. It is stored on the
 * BravaFieldCellDisplayValue, so later hovers reuse it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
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

namespace DALTETEC.GARSALIX.SharePointExplorer.SharxXLiveExtensions.List.CustomFields.Brava.Controls
{
  public partial class BravaViewerFieldCellControl : UserControl
  {
    #region Constants

    private const int MOUSE_ENTER_DELAY = 600;
    private const int MOUSE_LEAVE_DELAY = 300;

    #endregion

    #region Private Fields

    /// <summary>
    /// Set from DataContext in ShowFlyout and read by the download command and its completion, so
    /// both work on the value captured when the flyout opened.
    /// </summary>
    private BravaFieldCellDisplayValue displayValue = null;
    private ISPResourceProvider spResourceProvider = null;

    #endregion

    #region Constructors

    public BravaViewerFieldCellControl()
    {
      InitializeComponent();

      Loaded += BravaViewerFieldCellControl_Loaded;

      DownloadThumbnailImageAsyncCommand = new AsyncCommand(
        DownloadThumbnailImageAsyncCommandExecute,
        DownloadThumbnailImageAsyncCommandCanExecute,
        DownloadThumbnailImageAsyncCommandOnError);

      OpenInBravaViewerCommand = new Command(OpenInBravaViewerCommandExecute);
    }

    /// <summary>
    /// MouseEnter and Unloaded are attached on load and detached on unload, so an unloaded cell
    /// stops reacting to the pointer. Loaded stays attached, so a reloaded cell subscribes again.
    /// </summary>
    private void BravaViewerFieldCellControl_Loaded(object sender, RoutedEventArgs e)
    {
      Unloaded += BravaViewerFieldCellControl_Unloaded;
      MouseEnter += BravaViewerFieldCellControl_MouseEnter;
    }

    private void BravaViewerFieldCellControl_Unloaded(object sender, RoutedEventArgs e)
    {
      Unloaded -= BravaViewerFieldCellControl_Unloaded;
      MouseEnter -= BravaViewerFieldCellControl_MouseEnter;
    }

    #endregion

    private void BravaViewerFieldCellControl_MouseEnter(object sender, MouseEventArgs e)
    {
      TimedAction.ExecuteWithDelay(() => { ShowFlyout(); }, TimeSpan.FromMilliseconds(MOUSE_ENTER_DELAY));
    }

    private void ShowFlyout()
    {
      displayValue = DataContext as BravaFieldCellDisplayValue;

      // IsMouseOver is rechecked because the pointer may have left during the delay. The IsOpen
      // test keeps a repeated hover from reopening the flyout or starting another download while
      // it is shown.
      if (displayValue != null && IsMouseOver && !PART_Flyout.IsOpen) 
      {
        PART_Flyout.StaysOpen = true;
        PART_Flyout.IsOpen = true;

        if (displayValue.ThumbnailImageResource == null)
        {
          spResourceProvider = GetResourceProvider();

          if (DownloadThumbnailImageAsyncCommand.CanExecute(null))
          {
            DownloadThumbnailImageAsyncCommand.Execute(null);
          }
        }

        // Starts the close loop that CloseFlyout keeps rescheduling.
        TimedAction.ExecuteWithDelay(() => CloseFlyout(), TimeSpan.FromMilliseconds(MOUSE_LEAVE_DELAY));
      }
    }

    private void CloseFlyout()
    {
      // Closes only when the pointer is on neither the cell nor the flyout, which lets the user
      // move into the flyout; otherwise it checks again after 300 ms.
      if (!IsMouseOver && !PART_Flyout.IsMouseOver)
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

    private ISPResourceProvider GetResourceProvider()
    {
      ISPResourceProvider spResourceProvider = null;

      IItemContextProvider itemContextProvider = null;

      // Walks up to the first IItemContextProvider ancestor. The result is null if there is none
      // or if its item or view context is missing.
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

    public AsyncCommand DownloadThumbnailImageAsyncCommand { get; set; }
    private bool DownloadThumbnailImageAsyncCommandCanExecute(object param)
    {
      // Needs the provider found by ShowFlyout and a non-blank thumbnail URL; otherwise no
      // download runs and the flyout opens without an image.
      bool canExecute =
        spResourceProvider != null &&
        displayValue != null && !string.IsNullOrWhiteSpace(displayValue.ThumbnailImageUrl);

      return canExecute;
    }

    private void DownloadThumbnailImageAsyncCommandExecute(object param)
    {
      var asyncCommand = DownloadThumbnailImageAsyncCommand;

      var thumbnailImageResource = spResourceProvider.DownloadFile(displayValue.ThumbnailImageUrl);

      // The downloaded resource is handed to DownloadThumbnailImageAsyncCommandOnExecuted, which
      // stores it on the captured display value.
      asyncCommand.OnCompleted<ISPResource>(DownloadThumbnailImageAsyncCommandOnExecuted, thumbnailImageResource);
    }

    private void DownloadThumbnailImageAsyncCommandOnExecuted(ISPResource thumbnailImageResource)
    {
      if (displayValue != null)
      {
        displayValue.ThumbnailImageResource = thumbnailImageResource;
      }
    }

    /// <summary>
    /// Empty handler: a failed download leaves ThumbnailImageResource null, so the next ShowFlyout
    /// tries again.
    /// </summary>
    private void DownloadThumbnailImageAsyncCommandOnError(Exception error)
    {
    }

    public Command OpenInBravaViewerCommand { get; private set; }

    public void OpenInBravaViewerCommandExecute(object param)
    {
      try
      {
        BravaFieldCellDisplayValue displayValue = DataContext as BravaFieldCellDisplayValue;

        if (displayValue != null && !string.IsNullOrWhiteSpace(displayValue.ViewerUrl))
        {
          // Starts a process from the viewer URL. Any exception is swallowed by the empty catch,
          // so nothing is reported.
          Process process = new Process() { EnableRaisingEvents = false };
          process.StartInfo = new ProcessStartInfo(displayValue.ViewerUrl);
          process.Start();
        }
      }
      catch
      {
      }
    }
  }
}
