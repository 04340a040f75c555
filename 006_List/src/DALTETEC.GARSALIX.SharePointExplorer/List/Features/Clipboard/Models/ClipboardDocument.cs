/*
 * Wraps a SharePoint item as a clipboard entry that can describe itself as a file and supply its
 * bytes on demand. GetFileDescriptor fills the name, length and absolute URL from the item's
 * metadata and attaches a callback that later downloads the whole file and writes it to the
 * caller's stream. DownloadData fetches through a service client from the service locator and
 * retries failures that the locator says it handled. SetCursor shows a wait cursor around the
 * transfer when running on an STA thread.
 */
using DALTETEC.GARSALIX.Infrastructure.Composition;
using DALTETEC.GARSALIX.Infrastructure.DragDrop;
using DALTETEC.GARSALIX.SharePoint;
using DALTETEC.GARSALIX.SharePoint.Client;
using System;
using System.IO;
using System.Threading;
using System.Windows.Input;

namespace DALTETEC.GARSALIX.SharePointExplorer.List.Features.Clipboard.Models
{
    public sealed class ClipboardDocument : IClipboardDocument
    {
        public ClipboardDocument(ISPItem spItem, IWebServiceContract webServiceContract)
        {
            this.SPItem = spItem;
            this.WebServiceContract = webServiceContract;
        }

        public ISPItem SPItem { get; private set; }
        public IWebServiceContract WebServiceContract { get; private set; }

        public FileDescriptor GetFileDescriptor()
        {
            var fileGroupDescriptor = new FileDescriptor();

            // The name is the last segment of FileRef, so any folder path in it is dropped.
            fileGroupDescriptor.Name = Path.GetFileName(this.SPItem.FileRef);

            // Int64.Parse throws if FileSize is null or not a whole number, so a descriptor is
            // only produced for items with a numeric size.
            var length = Int64.Parse(this.SPItem.FileSize);
            fileGroupDescriptor.Length = length;

            // The leading slash makes FileRef resolve from the host root and replaces any path in
            // ServiceUrl: a ServiceUrl with path /sites/a and FileRef sites/a/Docs/x.docx give
            // path /sites/a/Docs/x.docx on the same host.
            fileGroupDescriptor.Url = new Uri(new Uri(this.WebServiceContract.ServiceUrl), String.Format("/{0}", SPItem.FileRef)); 
            
            // Runs only when the consumer asks for the contents, not when the descriptor is built;
            // the full file is held in memory before it is written.
            fileGroupDescriptor.StreamContents = (stream) =>
            {
                SetCursor(true);

                try
                {
                    var data = this.DownloadData(this.WebServiceContract, fileGroupDescriptor.Url, new CancellationTokenSource().Token);
                    stream.Write(data, 0, data.Length);
                }
                catch (Exception)
                {
                    // The wait cursor is reset before rethrowing, so a failed download does not
                    // leave it showing.
                    SetCursor(false);
                    throw;
                }

                SetCursor(false);
            };

            return fileGroupDescriptor;
        }

        private void SetCursor(bool busy)
        {
            try
            {
                // The cursor is changed only on an STA thread, and any exception from that is
                // ignored, so calling this from another thread does nothing.
                if (System.Threading.Thread.CurrentThread.GetApartmentState() == System.Threading.ApartmentState.STA)
                {
                    if (busy)
                    {
                        Mouse.SetCursor(Cursors.Wait);
                    }
                    else
                    {
                        Mouse.SetCursor(Cursors.Arrow);
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        private byte[] DownloadData(IWebServiceContract webServiceContract, Uri url, CancellationToken cancellationToken, int retryCount = 0)
        {
            byte[] data = null;

            try
            {
                // A new service client is created for each attempt and disposed when the download
                // returns or throws.
                using (var serviceClient = ServiceLocator.Current
                                                         .GetInstance<IWebServiceLocator>()
                                                         .GetServiceClient(webServiceContract, new CancellationTokenSource().Token, true, true))
                {
                    data = serviceClient.DownloadData(url);
                }
            }
            catch (Exception error)
            {
                // retryCount starts at 0 and is checked before each retry, so there are at most
                // four attempts: the first call plus retries at counts 1, 2 and 3. A failure at
                // count 3, or one the locator does not handle, is rethrown.
                if (retryCount < 3 && ServiceLocator.Current.GetInstance<IWebServiceLocator>().TryHandleServiceException(webServiceContract, error))
                {
                    data = this.DownloadData(webServiceContract, url, cancellationToken, retryCount + 1);
                }
                else
                {
                    throw error;
                }
            }

            return data;
        }
    }
}
