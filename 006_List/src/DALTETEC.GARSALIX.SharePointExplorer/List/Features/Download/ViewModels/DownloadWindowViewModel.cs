/*
 * Drives a download window that fetches a collection of list items one at a time and tracks
 * progress. CreateDownloadItems builds the collection, which sets DownloadItemsCount and, through
 * it, ProgressMaximum. LoadCommand then creates a new cancellation source, selects the first item
 * and starts DownloadCommand. Each finished download increments DownloadedItemsCount, which moves
 * ProgressValue, and chains DownloadCommand onto the next item; when none remain, the window
 * closes and DownloadCompletedAction receives the collection. A failed download sets CurrentIssue
 * and pauses the chain until the user ignores or retries it, and CancelCommand or UnloadCommand
 * cancel the shared token.
 */
using System;
using System.Collections.Generic;

using DALTETEC.GARSALIX.Infrastructure.MVVM;
using DALTETEC.GARSALIX.SharePointExplorer.List.Features.Download.Models;
using System.Threading;

namespace DALTETEC.GARSALIX.SharePointExplorer.List.Features.Download.ViewModels
{
    public class DownloadWindowViewModel : ViewModel
    {
        private IDownloadItemCollection items;
        private IDownloadItem currentItem;
        private IDownloadIssue currentIssue;
        private int progressMinimum;
        private int progressMaximum;
        private int progressValue;
        private int downloadItemsCount;
        private int downloadedItemsCount;

        public DownloadWindowViewModel(IDownloadService downloadService)
        {
            this.DownloadService = downloadService;

            this.LoadCommand = new Command(
                this.LoadCommandExecute,
                this.LoadCommandCanExecute);

            this.UnloadCommand = new Command(
                this.UnloadCommandExecute,
                this.UnloadCommandCanExecute);

            this.DownloadCommand = new AsyncCommand(
                this.DownloadCommandExecute,
                this.DownloadCommandCanExecute,
                    this.DownloadCommandOnCancel,
                this.DownloadCommandOnError);
            
            this.IgnoreIssueCommand = new Command(this.IgnoreIssueCommandExecute);
            this.CloseIssueAndTryAgainCommand = new Command(this.CloseIssueAndTryAgainCommandExecute);

            this.CancelCommand = new Command(
                this.CancelCommandExecute,
                this.CancelCommandCanExecute);
        }

        public IDownloadService DownloadService { get; private set; }

        public CancellationTokenSource CancellationTokenSource { get; private set; }

        /// <summary>
        /// Whenever a non-null collection is assigned, even the same one, its Count at that moment
        /// becomes DownloadItemsCount and so the progress maximum. Items added to the collection
        /// later are not counted.
        /// </summary>
        public IDownloadItemCollection Items
        {
            get { return this.items; }
            set
            {
                if (this.items != value)
                {
                    this.items = value;
                    this.NotifyPropertyChanged("Items");
                }

                if (this.items != null)
                {
                    this.DownloadItemsCount = this.items.Count;
                }
            }
        }

        public IDownloadItem CurrentItem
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

        /// <summary>
        /// Notifies on every assignment, even of the same value, so clearing an issue that is
        /// already null still raises the change.
        /// </summary>
        public IDownloadIssue CurrentIssue
        {
            get { return this.currentIssue; }
            set
            {
                this.currentIssue = value;
                this.NotifyPropertyChanged("CurrentIssue");
            }
        }

        public int ProgressMinimum
        {
            get { return this.progressMinimum; }
            set
            {
                if (this.progressMinimum != value)
                {
                    this.progressMinimum = value;
                    this.NotifyPropertyChanged("ProgressMinimum");
                }
            }
        }

        public int ProgressMaximum
        {
            get { return this.progressMaximum; }
            set
            {
                if (this.progressMaximum != value)
                {
                    this.progressMaximum = value;
                    this.NotifyPropertyChanged("ProgressMaximum");
                }
            }
        }

        public int ProgressValue
        {
            get { return this.progressValue; }
            set
            {
                if (this.progressValue != value)
                {
                    this.progressValue = value;
                    this.NotifyPropertyChanged("ProgressValue");
                }
            }
        }

        /// <summary>
        /// Copied into ProgressMaximum. With ProgressMinimum left at its default 0 and 5 items, the
        /// bar runs from 0 to 5.
        /// </summary>
        public int DownloadItemsCount
        {
            get { return this.downloadItemsCount; }
            set
            {
                if (this.downloadItemsCount != value)
                {
                    this.downloadItemsCount = value;
                    this.NotifyPropertyChanged("DownloadItemsCount");

                    this.ProgressMaximum = value;
                }
            }
        }

        /// <summary>
        /// Copied into ProgressValue, so after 2 of 5 downloads the bar stands at 2 of 5.
        /// </summary>
        public int DownloadedItemsCount
        {
            get { return this.downloadedItemsCount; }
            set
            {
                if (this.downloadedItemsCount != value)
                {
                    this.downloadedItemsCount = value;
                    this.NotifyPropertyChanged("DownloadedItemsCount");

                    this.ProgressValue = value;
                }
            }
        }

        public Action<IDownloadItemCollection> DownloadCompletedAction { get; set; }

        public AsyncCommand DownloadCommand { get; private set; }
        public Command IgnoreIssueCommand { get; private set; }
        public Command CloseIssueAndTryAgainCommand { get; private set; }
        public Command CancelCommand { get; set; }
        public Command CloseCommand { get; set; }

