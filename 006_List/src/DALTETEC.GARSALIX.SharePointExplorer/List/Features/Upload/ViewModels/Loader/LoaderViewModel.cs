/*
 * Loads the files or messages an upload session will send and turns them into session items.
 * LoadCommand receives the UploadSessionViewModel as its parameter. For a document library it goes
 * straight to loading items; otherwise it first makes sure the upload context has a list item,
 * creating one through the upload service when it is missing. Item loading picks an
 * UploadService.LoadItems overload by the runtime type of the context's Data, hands the result to
 * Session.CreateItems and asks the dialog to show the issue resolver view. Both asynchronous
 * commands run with an STA apartment state and log their failures instead of passing them on.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Windows.Controls;

using DALTETEC.GARSALIX.Infrastructure.MVVM;
using DALTETEC.GARSALIX.Infrastructure.Logging;
using DALTETEC.GARSALIX.Infrastructure.DragDrop.Ole;
using System.Threading;
using DALTETEC.GARSALIX.SharePoint.Client;
using DALTETEC.GARSALIX.SharePointExplorer.List.Features.Clipboard.Models;

namespace DALTETEC.GARSALIX.SharePointExplorer.List.Features.Upload.ViewModels.Loader
{
    public class LoaderViewModel : ViewModel
    {
        public LoaderViewModel()
        {
            this.LoadCommand = new Command(
                this.LoadCommandExecute,
                this.LoadCommandCanExecute);

            this.LoadItemsCommand = new Command(
                this.LoadItemsCommandExecute,
                this.LoadItemsCommandCanExecute);

            this.LoadItemsAsyncCommand = new AsyncCommand(
                this.LoadItemsAsyncCommandExecute,
                this.LoadItemsAsyncCommandCanExecute,
                this.LoadItemsAsyncCommandOnError,
                ApartmentState.STA);

            this.LoadUploadContextItemAsyncCommand = new AsyncCommand(
                this.LoadUploadContextItemAsyncCommandExecute,
                this.LoadUploadContextItemAsyncCommandCanExecute,
                this.LoadUploadContextItemAsyncCommandOnError,
                ApartmentState.STA);
        }

        public UploadSessionViewModel Session { get; set; }

        #region LoadCommand

        /// <summary>
        /// Allowed only while IsLoaded is false.
        /// </summary>
        public bool LoadCommandCanExecute(object param)
        {
            return !this.IsLoaded;
        }

        public void LoadCommandExecute(object param)
        {
            try
            {
                // A parameter that is not an UploadSessionViewModel leaves Session null. The next
                // dereference then throws, and the exception is only logged.
                this.Session = param as UploadSessionViewModel;

                if (this.Session.UploadContext.SPList.IsDocumentLibrary)
                {
                    if (this.LoadItemsCommand.CanExecute(null))
                    {
                        this.LoadItemsCommand.Execute(null);
                    }
                }
                else
                {
                    if (this.LoadUploadContextItemAsyncCommand.CanExecute(null))
                    {
                        this.LoadUploadContextItemAsyncCommand.Execute(null);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Current.Log(ex.ToString(), Category.Exception, Priority.High);
            }
        }

        #endregion LoadCommand

        #region LoadUploadContextItemAsyncCommand

        public AsyncCommand LoadUploadContextItemAsyncCommand { get; private set; }

        private bool LoadUploadContextItemAsyncCommandCanExecute(object param)
        {
            return true;
        }

        /// <summary>
        /// Uses the session's service and token. When the context has no item, one is created. If
        /// that also yields null, the NotSupportedException reaches the error handler and item
        /// loading never starts.
        /// </summary>
        private void LoadUploadContextItemAsyncCommandExecute(object param)
        {
            AsyncCommand asyncCommand = this.LoadUploadContextItemAsyncCommand;

            IUploadService uploadService = this.Session.UploadService;
            CancellationToken cancellationToken = this.Session.CancellationTokenSource.Token;

            ISPItem spItem = this.Session.UploadContext.SPItem;

            if (spItem == null)
            {
                spItem = uploadService.CreateSPItemWhenMissing(this.Session.UploadContext, cancellationToken);
            }

            if (spItem == null)
            {
                throw new NotSupportedException("spItem");
            }

            asyncCommand.OnCompleted<ISPItem>(this.LoadUploadContextItemAsyncCommandOnExecuted, spItem);
        }

        /// <summary>
        /// Stores the item only when the context still has none, then continues with item loading.
        /// Lists that are not document libraries reach LoadItemsCommand by this path.
        /// </summary>
        private void LoadUploadContextItemAsyncCommandOnExecuted(ISPItem spItem)
        {
            try
            {
                if (this.Session.UploadContext.SPItem == null)
                {
                    this.Session.UploadContext.SPItem = spItem;
                }

                if (this.LoadItemsCommand.CanExecute(null))
                {
                    this.LoadItemsCommand.Execute(null);
                }
            }
            catch (Exception ex)
            {
                Logger.Current.Log(ex.ToString(), Category.Exception, Priority.High);
            }
        }

        /// <summary>
        /// Logs at Highest priority, above the High used for failures inside the completion steps.
        /// </summary>
        private void LoadUploadContextItemAsyncCommandOnError(Exception error)
        {
            Logger.Current.Log(error.ToString(), Category.Exception, Priority.Highest);
        }

        #endregion LoadUploadContextItemAsyncCommand

        #region LoadItemsCommand

        public Command LoadItemsCommand { get; private set; }

        public AsyncCommand LoadItemsAsyncCommand { get; private set; }

        /// <summary>
        /// Loading needs a session, an upload context and its Data. If any of them is null, the
        /// command reports false and LoadCommand skips loading without any message.
        /// </summary>
        private bool LoadItemsCommandCanExecute(object param)
        {
            if (this.Session == null)
            {
                return false;
            }

            if (this.Session.UploadContext == null)
            {
                return false;
            }

            if (this.Session.UploadContext.Data == null)
            {
                return false;
            }

            return true;
        }

        private void LoadItemsCommandExecute(object param)
        {
            if (this.LoadItemsAsyncCommand.CanExecute(null))
            {
                this.LoadItemsAsyncCommand.Execute(null);
            }
        }

        private bool LoadItemsAsyncCommandCanExecute(object param)
        {
            return true;
        }

        /// <summary>
        /// Data is tested in order against StringCollection, an Outlook folder, an Outlook item
        /// collection, a clipboard document list and a list of OLE files. Any other type throws,
        /// and the error handler logs it. The token is checked after loading, so a session
        /// cancelled in the meantime never creates items.
        /// </summary>
        private void LoadItemsAsyncCommandExecute(object param)
        {
            object data = this.Session.UploadContext.Data;

            AsyncCommand asyncCommand = this.LoadItemsAsyncCommand;

            IUploadService uploadService = this.Session.UploadService;
            IUploadContext uploadContext = this.Session.UploadContext;
            CancellationToken cancellationToken = this.Session.CancellationTokenSource.Token;

            IUploadItemCollection uploadItems = null;

            if (data is StringCollection)
            {
                uploadItems = uploadService.LoadItems(uploadContext, ((StringCollection)data), cancellationToken);
            }
            else if (data is DALTETEC.GARSALIX.Outlook.OutlookFolderInfo)
            {
                uploadItems = uploadService.LoadItems(uploadContext, ((DALTETEC.GARSALIX.Outlook.OutlookFolderInfo)data), cancellationToken);
            }
            else if (data is DALTETEC.GARSALIX.Outlook.OutlookItemInfoCollection)
            {
                uploadItems = uploadService.LoadItems(uploadContext, ((DALTETEC.GARSALIX.Outlook.OutlookItemInfoCollection)data), cancellationToken);
            }
            else if (data is ClipboardDocumentList)
            {
                uploadItems = uploadService.LoadItems(uploadContext, ((ClipboardDocumentList)data), cancellationToken);
            }
            else if (data is List<OleFile>)
            {
                uploadItems = uploadService.LoadItems(uploadContext, ((List<OleFile>)data), cancellationToken);
            }
            else
            {
                throw new NotSupportedException("Items source is not supported.");
            }

            cancellationToken.ThrowIfCancellationRequested();

            asyncCommand.OnCompleted<IUploadItemCollection>(this.LoadItemsAsyncCommandOnExecuted, uploadItems);
        }

        /// <summary>
        /// Items are created on the session before the issue resolver view is requested, so that
        /// view sees the loaded items. A failure in either step is logged.
        /// </summary>
        private void LoadItemsAsyncCommandOnExecuted(IUploadItemCollection uploadItems)
        {
            try
            {
                this.Session.CreateItems(uploadItems);

                if (this.Session.Dialog.ShowViewCommand.CanExecute(ViewNames.IssueResolverView))
                {
                    this.Session.Dialog.ShowViewCommand.Execute(ViewNames.IssueResolverView);
                }
            }
            catch (Exception ex)
            {
                Logger.Current.Log(ex.ToString(), Category.Exception, Priority.High);
            }
        }

        private void LoadItemsAsyncCommandOnError(Exception error)
        {
            Logger.Current.Log(error.ToString(), Category.Exception, Priority.Highest);
        }

        #endregion LoadItemsCommand
    }
}
