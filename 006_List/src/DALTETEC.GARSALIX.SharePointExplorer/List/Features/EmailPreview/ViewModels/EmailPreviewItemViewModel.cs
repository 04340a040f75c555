/*
 * Shows the HTML preview of an email stored in a list item. The asynchronous download command
 * finds or produces a decompressed HTML file in a temporary folder and publishes its local path
 * through PreviewUrl. The compressed preview comes from the item's EmailCompressedHtmlPreview
 * value, or from the list service when the item does not carry it. It is then Base64-decoded,
 * written as a .gz file and decompressed beside it. A preview file already present for the item id
 * is reused without another download.
 */
using System;
using System.Threading;
using DALTETEC.GARSALIX.Infrastructure.Composition;
using DALTETEC.GARSALIX.Infrastructure.IO;
using DALTETEC.GARSALIX.Infrastructure.MVVM;
using DALTETEC.GARSALIX.SharePoint;
using DALTETEC.GARSALIX.SharePoint.Client;
using DALTETEC.GARSALIX.SharePoint.Client.Models;
using DALTETEC.GARSALIX.SharePoint.WebServices;
using System.IO;

namespace DALTETEC.GARSALIX.SharePointExplorer.List.Features.EmailPreview.ViewModels
{
    public class EmailPreviewItemViewModel : ViewModel
    {
        private Boolean hasPreview;
        private Boolean hasError;
        private Boolean isReady;
        private String previewUrl;
        /// <summary>
        /// This may be empty at construction. In that case the download command creates a unique
        /// folder and keeps it for later runs.
        /// </summary>
        private String tempFolderPath;

        public EmailPreviewItemViewModel(ISPList spList, ISPItem spItem, String tempFolder)
        {
            this.SPList = spList;
            this.SPItem = spItem;
            this.tempFolderPath = tempFolder;

            // The command runs its work on an STA thread and reports completion, errors and
            // cancellation through the handlers passed here.
            this.DownloadAsyncCommand = new AsyncCommand(DownloadAsyncCommandExecute,
                                                            DownloadAsyncCommandCanExecute,
                                                            DownloadAsyncCommandOnCancel,
                                                            DownloadAsyncCommandOnError,
                                                            ApartmentState.STA);
        }

        #region Public Properties

        public ISPList SPList { get; private set; }
        public ISPItem SPItem { get; private set; }

        /// <summary>
        /// HasPreview, HasError, IsReady and PreviewUrl each raise PropertyChanged only when the
        /// assigned value differs, so repeated assignments do not refresh bindings.
        /// </summary>
        public Boolean HasPreview
        {
            get { return this.hasPreview; }
            private set
            {
                if (this.hasPreview != value)
                {
                    this.hasPreview = value;
                    this.NotifyPropertyChanged("HasPreview");
                }
            }
        }
        public Boolean HasError
        {
            get { return this.hasError; }
            private set
            {
                if (this.hasError != value)
                {
                    this.hasError = value;
                    this.NotifyPropertyChanged("HasError");
                }
            }
        }
        public Boolean IsReady
        {
            get { return this.isReady; }
            private set
            {
                if (this.isReady != value)
                {
                    this.isReady = value;
                    this.NotifyPropertyChanged("IsReady");
                }
            }
        }
        public String PreviewUrl
        {
            get { return this.previewUrl; }
            private set
            {
                if (this.previewUrl != value)
                {
                    this.previewUrl = value;
                    this.NotifyPropertyChanged("PreviewUrl");
                }
            }
        }
        public IWebServiceLocator WebServiceLocator { get; private set; }

        #endregion

        #region Commands

        #region DownloadAsyncCommand

        public AsyncCommand DownloadAsyncCommand { get; private set; }

        private Boolean DownloadAsyncCommandCanExecute(Object param)
        {
            return true;
        }

