using DALTETEC.GARSALIX.Infrastructure;
using DALTETEC.GARSALIX.Infrastructure.Composition;
using DALTETEC.GARSALIX.Infrastructure.Logging;
using DALTETEC.GARSALIX.Infrastructure.MVVM;
using DALTETEC.GARSALIX.SharePoint.Client;
using DALTETEC.GARSALIX.SharePoint.Client.Models;
using DALTETEC.GARSALIX.SharePointExplorer.List.ViewModels;
using System;
using System.Collections.Generic;
using System.IO.Packaging;
using System.Linq;
using System.Net;
using System.Threading;
using System.Windows.Ink;

namespace DALTETEC.GARSALIX.SharePointExplorer.List.Features.Upload.ViewModels.Uploader
{
    /// <summary>
    /// Drives an upload session one item at a time. Each finished upload moves CurrentItem on and
    /// runs UploadItemCommand again. When no item is left, a follow-up view or form is shown.
    /// </summary>
    public class UploaderViewModel : ViewModel
    {
        /// <summary>
        /// The current item
        /// </summary>
        private UploadItemViewModel currentItem;

        /// <summary>
        /// The progress minimum
        /// </summary>
        private int progressMinimum;

        /// <summary>
        /// The progress maximum
        /// </summary>
        private int progressMaximum;

        /// <summary>
        /// The progress value
        /// </summary>
        private int progressValue;

        /// <summary>
        /// The has error
        /// </summary>
        private bool hasError;

        /// <summary>
        /// The has folder error
        /// </summary>
        private bool hasFolderError;

        /// <summary>
        /// The has file error
        /// </summary>
        private bool hasFileError;

        /// <summary>
        /// The has the file conflict error.
        /// </summary>
        private bool hasFileConflictError;

        /// <summary>
        /// The has the limited permissions error.
        /// </summary>
        private bool hasLimitedPermissionsError;

        /// <summary>
        /// Initializes a new instance of the <see cref="UploaderViewModel"/> class.
        /// </summary>
        public UploaderViewModel()
            : base()
        {
            // The commands are created once here. UploadItemAsyncCommand is given
            // ApartmentState.STA, and its exceptions are routed to UploadItemAsyncCommandOnError.
            LoadCommand = new Command(LoadCommandExecute, LoadCommandCanExecute);
            UploadItemCommand = new Command(UploadItemCommandExecute, UploadItemCommandCanExecute);
            UploadItemAsyncCommand = new AsyncCommand(UploadItemAsyncCommandExecute, UploadItemAsyncCommandCanExecute, UploadItemAsyncCommandOnError, ApartmentState.STA);
            TryAgainCommand = new Command(TryAgainCommandExecute, TryAgainCommandCanExecute);
            SkipItemCommand = new Command(SkipItemCommandExecute, SkipItemCommandCanExecute);
        }

        /// <summary>
        /// Gets or sets the session.
        /// </summary>
        /// <value>The session.</value>
        public UploadSessionViewModel Session
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the current item.
        /// </summary>
        /// <value>The current item.</value>
        public UploadItemViewModel CurrentItem
        {
            get
            {
                return currentItem;
            }
            set
            {
                if (currentItem != value)
                {
                    currentItem = value;
                    NotifyPropertyChanged("CurrentItem");
                }
            }
        }

        /// <summary>
        /// Gets or sets the progress minimum.
        /// </summary>
        /// <value>The progress minimum.</value>
        public int ProgressMinimum
        {
            get
            {
                return progressMinimum;
            }
            set
            {
                if (progressMinimum != value)
                {
                    progressMinimum = value;
                    NotifyPropertyChanged("ProgressMinimum");
                }
            }
        }

        /// <summary>
        /// Gets or sets the progress maximum.
        /// </summary>
        /// <value>The progress maximum.</value>
        public int ProgressMaximum
        {
            get
            {
                return progressMaximum;
            }
            set
            {
                if (progressMaximum != value)
                {
                    progressMaximum = value;
                    NotifyPropertyChanged("ProgressMaximum");
                }
            }
        }