        private bool LoadCommandCanExecute(object param)
        {
            return true;
        }

        /// <summary>
        /// Items must be assigned before loading, since its Count is read without a null check.
        /// Each load replaces the cancellation source, so a token cancelled earlier does not block
        /// the new run. With an empty collection, CurrentItem stays null, DownloadCommand cannot
        /// execute and nothing starts.
        /// </summary>
        private void LoadCommandExecute(object param)
        {
            this.CancellationTokenSource = new CancellationTokenSource();

            if (this.Items.Count > 0)
            {
                this.CurrentItem = this.Items[0];
            }

            if (this.DownloadCommand.CanExecute(null))
            {
                this.DownloadCommand.Execute(null);
            }
        }

        private bool UnloadCommandCanExecute(object param)
        {
            return true;
        }

        private void UnloadCommandExecute(object param)
        {
            if (this.CancellationTokenSource != null)
            {
                this.CancellationTokenSource.Cancel();
            }
        }

        private bool DownloadCommandCanExecute(object param)
        {
            return this.CurrentItem != null;
        }

        /// <summary>
        /// The command, token and item are read into locals before the download. The token is
        /// checked first, so a cancel requested between items stops the chain. The completion
        /// callback is registered only after Download returns, so an exception from Download leaves
        /// the chain where it is.
        /// </summary>
        private void DownloadCommandExecute(object param)
        {
            AsyncCommand asyncCommand = this.DownloadCommand;

            CancellationToken cancellationToken = this.CancellationTokenSource.Token;

            IDownloadItem currentDownloadItem = this.CurrentItem;

            cancellationToken.ThrowIfCancellationRequested();

            this.DownloadService.Download(currentDownloadItem, cancellationToken);

            asyncCommand.OnCompleted(this.DownloadCommandOnExecuted);
        }

        /// <summary>
        /// Counts the finished item, then starts the next one. At the end it instead closes the
        /// window with true and hands the whole collection to DownloadCompletedAction.
        /// </summary>
        private void DownloadCommandOnExecuted()
        {
            this.DownloadedItemsCount++;

            IDownloadItem nextDownloadItem = this.Items.GetNext(this.CurrentItem);

            if (nextDownloadItem != null)
            {
                this.CurrentItem = nextDownloadItem;

                if (this.DownloadCommand.CanExecute(null))
                {
                    this.DownloadCommand.Execute(null);
                }
            }
            else
            {
                if (this.CloseCommand.CanExecute(true))
                {
                    this.CloseCommand.Execute(true);
                }

                if (this.DownloadCompletedAction != null)
                {
                    this.DownloadCompletedAction(this.Items);
                }
            }
        }

        /// <summary>
        /// Records the current item as an issue. The chain does not move on until
        /// IgnoreIssueCommand or CloseIssueAndTryAgainCommand runs.
        /// </summary>
        private void DownloadCommandOnError(Exception error)
        {
            this.CurrentIssue = new DownloadIssue(this.CurrentItem);
        }

        private void DownloadCommandOnCancel()
        {
            if (this.CloseCommand != null && this.CloseCommand.CanExecute(true))
            {
                this.CloseCommand.Execute(true);
            }
        }

        /// <summary>
        /// Counts the failed item as processed, so progress still reaches the maximum, and
        /// continues with the next item. At the end it clears IsBusy and closes with true but,
        /// unlike the normal completion path, does not call DownloadCompletedAction.
        /// </summary>
        private void IgnoreIssueCommandExecute(object param)
        {
            this.CurrentIssue = null;

            this.DownloadedItemsCount++;

            IDownloadItem nextDownloadItem = this.Items.GetNext(this.CurrentItem);

            if (nextDownloadItem != null)
            {
                this.CurrentItem = nextDownloadItem;

                if (this.DownloadCommand.CanExecute(null))
                {
                    this.DownloadCommand.Execute(null);
                }
            }
            else
            {
                this.IsBusy = false;
                if (this.CloseCommand.CanExecute(true))
                {
                    this.CloseCommand.Execute(true);
                }
            }
        }

        /// <summary>
        /// Leaves CurrentItem unchanged, so the same item is downloaded again.
        /// </summary>
        private void CloseIssueAndTryAgainCommandExecute(object param)
        {
            this.CurrentIssue = null;

            if (this.DownloadCommand.CanExecute(null))
            {
                this.DownloadCommand.Execute(null);
            }
        }

        private bool CancelCommandCanExecute(object param)
        {
            return true;
        }

        /// <summary>
        /// Cancels the shared token before closing, so a download still using it can stop. This
        /// close passes null, where the completion paths pass true.
        /// </summary>
        private void CancelCommandExecute(object param)
        {
            if (this.CancellationTokenSource != null)
            {
                this.CancellationTokenSource.Cancel();
            }

            if (this.CloseCommand.CanExecute(null))
            {
                this.CloseCommand.Execute(null);
            }
        }

        public void CreateDownloadItems(DALTETEC.GARSALIX.SharePoint.Client.ISPItemCollection spItems,
            DALTETEC.GARSALIX.SharePoint.IWebServiceContract webServiceContract,
            string targetFolderPath)
        {
            this.Items = new DownloadItemCollection(spItems, webServiceContract, targetFolderPath);
        }
    }
}