        /// <summary>
        /// The result is delivered through the completion callback, not a return value: OnCompleted
        /// hands the preview path to DownloadAsyncCommandOnExecuted, which sets PreviewUrl.
        /// </summary>
        private void DownloadAsyncCommandExecute(Object param)
        {
            var command = DownloadAsyncCommand;
            // A blank path is replaced by a new unique folder. A given path is created if it does
            // not exist yet, so the file writes below have a target.
            if (String.IsNullOrWhiteSpace(this.tempFolderPath))
            {
                this.tempFolderPath = TempFolderHelper.CreateUniqueTempFolder();
            }
            else
            {
                if (Directory.Exists(this.tempFolderPath) == false)
                {
                    Directory.CreateDirectory(this.tempFolderPath);
                }
            }

            // A list without this field produces no preview and no completion call.
            var spField = SPList.Fields["EmailCompressedHtmlPreview"];
            if (spField != null)
            {
                // Files are named by item id. For example, item 42 uses "42.html" and its
                // compressed copy "42.html.gz" in the same folder.
                var previewFilePath = this.tempFolderPath + "\\" + SPItem.Id + ".html";
                if (File.Exists(previewFilePath))
                {
                    command.OnCompleted<String>(DownloadAsyncCommandOnExecuted, previewFilePath);
                }
                else
                {
                    var value = SPItem["EmailCompressedHtmlPreview"] as String;
                    if (value == null)
                    {
                        var listItemService = ServiceLocator.Current.GetInstance<ISPListService>();
                        // A new token source that nothing else holds is used, so this load cannot
                        // be cancelled by the command.
                        value = listItemService.LoadItemValue(SPList, SPItem.Id, "EmailCompressedHtmlPreview", new CancellationTokenSource().Token);
                    }

                    // When neither the item nor the service supplies a value, nothing is written
                    // and PreviewUrl keeps its previous value.
                    if (value != null)
                    {
                        var valueFilePath = this.tempFolderPath + "\\" + SPItem.Id + ".html.gz";
                        // The value is Base64 text of gzip data. It is decoded to bytes, saved,
                        // then decompressed into the .html path that the cache check above looks
                        // for.
                        File.WriteAllBytes(valueFilePath, Convert.FromBase64String(value));
                        GZipHelper.Decompress(valueFilePath, previewFilePath);
                        command.OnCompleted<String>(DownloadAsyncCommandOnExecuted, previewFilePath);
                    }
                }
            }
        }

        private void DownloadAsyncCommandOnExecuted(String previewFilePath)
        {
            this.PreviewUrl = previewFilePath;
        }

        private void DownloadAsyncCommandOnError(Exception error)
        {
        }
        private void DownloadAsyncCommandOnCancel()
        {
        }

        #endregion

        #endregion

        #region Helper methods

        /// <summary>
        /// Downloads one file through a service client and retries when
        /// WebServiceLocator.TryHandleServiceException accepts the failure. The first call uses
        /// retryCount 0 and each retry adds one, so there are at most four attempts before the
        /// exception is rethrown. Cancellation is checked after the client is created and before
        /// the download starts.
        /// </summary>
        private Boolean DownloadFileInternal(IWebServiceContract webServiceContract, Uri spFileUri, String localPath, CancellationToken cancellationToken, Int32 retryCount = 0)
        {
            var success = false;

            try
            {
                using (var serviceClient = ServiceLocator.Current.GetInstance<IWebServiceLocator>().GetServiceClient(webServiceContract, cancellationToken, true, true))
                {
                    cancellationToken.ThrowIfCancellationRequested();

                    serviceClient.DownloadFile(spFileUri, localPath);

                    success = true;
                }
            }
            catch (Exception ex)
            {
                if (retryCount < 3 && WebServiceLocator.TryHandleServiceException(webServiceContract, ex))
                {
                    success = DownloadFileInternal(webServiceContract, spFileUri, localPath, cancellationToken, retryCount + 1);
                }
                else
                {
                    throw ex;
                }
            }

            return success;
        }

        #endregion
    }
}
