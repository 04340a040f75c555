/*
 * Deletes the list items selected in a ListViewModel one at a time, inside a dialog. Load captures
 * the list, a new cancellation source and the selection, and makes the first selected item
 * current. Confirm starts the async delete command. Each successful delete increments
 * DeletedItemsCount and chains to the next item through MoveToNextItem. A failure becomes
 * CurrentIssue, and the user then either skips that item or retries it. Cancel and the command's
 * cancel handler close the dialog through Close, which also reloads the list when anything was
 * deleted.
 */
using System;
using System.Threading;
using DALTETEC.GARSALIX.Infrastructure.Logging;
using DALTETEC.GARSALIX.Infrastructure.MVVM;
using DALTETEC.GARSALIX.SharePoint.Client;
using DALTETEC.GARSALIX.SharePointExplorer.List.Features.Delete.Models;
using DALTETEC.GARSALIX.SharePointExplorer.List.ViewModels;

namespace DALTETEC.GARSALIX.SharePointExplorer.List.Features.Delete.ViewModels
{
    /// <summary>
    /// The delete dialog: once the user confirms, deletes the items selected in the list one after the other; an item
    /// that fails shows an issue the user ignores or tries again. The list is reloaded when the dialog closes after deleting.
    /// </summary>
    public class DeleteDialogViewModel : ViewModel
    {
        /// <summary>
        /// Items and ItemsCount stay in step because the Items setter recomputes the count.
        /// </summary>
        private IDeleteItemCollection items;
        private IDeleteItem currentItem;
        private IDeleteItemIssue currentIssue;
        private int itemsCount;
        private int deletedItemsCount;
        private bool isConfirmed;

        public DeleteDialogViewModel(IDeleteService deleteService)
        {
            this.DeleteService = deleteService;

            this.LoadCommand = new Command(this.LoadCommandExecute, this.LoadCommandCanExecute);
            this.UnloadCommand = new Command(this.UnloadCommandExecute, this.UnloadCommandCanExecute);

            this.DeleteCommand = new AsyncCommand(
                this.DeleteCommandExecute,
                this.DeleteCommandCanExecute,
                this.DeleteCommandOnCancel,
                this.DeleteCommandOnError);

            this.ConfirmCommand = new Command(this.ConfirmCommandExecute, this.ConfirmCommandCanExecute);
            this.IgnoreIssueCommand = new Command(this.IgnoreIssueCommandExecute);
            this.CloseIssueAndTryAgainCommand = new Command(this.CloseIssueAndTryAgainCommandExecute);
            this.CancelCommand = new Command(this.CancelCommandExecute, this.CancelCommandCanExecute);
        }

        #region Properties

        public IDeleteService DeleteService { get; private set; }

        /// <summary>
        /// A new source is created on each load. Its token is checked before each delete and passed
        /// to the delete service.
        /// </summary>
        public CancellationTokenSource CancellationTokenSource { get; private set; }

        /// <summary>
        /// Gets the list whose selected items are deleted.
        /// </summary>
        public ListViewModel List { get; private set; }

        public IDeleteItemCollection Items
        {
            get { return this.items; }
            set
            {
                if (this.items != value)
                {
                    this.items = value;
                    this.NotifyPropertyChanged("Items");
                }

                // Runs even when the reference is unchanged, so ItemsCount is always recomputed. A
                // null collection gives 0.
                this.ItemsCount = this.items != null ? this.items.Count : 0;
            }
        }

        public IDeleteItem CurrentItem
        {
            get { return this.currentItem; }
            set
            {
                if (this.currentItem != value)
                {
                    this.currentItem = value;
                    this.NotifyPropertyChanged("CurrentItem");
                }
            }
        }

        public IDeleteItemIssue CurrentIssue
        {
            get { return this.currentIssue; }
            set
            {
                // No equality check here, so assigning null again still raises a change
                // notification.
                this.currentIssue = value;
                this.NotifyPropertyChanged("CurrentIssue");
            }
        }

        public int ItemsCount
        {
            get { return this.itemsCount; }
            set
            {
                if (this.itemsCount != value)
                {
                    this.itemsCount = value;
                    this.NotifyPropertyChanged("ItemsCount");
                }
            }
        }

        public int DeletedItemsCount
        {
            get { return this.deletedItemsCount; }
            set
            {
                if (this.deletedItemsCount != value)
                {
                    this.deletedItemsCount = value;
                    this.NotifyPropertyChanged("DeletedItemsCount");
                }
            }
        }

        /// <summary>
        /// Gets whether the user confirmed the deletion.
        /// </summary>
        public bool IsConfirmed
        {
            get { return this.isConfirmed; }
            private set
            {
                if (this.isConfirmed != value)
                {
                    this.isConfirmed = value;
                    this.NotifyPropertyChanged("IsConfirmed");
                }
            }
        }

        public Command ConfirmCommand { get; private set; }
        public AsyncCommand DeleteCommand { get; private set; }
        public Command IgnoreIssueCommand { get; private set; }
        public Command CloseIssueAndTryAgainCommand { get; private set; }
        public Command CancelCommand { get; private set; }

        #endregion Properties

        #region Load / Unload

        private bool LoadCommandCanExecute(object param)
        {
            return true;
        }