        /// <summary>
        /// Gets or sets the progress value.
        /// </summary>
        /// <value>The progress value.</value>
        public int ProgressValue
        {
            get
            {
                return progressValue;
            }
            set
            {
                if (progressValue != value)
                {
                    progressValue = value;
                    NotifyPropertyChanged("ProgressValue");
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance has error.
        /// </summary>
        /// <value><c>true</c> if this instance has error; otherwise, <c>false</c>.</value>
        public bool HasError
        {
            get
            {
                return hasError;
            }
            set
            {
                if (hasError != value)
                {
                    hasError = value;
                    NotifyPropertyChanged("HasError");
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance has folder error.
        /// </summary>
        /// <value><c>true</c> if this instance has folder error; otherwise, <c>false</c>.</value>
        public bool HasFolderError
        {
            get
            {
                return hasFolderError;
            }
            set
            {
                if (hasFolderError != value)
                {
                    hasFolderError = value;
                    NotifyPropertyChanged("HasFolderError");
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance has file error.
        /// </summary>
        /// <value><c>true</c> if this instance has file error; otherwise, <c>false</c>.</value>
        public bool HasFileError
        {
            get
            {
                return hasFileError;
            }
            set
            {
                if (hasFileError != value)
                {
                    hasFileError = value;
                    NotifyPropertyChanged("HasFileError");
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance has file conflict error.
        /// </summary>
        /// <value><c>true</c> if this instance has file conflict error; otherwise, <c>false</c>.</value>
        public bool HasFileConflictError
        {
            get
            {
                return hasFileConflictError;
            }
            set
            {
                if (hasFileConflictError != value)
                {
                    hasFileConflictError = value;
                    NotifyPropertyChanged("HasFileConflictError");
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance has limited permissions error.
        /// </summary>
        /// <value><c>true</c> if this instance has limited permissions error; otherwise, <c>false</c>.</value>
        public bool HasLimitedPermissionsError
        {
            get
            {
                return hasLimitedPermissionsError;
            }
            set
            {
                if (hasLimitedPermissionsError != value)
                {
                    hasLimitedPermissionsError = value;
                    NotifyPropertyChanged("HasLimitedPermissionsError");
                }
            }
        }

        /// <summary>
        /// Determines whether [can execute load command] [the specified param].
        /// </summary>
        /// <param name="param">The param.</param>
        /// <returns><c>true</c> if this instance can execute load command the specified param; otherwise, <c>false</c>.</returns>
        private bool LoadCommandCanExecute(object param)
        {
            // Load can run only once per instance, because LoadCommandExecute sets IsLoaded first.
            return !IsLoaded;
        }

        /// <summary>
        /// Loads the command execute.
        /// </summary>
        /// <param name="param">The param.</param>
        private void LoadCommandExecute(object param)
        {
            try
            {
                // IsLoaded is set before anything else, so a second Load is refused even if the
                // rest of this method throws.
                IsLoaded = true;

                // param must be an UploadSessionViewModel. Anything else leaves Session null, the
                // next line throws, and the catch below logs it.
                Session = param as UploadSessionViewModel;

                ProgressMinimum = 0;
                // Progress counts one step per session item, so 5 items give a range of 0 to 5.
                ProgressMaximum = Session.Items.Count;
                ProgressValue = 0;

                CurrentItem = Session.GetNextItem(null, 0);

                // This single call starts the chain. Every successful upload calls
                // UploadItemCommand again until the session runs out of items.
                if (UploadItemCommand.CanExecute(null))
                {
                    UploadItemCommand.Execute(null);
                }
            }
            catch (Exception ex)
            {
                Logger.Current.Log(ex.ToString(), Category.Exception, Priority.Medium);
            }
        }

        /// <summary>
        /// Gets or sets the upload item command.
        /// </summary>
        /// <value>The upload item command.</value>
        public Command UploadItemCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// Determines whether [can execute upload item command] [the specified param].
        /// </summary>
        /// <param name="param">The param.</param>
        /// <returns><c>true</c> if this instance can execute upload item command the specified param; otherwise, <c>false</c>.</returns>
        private bool UploadItemCommandCanExecute(object param)
        {
            return true;
        }

        /// <summary>
        /// Uploads the item command execute.
        /// </summary>
        /// <param name="param">The param.</param>
        private void UploadItemCommandExecute(object param)
        {
            // While there is a CurrentItem, the flags are reset and that item is uploaded. Once
            // CurrentItem is null, the else branch shows the outcome.
            if (UploadItemAsyncCommand.CanExecute(null))
            {
                // The flags are cleared before uploading, so the view shows no error left over
                // from an earlier item or attempt.
                IsBusy = true;
                HasError = false;
                hasFolderError = false;
                HasFileError = false;
                HasFileConflictError = false;
                // The item's earlier error is dropped so the new attempt starts without one.
                CurrentItem.UploadItem.Error = null;

                UploadItemAsyncCommand.Execute(null);
            }
            else
            {
                // Document libraries end on the reporter view. Other lists open the edit form of
                // the context item in a dialog.
                if (Session.UploadContext.SPList.IsDocumentLibrary)
                {
                    if (Session.Dialog.ShowViewCommand.CanExecute(ViewNames.ReporterView))
                    {
                        Session.Dialog.ShowViewCommand.Execute(ViewNames.ReporterView);
                    }
                }
                else
                {
                    // Without a list context there is nothing to host the dialog, so nothing is
                    // shown.
                    if (Session.Dialog.ListContext != null)
                    {
                        ListViewModel listViewModel = Session.Dialog.ListContext as ListViewModel;
                        Features.Forms.Views.FormDialog formDialog = ServiceLocator.Current.GetInstance<Features.Forms.Views.FormDialog>();
                        Features.Forms.FormInfo formInfo = new Features.Forms.FormInfo(Session.UploadContext.SPList, Features.Forms.FormType.Edit, Session.UploadContext.SPItem.Id);
                        // isdlg=1 asks SharePoint to render the form page in dialog mode, without
                        // the surrounding site chrome.
                        formDialog.ViewModel.FormInfo = new Features.DialogPages.DialogPageInfo()
                        {
                            Url = formInfo.BuildUrl() + "&isdlg=1",
                            SPList = Session.UploadContext.SPList,
                        };
                        // The form closes through the list view's own close command.
                        formDialog.ViewModel.CloseCommand = listViewModel.CloseDialogCommand;
                        formDialog.ViewModel.Title = Session.UploadContext.SPItem.Title;

                        if (listViewModel.ShowDialogCommand.CanExecute(formDialog))
                        {
                            listViewModel.ShowDialogCommand.Execute(formDialog);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets the upload item async command.
        /// </summary>
        /// <value>The upload item async command.</value>
        public AsyncCommand UploadItemAsyncCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// Determines whether [can execute upload item async command] [the specified param].
        /// </summary>
        /// <param name="param">The param.</param>
        /// <returns><c>true</c> if this instance can execute upload item async command the specified param; otherwise, <c>false</c>.</returns>
        private bool UploadItemAsyncCommandCanExecute(object param)
        {
            // A null CurrentItem means the session has no items left. This is what switches
            // UploadItemCommandExecute to the finishing branch.
            return (CurrentItem != null);
        }

        /// <summary>
        /// Uploads the item async command execute.
        /// </summary>
        /// <param name="param">The param.</param>
        private void UploadItemAsyncCommandExecute(object param)
        {
            // The item is captured here and handed to the completion callback, so the callback
            // gets the item that was actually uploaded.
            IUploadItem uploadItem = CurrentItem.UploadItem;
            // If Upload throws, the completion callback below is never registered, so the item is
            // neither counted nor added.
            Session.UploadService.Upload(Session.UploadContext, uploadItem, Session.CancellationTokenSource.Token);
            UploadItemAsyncCommand.OnCompleted<IUploadItem>(UploadItemAsyncCommandOnExecuted, uploadItem);
        }

        /// <summary>
        /// Uploads the item async command on executed.
        /// </summary>
        /// <param name="uploadItem">The upload item.</param>
        private void UploadItemAsyncCommandOnExecuted(IUploadItem uploadItem)
        {
            try
            {
                // The steps run in this order: record, advance, count, continue. GetNextItem needs
                // the finished item as its starting point, so it must run before CurrentItem
                // changes.
                Session.AddedItems.Add(CurrentItem);
                CurrentItem = Session.GetNextItem(CurrentItem, 0);
                // One progress step for each uploaded item.
                ProgressValue += 1;
                if (UploadItemCommand.CanExecute(null))
                {
                    UploadItemCommand.Execute(null);
                }
            }
            catch (Exception ex)
            {
                Logger.Current.Log(ex.ToString(), Category.Exception, Priority.Medium);
            }
        }

        /// <summary>
        /// Uploads the item async command on error.
        /// </summary>
        /// <param name="error">The error.</param>
        private void UploadItemAsyncCommandOnError(Exception error)
        {
            try
            {
                // error may be null, in which case only the general flags below are set.
                if (error != null)
                {
                    if (error is WebException)
                    {
                        string message = ((WebException)error).Message;
                        if (!string.IsNullOrWhiteSpace(message))
                        {
                            // Permission problems are detected by finding "401" or "403" in the
                            // exception message text, for example "(403) Forbidden".
                            HasLimitedPermissionsError = (message.Contains("401") || message.Contains("403"));
                        }
                    }
                }
                
                HasError = true;
                // Exactly one of HasFolderError and HasFileError is true, depending on the failing
                // item.
                HasFolderError = CurrentItem.UploadItem.IsFolder;
                HasFileError = !CurrentItem.UploadItem.IsFolder;
                if (HasFileError)
                {
                    if (error != null && error is WebException)
                    {
                        // A "409" in the message marks a file conflict. This is checked only for
                        // files, never for folders.
                        if (((WebException)error).Message.Contains("409"))
                        {
                            HasFileConflictError = true;
                        }
                    }
                }
                IsBusy = false;
            }
            catch (Exception ex)
            {
                Logger.Current.Log(ex.ToString(), Category.Exception, Priority.Medium);
            }
        }

        /// <summary>
        /// Gets or sets the try again command.
        /// </summary>
        /// <value>The try again command.</value>
        public Command TryAgainCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// Determines whether [can execute try again command] [the specified param].
        /// </summary>
        /// <param name="param">The param.</param>
        /// <returns><c>true</c> if this instance can execute try again command the specified param; otherwise, <c>false</c>.</returns>
        private bool TryAgainCommandCanExecute(object param)
        {
            return true;
        }

        /// <summary>
        /// Tries the again command execute.
        /// </summary>
        /// <param name="param">The param.</param>
        private void TryAgainCommandExecute(object param)
        {
            try
            {
                // This retries the same CurrentItem. Nothing advances or is counted until the
                // upload succeeds.
                CurrentItem.UploadItem.Error = null;
                if (UploadItemCommand.CanExecute(null))
                {
                    UploadItemCommand.Execute(null);
                }
            }
            catch (Exception ex)
            {
                Logger.Current.Log(ex.ToString(), Category.Exception, Priority.Medium);
            }
        }

        /// <summary>
        /// Gets or sets the skip item command.
        /// </summary>
        /// <value>The skip item command.</value>
        public Command SkipItemCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// Determines whether [can execute skip item command] [the specified param].
        /// </summary>
        /// <param name="param">The param.</param>
        /// <returns><c>true</c> if this instance can execute skip item command the specified param; otherwise, <c>false</c>.</returns>
        private bool SkipItemCommandCanExecute(object param)
        {
            return true;
        }

        /// <summary>
        /// Skips the item command execute.
        /// </summary>
        /// <param name="param">The param.</param>
        private void SkipItemCommandExecute(object param)
        {
            try
            {
                if (CurrentItem != null)
                {
                    // The index just before the skipped item is taken before removal, because the
                    // item's position is lost once it is removed. Skipping index 3 gives
                    // startIndex 2.
                    int startIndex = Session.Items.IndexOf(CurrentItem) - 1;
                    Session.RemoveItem(CurrentItem.UploadItem);
                    // A skipped folder counts itself and its children, so a folder with 4 children
                    // advances progress by 5.
                    ProgressValue += (CurrentItem.ChildrenCount + 1);
                    CurrentItem = Session.GetNextItem(null, startIndex);
                    if (UploadItemCommand.CanExecute(null))
                    {
                        UploadItemCommand.Execute(null);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Current.Log(ex.ToString(), Category.Exception, Priority.Medium);
            }
        }
    }
}
