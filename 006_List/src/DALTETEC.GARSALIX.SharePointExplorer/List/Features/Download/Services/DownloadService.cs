/*
 * Downloads one item's file. It builds the server address from the contract's ServiceUrl and the
 * item's FileRef, then fetches the file through a service client obtained from the locator. A
 * failed attempt is retried while fewer than three retries have been made and the locator reports
 * that it handled the exception; otherwise the exception propagates to the caller. The outcome is
 * written to the item's IsDownloaded, and cancellation is checked before the transfer and again
 * after it.
 */
namespace DALTETEC.GARSALIX.SharePointExplorer.List.Features.Download.Services
{
    using DALTETEC.GARSALIX.SharePoint;
    using DALTETEC.GARSALIX.SharePoint.WebServices;
    using System;
    using System.Threading;

    public class DownloadService : IDownloadService
    {
        #region Properties

        public IWebServiceLocator WebServiceLocator
        {
            get;
            private set;
        }
        #endregion Properties

        #region Constructors

        public DownloadService(IWebServiceLocator webServiceLocator)
        {
            // Init properties.
            WebServiceLocator = webServiceLocator;

        }
        #endregion Constructors

        #region IDownloadService Members

        public void Download(IDownloadItem downloadItem, System.Threading.CancellationToken cancellationToken)
        {
            // Get spFileUri.
            var spFileUri = new Uri(new Uri(downloadItem.WebServiceContract.ServiceUrl), "/" + downloadItem.SPItem.FileRef);

            // Download file from SharePoint server and save to localPath.
            downloadItem.IsDownloaded = this.DownloadFileInternal(downloadItem.WebServiceContract, spFileUri, downloadItem.LocalPath, cancellationToken, retryCount: 0);

            // Raise exception if operation was cancelled.
            cancellationToken.ThrowIfCancellationRequested();
        }
        #endregion IDownloadService Members

        #region Private Methods

        private bool DownloadFileInternal(IWebServiceContract webServiceContract, Uri spFileUri, string localPath, CancellationToken cancellationToken, int retryCount = 0)
        {
            var result = false;
            try
            {
                // The client is disposed after each attempt, so every retry gets a new one from
                // the locator.
                using (var serviceClient = this.WebServiceLocator.GetServiceClient(webServiceContract, cancellationToken, true, true))
                {
                    // Raise exception if operation was cancelled.
                    cancellationToken.ThrowIfCancellationRequested();

                    // Download file from SharePoint server and save to localPath.
                    serviceClient.DownloadFile(spFileUri, localPath);

                    // Update result.
                    result = true;
                }
            }
            catch (Exception ex)
            {
                // retryCount starts at 0 and each retry adds 1, so the calls run with 0, 1, 2 and
                // 3, four attempts in all; on the fourth failure TryHandleServiceException is not
                // called and the exception is rethrown.
                if (retryCount < 3 && this.WebServiceLocator.TryHandleServiceException(webServiceContract, ex))
                {
                    // Retry, and return result.
                    result = DownloadFileInternal(webServiceContract, spFileUri, localPath, cancellationToken, retryCount + 1);
                }
                else
                {
                    throw ex;
                }
            }
            return result;
        }
        #endregion Private Methods
    }
}
