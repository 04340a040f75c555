/*
 * Runs a versioning session one item at a time. LoadCommand takes the VersioningSessionViewModel;
 * if the session has no items, they are first loaded through its versioning service.
 * PerformVersioningCommand then sets up the progress range and starts the check-in, check-out or
 * discard command chosen by the session's mode. Each of those async commands handles
 * Session.CurrentItem; on success it advances to the next item, adds one to the progress value and
 * runs itself again, until no item is left and the dialog closes. A failed item or an error sets
 * HasError and switches the dialog to the issue resolver view.
 */
using System;
using DALTETEC.GARSALIX.SharePoint.Client;
using DALTETEC.GARSALIX.Infrastructure.MVVM;
using DALTETEC.GARSALIX.Infrastructure.Logging;
using DALTETEC.GARSALIX.Infrastructure.Threading;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
namespace DALTETEC.GARSALIX.SharePointExplorer.List.Features.Versioning.ViewModels.Progress
{
    public class ProgressViewModel : ViewModel
    {
        /// <summary>
        /// Backing field for Session, set by LoadCommand and read by every other command. Only
        /// LoadCommand and the load and check-out CanExecute methods check it for null.
        /// </summary>
        private VersioningSessionViewModel session;

        /// <summary>
        /// LoadCommand is created here along with the five exposed commands. The async commands
        /// also take an error handler, and each of those handlers ends in the issue resolver view.
        /// </summary>
        public ProgressViewModel()
        {
            this.LoadCommand = new Command(this.LoadCommandExecute, this.LoadCommandCanExecute);
            this.LoadItemsAsyncCommand = new AsyncCommand(this.LoadItemsAsyncCommandExcute, this.LoadItemsAsyncCommandCanExecute, this.LoadItemsAsyncCommandOnError);
            this.PerformVersioningCommand = new Command(this.PerformVersioningCommandExecute, this.PerformVersioningCommandCanExecute);
            this.CheckInAsyncCommand = new AsyncCommand(this.CheckInAsyncCommandExecute, this.CheckInAsyncCommandCanExecute, this.CheckInAsyncCommandOnError);
            this.CheckOutAsyncCommand = new AsyncCommand(this.CheckOutAsyncCommandExecute, this.CheckOutAsyncCommandCanExecute, this.CheckOutAsyncCommandOnError);
            this.DiscardCheckOutAsyncCommand = new AsyncCommand(this.DiscardCheckOutAsyncCommandExecute, this.DiscardCheckOutAsyncCommandCanExecute, this.CheckOutAsyncCommandOnError);
        }

        public VersioningSessionViewModel Session
        {
            get { return this.session; }
            // Raises the change notification only when a different instance is assigned.
            set
            {
                if (this.session != value)
                {
                    this.session = value;
                    this.NotifyPropertyChanged("Session");
                }
            }
        }

        public AsyncCommand LoadItemsAsyncCommand { get; private set; }

        public Command PerformVersioningCommand { get; private set; }

        public AsyncCommand CheckInAsyncCommand { get; private set; }

        public AsyncCommand CheckOutAsyncCommand { get; private set; }

        public AsyncCommand DiscardCheckOutAsyncCommand { get; private set; }

        #region LoadCommand

        private bool LoadCommandCanExecute(object param)
        {
            return true;
        }

