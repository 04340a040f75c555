/*
 * Shows the display form of the first selected item of a list view inside an embedded host, and
 * checks that item against the server when the hosted page is closed. The pane's DataContext,
 * taken as a ViewViewModel, becomes ParentView, and the pane follows that view's selection to set
 * CurrentItem. Setting a new CurrentItem navigates the host to the item's view form, or resets the
 * host when there is no item. On PageClosed an async command loads only the item's ID and Modified
 * fields; a change reloads the parent view's items, otherwise CurrentItem is cleared.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using DALTETEC.GARSALIX.Infrastructure.Composition;
using DALTETEC.GARSALIX.Infrastructure.Logging;
using DALTETEC.GARSALIX.Infrastructure.MVVM;
using DALTETEC.GARSALIX.SharePoint.Client;
using DALTETEC.GARSALIX.SharePoint.Client.Models;
using DALTETEC.GARSALIX.SharePointExplorer.List.Features.DialogPages;
using DALTETEC.GARSALIX.SharePointExplorer.List.Features.Forms;
using DALTETEC.GARSALIX.SharePointExplorer.List.ViewModels;

namespace DALTETEC.GARSALIX.SharePointExplorer.List.Features.EmailPreview.Views
{
    public partial class FormPreviewPane : UserControl, INotifyPropertyChanged
    {
        public FormPreviewPane()
        {
            InitializeComponent();

            // Loaded and DataContextChanged both call SetParentView, and its equality check keeps
            // the selection handler from being attached twice to the same view.
            Loaded += new RoutedEventHandler(FormPreviewPane_Loaded);
            DataContextChanged += new DependencyPropertyChangedEventHandler(FormPreviewPane_DataContextChanged);
            Unloaded += new RoutedEventHandler(FormPreviewPane_Unloaded);

            CheckItemChangesAsyncCommand = new AsyncCommand(CheckItemChangesAsyncCommandExecute, CheckItemChangesAsyncCommandCanExecute, CheckItemChangesAsyncCommandOnError);
        }



        public event PropertyChangedEventHandler PropertyChanged;

        public ViewViewModel ParentView { get; private set; }

        private ItemViewModel currentItem;
        public ItemViewModel CurrentItem
        {
            get { return currentItem; }
            // Navigation runs only when the reference changes, but the visibility of the host and
            // message parts is recomputed on every set, even when the same item is set again.
            set
            {
                if (currentItem != value)
                {
                    currentItem = value;
                    NotifyPropertyChanged("CurrentItem");
                    OnCurrentItemChanged();
                }

                if (CurrentItem != null)
                {
                    ISPItem spItem = CurrentItem.SPItem; // force SPItem loading
                }

                if (this.PART_Message != null)
                {
                    // The host is shown only when there is an item with an SPItem; a null item, or
                    // an item whose SPItem is null, shows the message part instead.
                    if (CurrentItem != null && CurrentItem.SPItem != null)
                    {
                        this.PART_Message.Visibility = System.Windows.Visibility.Collapsed;
                        this.PART_HOST.Visibility = System.Windows.Visibility.Visible;
                    }
                    else
                    {
                        this.PART_HOST.Visibility = System.Windows.Visibility.Collapsed;
                        this.PART_Message.Visibility = System.Windows.Visibility.Visible;
                    }
                }
            }
        }



        public AsyncCommand CheckItemChangesAsyncCommand { get; private set; }
        /// <summary>
        /// Execute also reads ParentView.List and CurrentItem.SPItem.Id, so ParentView and the
        /// item's SPItem must be set whenever this returns true.
        /// </summary>
        private bool CheckItemChangesAsyncCommandCanExecute(object param)
        {
            return CurrentItem != null;
        }
        private void CheckItemChangesAsyncCommandExecute(object param)
        {
            // Only the ID and Modified fields are requested, which is all the comparison needs;
            // the load uses the list's cancellation token, and its result is passed to
            // CheckItemChangesAsyncCommandOnExecuted on completion.
            CheckItemChangesAsyncCommand.OnCompleted<ISPItem>(CheckItemChangesAsyncCommandOnExecuted,
                ParentView.List.SPListService.LoadItemById(
                                ParentView.List.SPList,
                                CurrentItem.SPItem.Id,
                                new SPFieldCollection() { 
                                    ParentView.List.SPList.Fields["ID"],
                                    ParentView.List.SPList.Fields["Modified"]
                                },
                                ParentView.List.CancellationTokenSource.Token)
                        );
        }
        /// <summary>
        /// A null result counts as a change, meaning the item was not returned. Modified values are
        /// compared as text, ignoring case; if either value is null, that comparison is skipped and
        /// only CheckedOut decides.
        /// </summary>
        private void CheckItemChangesAsyncCommandOnExecuted(ISPItem latestSPItem)
        {
            try
            {
                bool itemChanged = false;
                if (CurrentItem != null)
                {
                    if (latestSPItem == null)
                    {
                        itemChanged = true;
                    }

                    ISPItem spItem = CurrentItem.SPItem;
                    // The fields are compared only when both items exist and their Ids match; a
                    // non-null result with a different Id leaves itemChanged false.
                    if (spItem != null && latestSPItem != null && spItem.Id == latestSPItem.Id)
                    {
                        object modified1 = spItem["Modified"];
                        object modified2 = latestSPItem["Modified"];
                        // Check Modified differences
                        if (modified1 != null && modified2 != null &&
                            !modified1.ToString().Equals(modified2.ToString(), StringComparison.OrdinalIgnoreCase))
                        {
                            itemChanged = true;
                        }

                        // Check CheckedOut differences
                        if (spItem.CheckedOut != latestSPItem.CheckedOut)
                        {
                            itemChanged = true;
                        }
                    }
                }


                // When nothing changed, setting CurrentItem to null resets the host through
                // OnCurrentItemChanged.
                if (itemChanged)
                {
                    // Reload the items
                    ReloadParentViewItems();
                }
                else
                {
                    // No change found
                    CurrentItem = null;
                }
            }
            catch (Exception ex)
            {
                Logger.Current.Log(ex);
            }
        }
        /// <summary>
        /// A failed check is logged as a warning and treated like a change, so the parent view is
        /// reloaded anyway.
        /// </summary>
        private void CheckItemChangesAsyncCommandOnError(Exception error)
        {
            Logger.Current.Log(error.ToString(), Category.Warn, Priority.Medium);

            ReloadParentViewItems();
        }




        /// <summary>
        /// The old view's Selection handler is removed before switching. The handler is then run
        /// once, so CurrentItem matches the new view's selection at once, and only after that is it
        /// subscribed. Passing the current view does nothing.
        /// </summary>
        private void SetParentView(ViewViewModel newView)
        {
            if (ParentView != newView)
            {
                if (ParentView != null)
                {
                    // Removing with a new delegate instance works because delegates are equal when
                    // their target and method match.
                    ParentView.Selection.CollectionChanged -= new EventHandler(ParentView_Selection_CollectionChanged);
                }

                ParentView = newView;

                if (ParentView != null)
                {
                    ParentView_Selection_CollectionChanged(ParentView, EventArgs.Empty);
                    ParentView.Selection.CollectionChanged += new EventHandler(ParentView_Selection_CollectionChanged);
                }
            }
        }

        private void NotifyPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// The form URL is built from the item's own view list, not from ParentView, and isdlg=1 is
        /// appended before navigating the host.
        /// </summary>
        private void OnCurrentItemChanged()
        {
            if (CurrentItem != null)
            {
                FormInfo formInfo = new FormInfo(CurrentItem.View.List.SPList, FormType.View, CurrentItem.SPItem.Id);

                DialogPageInfo dialogPageInfo = new DialogPageInfo()
                {
                    Url = formInfo.BuildUrl() + "&isdlg=1",
                    SPList = CurrentItem.View.List.SPList
                };

                this.PART_HOST.Navigate(dialogPageInfo);
            }
            else
            {
                this.PART_HOST.Reset();
            }
        }

        /// <summary>
        /// The reload runs only if LoadItemsCommand can execute, and items are cleared and IsBusy
        /// set before the load starts. The navigation change notice is sent whenever ParentView is
        /// set, even if no reload ran.
        /// </summary>
        private void ReloadParentViewItems()
        {
            try
            {
                if (ParentView != null)
                {
                    // Reload ParentView items
                    if (ParentView.LoadItemsCommand.CanExecute(null))
                    {
                        ParentView.Clear(true, true, false, false, false, false, false);
                        ParentView.IsBusy = true;
                        ParentView.LoadItemsCommand.Execute(null);
                    }

                    // Reload Navigation MenuItems, since they may become read-only or unavailable.
                    ServiceLocator.Current.GetInstance<DALTETEC.GARSALIX.SharePointExplorer.Navigation.INavigationChangeNotificationService>()
                                    .NotifyChange(ParentView.List.Navigation);
                }
            }
            catch (Exception ex)
            {
                Logger.Current.Log(ex);
            }
        }



        private void FormPreviewPane_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            SetParentView(this.DataContext as ViewViewModel);
        }
        private void FormPreviewPane_Loaded(object sender, RoutedEventArgs e)
        {
            SetParentView(this.DataContext as ViewViewModel);
            // PageClosed is attached on Loaded and detached on Unloaded, so each load and unload
            // pair keeps a single subscription.
            this.PART_HOST.PageClosed += new RoutedEventHandler(PART_HOST_PageClosed);
        }
        private void FormPreviewPane_Unloaded(object sender, RoutedEventArgs e)
        {
            // Passing null detaches the selection handler from the current view.
            SetParentView(null);
            this.PART_HOST.PageClosed -= new RoutedEventHandler(PART_HOST_PageClosed);
        }

        /// <summary>
        /// Only the first selected item is previewed. If its Id matches the current item's Id,
        /// ignoring case, the existing object is kept so the host is not navigated again. Otherwise
        /// the context is used if it is an ItemViewModel, or null if not; an empty selection clears
        /// CurrentItem.
        /// </summary>
        private void ParentView_Selection_CollectionChanged(object sender, EventArgs e)
        {
            try
            {
                ItemViewModel item = null;

                IList<IItemContext> selectedItems = ParentView.GetSelectedItems();
                if (selectedItems.Count > 0)
                {
                    IItemContext itemContext = selectedItems[0];
                    if (itemContext != null)
                    {
                        if (CurrentItem != null && CurrentItem.SPItem.Id.Equals(itemContext.SPItem.Id, StringComparison.OrdinalIgnoreCase))
                        {
                            // Keep current item instead
                            item = CurrentItem;
                        }
                        else
                        {
                            item = itemContext as ItemViewModel;
                        }
                    }
                }

                CurrentItem = item;
            }
            catch (Exception ex)
            {
                Logger.Current.Log(ex);
            }
        }

        private void PART_HOST_PageClosed(object sender, RoutedEventArgs e)
        {
            // Closing the hosted page starts the server check, but only when there is a current
            // item.
            if (CheckItemChangesAsyncCommand.CanExecute(null))
            {
                CheckItemChangesAsyncCommand.Execute(null);
            }
        }
    }
}