        /// <summary>
        /// Takes the selected items of the list given as parameter; they are deleted once the user confirms.
        /// </summary>
        private void LoadCommandExecute(object param)
        {
            try
            {
                this.List = param as ListViewModel;
                // Returning here skips creating CancellationTokenSource. DeleteCommandExecute
                // reads its Token, so deleting needs a load that got past this check.
                if (this.List == null || this.List.SelectedView == null)
                {
                    return;
                }

                // A new source per load, so a cancellation from an earlier session does not carry
                // over.
                this.CancellationTokenSource = new CancellationTokenSource();
                this.Items = new DeleteItemCollection(this.List.SelectedView.GetSelectedSPItems());
                this.DeletedItemsCount = 0;
                this.IsConfirmed = false;

                // Deleting starts from the first selected item. With an empty selection,
                // CurrentItem is not set here.
                if (this.Items.Count > 0)
                {
                    this.CurrentItem = this.Items[0];
                }
            }
            catch (Exception ex)
            {
                Logger.Current.Log(ex.ToString(), Category.Exception, Priority.High);
            }
        }

        private bool UnloadCommandCanExecute(object param)
        {
            return true;
        }

        /// <summary>
        /// Cancels the token when the dialog unloads, but does not call Close.
        /// </summary>
        private void UnloadCommandExecute(object param)
        {
            if (this.CancellationTokenSource != null)
            {
                this.CancellationTokenSource.Cancel();
            }
        }

        #endregion Load / Unload

        #region Delete

        /// <summary>
        /// Confirming is allowed once per load, and only while a delete could start, meaning a
        /// current item and a list are present.
        /// </summary>
        private bool ConfirmCommandCanExecute(object param)
        {
            return !this.IsConfirmed && this.DeleteCommand.CanExecute(null);
        }

        /// <summary>
        /// Starts deleting the items, as the user confirmed.
        /// </summary>
        private void ConfirmCommandExecute(object param)
        {
            this.IsConfirmed = true;
            this.DeleteCommand.Execute(null);
        }

        private bool DeleteCommandCanExecute(object param)
        {
            return this.CurrentItem != null && this.List != null;
        }

        private void DeleteCommandExecute(object param)
        {
            // The token is checked before the service call, so a cancelled dialog does not start
            // deleting another item.
            AsyncCommand asyncCommand = this.DeleteCommand;
            CancellationToken cancellationToken = this.CancellationTokenSource.Token;

            cancellationToken.ThrowIfCancellationRequested();

            this.DeleteService.DeleteItem(this.List.SPList, this.CurrentItem, cancellationToken);

            // Reached only if DeleteItem returned normally, so DeleteCommandOnExecuted is hooked
            // up only for an item whose delete call succeeded.
            asyncCommand.OnCompleted(this.DeleteCommandOnExecuted);
        }

        /// <summary>
        /// Counts the item and moves on. The deletes therefore run as a chain of command
        /// executions, not as a loop.
        /// </summary>
        private void DeleteCommandOnExecuted()
        {
            this.DeletedItemsCount++;
            this.MoveToNextItem();
        }

        /// <summary>
        /// Registered as the AsyncCommand's error handler. It records the current item and its
        /// error as CurrentIssue. Nothing advances the chain until IgnoreIssue or
        /// CloseIssueAndTryAgain runs.
        /// </summary>
        private void DeleteCommandOnError(Exception error)
        {
            Logger.Current.Log(error.ToString(), Category.Exception, Priority.Medium);
            this.CurrentIssue = new DeleteItemIssue(this.CurrentItem, error);
        }

        /// <summary>
        /// Registered as the cancel handler. Close reloads the list only if at least one item was
        /// already deleted.
        /// </summary>
        private void DeleteCommandOnCancel()
        {
            this.Close();
        }

        /// <summary>
        /// Skips the failed item: it is not counted, and the chain resumes with the item after it.
        /// </summary>
        private void IgnoreIssueCommandExecute(object param)
        {
            this.CurrentIssue = null;
            this.MoveToNextItem();
        }

        /// <summary>
        /// Retries the same CurrentItem, because MoveToNextItem is not called.
        /// </summary>
        private void CloseIssueAndTryAgainCommandExecute(object param)
        {
            this.CurrentIssue = null;

            if (this.DeleteCommand.CanExecute(null))
            {
                this.DeleteCommand.Execute(null);
            }
        }

        private bool CancelCommandCanExecute(object param)
        {
            return true;
        }

        /// <summary>
        /// Cancels any running delete, then closes. Items deleted before the cancel still trigger a
        /// reload.
        /// </summary>
        private void CancelCommandExecute(object param)
        {
            if (this.CancellationTokenSource != null)
            {
                this.CancellationTokenSource.Cancel();
            }

            this.Close();
        }

        #endregion Delete

        #region Helper methods

        /// <summary>
        /// A null result from GetNext is treated as the end of the items. Example: with three
        /// selected items, where the second fails and is ignored, DeletedItemsCount ends at 2 and
        /// Close reloads the list.
        /// </summary>
        private void MoveToNextItem()
        {
            IDeleteItem nextItem = this.Items.GetNext(this.CurrentItem);

            if (nextItem != null)
            {
                this.CurrentItem = nextItem;

                if (this.DeleteCommand.CanExecute(null))
                {
                    this.DeleteCommand.Execute(null);
                }
            }
            else
            {
                // Clears the busy state inherited from ViewModel before the dialog closes.
                this.IsBusy = false;
                this.Close();
            }
        }

        /// <summary>
        /// Closes the dialog and reloads the list when anything was deleted.
        /// </summary>
        private void Close()
        {
            // Without a list there is neither a dialog to close nor a list to reload.
            if (this.List == null)
            {
                return;
            }

            if (this.List.CloseDialogCommand != null && this.List.CloseDialogCommand.CanExecute(null))
            {
                this.List.CloseDialogCommand.Execute(null);
            }

            // The reload runs after closing and only when DeletedItemsCount is positive. A dialog
            // cancelled before any delete therefore leaves the list untouched.
            if (this.DeletedItemsCount > 0 && this.List.ReloadCommand != null && this.List.ReloadCommand.CanExecute(null))
            {
                this.List.ReloadCommand.Execute(null);
            }
        }

        #endregion Helper methods
    }
}