        /// <summary>
        /// The parameter is the session to run; anything else sets Session to null and nothing
        /// further happens. A session that already holds items goes straight to versioning;
        /// otherwise its items are loaded first. A null item list and an empty one both count as
        /// having no items.
        /// </summary>
        private void LoadCommandExecute(object param)
        {
            try
            {
                this.Session = param as VersioningSessionViewModel;

                if (this.Session != null)
                {
                    if (this.Session.Items != null && this.Session.Items.Count > 0)
                    {
                        if (this.PerformVersioningCommand.CanExecute(null))
                        {
                            this.PerformVersioningCommand.Execute(null);
                        }
                    }
                    else if (this.LoadItemsAsyncCommand.CanExecute(null))
                    {
                        this.LoadItemsAsyncCommand.Execute(null);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Current.Log(ex.ToString(), Category.Debug, Priority.Highest);
            }
        }

        #endregion LoadCommand

        #region LoadItemsAsyncCommand

        private bool LoadItemsAsyncCommandCanExecute(object param)
        {
            return this.Session != null;
        }

        /// <summary>
        /// Starts LoadItems with the session's context and cancellation token. It hands the pending
        /// result to OnCompleted, together with LoadItemsAsyncCommandOnExecuted as the
        /// continuation.
        /// </summary>
        private void LoadItemsAsyncCommandExcute(object param)
        {
            this.LoadItemsAsyncCommand.OnCompleted(
                this.LoadItemsAsyncCommandOnExecuted,
                this.Session.VersioningService.LoadItems(this.Session.VersioningContext, this.Session.CancellationTokenSource.Token));
        }

        /// <summary>
        /// Stores the loaded items unless the result is null, in which case any existing items are
        /// kept. With at least one item, the item chosen by GetNextItem(null, 0) becomes
        /// CurrentItem and versioning starts. With none, the dialog is closed at once with argument
        /// true, without the delay used when a run finishes.
        /// </summary>
        private void LoadItemsAsyncCommandOnExecuted(IVersioningItemCollection versioningItems)
        {
            try
            {
                if (versioningItems != null)
                {
                    this.Session.CreateItems(versioningItems);
                }

                if (this.Session.Items != null && this.Session.Items.Count > 0)
                {
                    this.Session.CurrentItem = this.Session.GetNextItem(null, 0);

                    if (this.PerformVersioningCommand.CanExecute(null))
                    {
                        this.PerformVersioningCommand.Execute(null);
                    }
                }
                else
                {
                    if (this.Session.Dialog.CloseCommand.CanExecute(true))
                    {
                        this.Session.Dialog.CloseCommand.Execute(true);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Current.Log(ex.ToString(), Category.Debug, Priority.Highest);
            }
        }

        private void LoadItemsAsyncCommandOnError(Exception error)
        {
            // A non-null error is logged. The issue resolver is shown afterwards even when error
            // is null.
            if (error != null)
            {
                Logger.Current.Log(error.ToString(), Category.Debug, Priority.Highest);
            }

            // Items are loaded from SharePoint for a check-in: its error path shows the issue resolver
            this.CheckInAsyncCommandOnError(error);
        }

        #endregion LoadItemsAsyncCommand

        #region PerformVersioningCommand

        private bool PerformVersioningCommandCanExecute(object param)
        {
            return true;
        }

        /// <summary>
        /// Prepares progress for the whole run and dispatches on VersioningContext.Mode; a mode
        /// outside the three cases does nothing. Example: with 5 items and CurrentItem at index 2,
        /// the range becomes 0..5 and the value becomes 2, and each successful item adds 1 until
        /// the value reaches 5. With no CurrentItem, the value is left as it was.
        /// </summary>
        private void PerformVersioningCommandExecute(object param)
        {
            try
            {
                // HasError is cleared here; only a failed item or an error sets it again.
                this.Session.HasError = false;
                this.Session.ProgressMinimum = 0;
                this.Session.ProgressMaximum = this.Session.Items.Count;

                if (this.Session.CurrentItem != null)
                {
                    this.Session.ProgressValue = this.Session.Items.IndexOf(this.Session.CurrentItem);
                }

                this.Session.HasLoadedItems = true;

                switch (this.Session.VersioningContext.Mode)
                {
                    case VersioningMode.CheckIn:

                        // A check-in needs a source item. Without one, the comments editor view is
                        // shown first and no check-in starts from here.
                        if (this.Session.CheckInSourceItem != null)
                        {
                            if (this.CheckInAsyncCommand.CanExecute(null))
                            {
                                this.CheckInAsyncCommand.Execute(null);
                            }
                        }
                        else
                        {
                            if (this.Session.Dialog.ShowViewCommand.CanExecute(ViewNames.CommentsEditorView))
                            {
                                this.Session.Dialog.ShowViewCommand.Execute(ViewNames.CommentsEditorView);
                            }
                        }

                        break;
                    case VersioningMode.CheckOut:
                        if (this.CheckOutAsyncCommand.CanExecute(null))
                        {
                            this.CheckOutAsyncCommand.Execute(null);
                        }

                        break;
                    case VersioningMode.DiscardCheckOut:
                        if (this.DiscardCheckOutAsyncCommand.CanExecute(null))
                        {
                            this.DiscardCheckOutAsyncCommand.Execute(null);
                        }

                        break;
                }
            }
            catch (Exception ex)
            {
                Logger.Current.Log(ex.ToString(), Category.Debug, Priority.Highest);
            }
        }

        #endregion PerformVersioningCommand

        #region CheckInAsyncCommand        

        private bool CheckInAsyncCommandCanExecute(object param)
        {
            return true;
        }

        /// <summary>
        /// Reads CurrentItem and CheckInSourceItem without null checks, and CanExecute always
        /// returns true. The first run starts only once CheckInSourceItem is set, and the chained
        /// runs happen only while CurrentItem is non-null. Every item is checked in against the
        /// same CheckInSourceItem.
        /// </summary>
        private void CheckInAsyncCommandExecute(object param)
        {
            var versioningItem = this.Session.CurrentItem.VersioningItem;

            this.CheckInAsyncCommand.OnCompleted(
                this.CheckInAsyncCommandOnExecuted,
                versioningItem,
                this.Session.VersioningService.CheckIn(this.Session.VersioningContext, versioningItem, this.Session.CheckInSourceItem.VersioningItem,
                this.Session.CancellationTokenSource.Token));
        }

        /// <summary>
        /// Continuation for one item. A true result advances: SelectNextItem moves CurrentItem,
        /// progress rises by one, and the command runs again for the new item, so items are
        /// processed strictly one after another. A null CurrentItem ends the run with a delayed
        /// close. A false result stops the chain and shows the issue resolver; HasError is set only
        /// if that view can be shown.
        /// </summary>
        private void CheckInAsyncCommandOnExecuted(IVersioningItem versioningItem, bool checkedIn)
        {
            try
            {
                if (checkedIn)
                {
                    this.Session.SelectNextItem();
                    this.Session.ProgressValue += 1;

                    if (this.Session.CurrentItem != null)
                    {
                        if (this.CheckInAsyncCommand.CanExecute(null))
                        {
                            this.CheckInAsyncCommand.Execute(null);
                        }
                    }
                    else
                    {
                        this.CloseDialogWithDelay();
                    }
                }
                else
                {
                    if (this.Session.Dialog.ShowViewCommand.CanExecute(ViewNames.IssueResolverView))
                    {
                        this.Session.HasError = true;
                        this.Session.Dialog.ShowViewCommand.Execute(ViewNames.IssueResolverView);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Current.Log(ex.ToString(), Category.Debug, Priority.Highest);
            }
        }

        /// <summary>
        /// Shared error path for check-in and for item loading. It never advances CurrentItem or
        /// progress, and an exception while switching views is only logged.
        /// </summary>
        private void CheckInAsyncCommandOnError(Exception error)
        {
            try
            {
                if (this.Session.Dialog.ShowViewCommand.CanExecute(ViewNames.IssueResolverView))
                {
                    this.Session.HasError = true;
                    this.Session.Dialog.ShowViewCommand.Execute(ViewNames.IssueResolverView);
                }
            }
            catch (Exception ex)
            {
                Logger.Current.Log(ex.ToString(), Category.Debug, Priority.Highest);
            }
        }        

        #endregion CheckInAsyncCommand

        #region CheckOutAsyncCommand

        /// <summary>
        /// Unlike the check-in and discard commands, check-out refuses to run without a Session and
        /// a CurrentItem, so an empty or finished session leaves the chain idle instead of
        /// throwing.
        /// </summary>
        private bool CheckOutAsyncCommandCanExecute(object param)
        {
            return this.Session != null && this.Session.CurrentItem != null;
        }

        /// <summary>
        /// Same pattern as check-in but without a source item: the current item is checked out, and
        /// the result goes to CheckOutAsyncCommandOnExecuted together with that item.
        /// </summary>
        private void CheckOutAsyncCommandExecute(object param)
        {
            var versioningItem = this.Session.CurrentItem.VersioningItem;

            this.CheckOutAsyncCommand.OnCompleted(
                this.CheckOutAsyncCommandOnExecuted,
                versioningItem,
                this.Session.VersioningService.CheckOut(this.Session.VersioningContext, versioningItem, this.Session.CancellationTokenSource.Token));
        }

        /// <summary>
        /// Mirrors the check-in continuation. Success advances and runs again until no item
        /// remains, then closes after a delay. Failure shows the issue resolver and leaves
        /// CurrentItem on the item that failed.
        /// </summary>
        private void CheckOutAsyncCommandOnExecuted(IVersioningItem versioningItem, bool checkedOut)
        {
            try
            {
                if (checkedOut)
                {
                    this.Session.SelectNextItem();
                    this.Session.ProgressValue += 1;

                    if (this.Session.CurrentItem != null)
                    {
                        if (this.CheckOutAsyncCommand.CanExecute(null))
                        {
                            this.CheckOutAsyncCommand.Execute(null);
                        }
                    }
                    else
                    {
                        this.CloseDialogWithDelay();
                    }
                }
                else
                {
                    if (this.Session.Dialog.ShowViewCommand.CanExecute(ViewNames.IssueResolverView))
                    {
                        this.Session.HasError = true;
                        this.Session.Dialog.ShowViewCommand.Execute(ViewNames.IssueResolverView);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Current.Log(ex.ToString(), Category.Debug, Priority.Highest);
            }
        }

        /// <summary>
        /// Error path for check-out. Nothing advances; HasError is set and the issue resolver is
        /// shown when the dialog allows it, and exceptions while switching views are only logged.
        /// </summary>
        private void CheckOutAsyncCommandOnError(Exception error)
        {
            try
            {
                if (this.Session.Dialog.ShowViewCommand.CanExecute(ViewNames.IssueResolverView))
                {
                    this.Session.HasError = true;
                    this.Session.Dialog.ShowViewCommand.Execute(ViewNames.IssueResolverView);
                }
            }
            catch (Exception ex)
            {
                Logger.Current.Log(ex.ToString(), Category.Debug, Priority.Highest);
            }
        }

        #endregion CheckOutAsyncCommand

        #region DiscardCheckOutAsyncCommand

        private bool DiscardCheckOutAsyncCommandCanExecute(object param)
        {
            return true;
        }

        /// <summary>
        /// Discards the check-out of the current item, which must be non-null because CanExecute
        /// always returns true. The result goes to DiscardCheckOutAsyncCommandOnExecuted.
        /// </summary>
        private void DiscardCheckOutAsyncCommandExecute(object param)
        {
            var versioningItem = this.Session.CurrentItem.VersioningItem;

            this.DiscardCheckOutAsyncCommand.OnCompleted(
                this.DiscardCheckOutAsyncCommandOnExecuted,
                versioningItem,
                this.Session.VersioningService.DiscardCheckOut(this.Session.VersioningContext, versioningItem, this.Session.CancellationTokenSource.Token));
        }

        /// <summary>
        /// Same advance-or-stop logic as the other continuations. A true result moves to the next
        /// item and repeats, passing the last item triggers the delayed close, and false switches
        /// to the issue resolver.
        /// </summary>
        private void DiscardCheckOutAsyncCommandOnExecuted(IVersioningItem versioningItem, bool discardedCheckOut)
        {
            try
            {
                if (discardedCheckOut)
                {
                    this.Session.SelectNextItem();
                    this.Session.ProgressValue += 1;

                    if (this.Session.CurrentItem != null)
                    {
                        if (this.DiscardCheckOutAsyncCommand.CanExecute(null))
                        {
                            this.DiscardCheckOutAsyncCommand.Execute(null);
                        }
                    }
                    else
                    {
                        this.CloseDialogWithDelay();
                    }
                }
                else
                {
                    if (this.Session.Dialog.ShowViewCommand.CanExecute(ViewNames.IssueResolverView))
                    {
                        this.Session.HasError = true;
                        this.Session.Dialog.ShowViewCommand.Execute(ViewNames.IssueResolverView);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Current.Log(ex.ToString(), Category.Debug, Priority.Highest);
            }
        }

        private void DiscardCheckOutAsyncCommandOnError(Exception error)
        {
            try
            {
                if (this.Session.Dialog.ShowViewCommand.CanExecute(ViewNames.IssueResolverView))
                {
                    this.Session.HasError = true;
                    this.Session.Dialog.ShowViewCommand.Execute(ViewNames.IssueResolverView);
                }
            }
            catch (Exception ex)
            {
                Logger.Current.Log(ex.ToString(), Category.Debug, Priority.Highest);
            }
        }
        #endregion DiscardCheckOutAsyncCommand

        /// <summary>
        /// Runs after the last item succeeds. It closes the dialog through its CloseCommand with
        /// argument true after 100 ms, and any exception inside the delayed action is swallowed
        /// without logging.
        /// </summary>
        private void CloseDialogWithDelay()
        {
            TimedAction.ExecuteWithDelay(() =>
            {
                try
                {
                    if (this.Session.Dialog.CloseCommand.CanExecute(true))
                    {
                        this.Session.Dialog.CloseCommand.Execute(true);
                    }
                }
                catch
                { }
                
            }, TimeSpan.FromMilliseconds(100));
        }
    }
}
