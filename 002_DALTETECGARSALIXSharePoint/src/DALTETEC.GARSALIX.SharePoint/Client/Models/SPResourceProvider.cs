using System;
using System.IO;
using System.Runtime.Caching;
using System.Threading;
using DALTETEC.GARSALIX.Infrastructure.Composition;
using DALTETEC.GARSALIX.Infrastructure.IO;
using DALTETEC.GARSALIX.SharePoint.WebServices;

namespace DALTETEC.GARSALIX.SharePoint.Client.Models
{
    /// <summary>
    /// Downloads the files of a web (icons, thumbnails, images) through the web service client of the
    /// <see cref="IWebServiceLocator"/>, and keeps what the callers put in its cache.
    /// </summary>
    public class SPResourceProvider : ISPResourceProvider
    {
        private readonly WebServiceContract webServiceContract;
        private readonly CancellationToken cancellationToken;

        /// <summary>
        /// Initializes a new instance of the <see cref="SPResourceProvider"/> class.
        /// </summary>
        /// <param name="webServiceContract">The web the files are downloaded from.</param>
        /// <param name="cancellationToken">The token that cancels the downloads.</param>
        public SPResourceProvider(WebServiceContract webServiceContract, CancellationToken cancellationToken)
        {
            if (webServiceContract == null)
            {
                throw new ArgumentNullException("webServiceContract");
            }

            this.webServiceContract = webServiceContract;
            this.cancellationToken = cancellationToken;
        }

        #region ISPResourceProvider Members

        /// <summary>
        /// Gets the cache of downloaded resources, keyed by their absolute URL (shared by all providers).
        /// </summary>
        public ObjectCache Cache
        {
            get { return MemoryCache.Default; }
        }

        /// <summary>
        /// Returns null rather than throwing when the path is blank or names no existing file; the
        /// file is referenced where it is, not copied.
        /// </summary>
        public ISPResource LoadFile(string filePath)
        {
            if (string.IsNullOrWhiteSpace(filePath) || !File.Exists(filePath))
            {
                return null;
            }

            return new SPResource { Name = Path.GetFileName(filePath), TempFilePath = filePath };
        }

        public ISPResource DownloadFile(string url, string filePath)
        {
            // Checked before the folder is created, so a call cancelled up front writes nothing to
            // disk.
            this.cancellationToken.ThrowIfCancellationRequested();

            string folderPath = Path.GetDirectoryName(filePath);
            // A bare file name has no folder part; CreateDirectory would throw on an empty string,
            // so the file then goes to the working directory.
            if (!string.IsNullOrEmpty(folderPath))
            {
                Directory.CreateDirectory(folderPath);
            }

            using (WebServiceClient client = this.GetServiceClient())
            {
                client.DownloadFile(new Uri(url), filePath);
            }

            // A cancellation that arrives during the download still throws here, after the file is
            // written; the file is left in place.
            this.cancellationToken.ThrowIfCancellationRequested();

            return new SPResource { Name = Path.GetFileName(filePath), Url = url, TempFilePath = filePath };
        }

        public ISPResource DownloadFile(string url)
        {
            // Each call gets its own temp folder, so two URLs ending in the same file name never
            // overwrite each other.
            string filePath = Path.Combine(TempFolderHelper.CreateUniqueTempFolder(), GetFileName(url));
            return this.DownloadFile(url, filePath);
        }

        public ISPResource DownloadData(string url)
        {
            this.cancellationToken.ThrowIfCancellationRequested();

            byte[] data;
            using (WebServiceClient client = this.GetServiceClient())
            {
                data = client.DownloadData(new Uri(url));
            }

            this.cancellationToken.ThrowIfCancellationRequested();

            return new SPResource { Name = GetFileName(url), Url = url, Data = data };
        }

        #endregion

        private WebServiceClient GetServiceClient()
        {
            // A new client is made on every call and disposed by the caller's using block.
            return ServiceLocator.Current.GetInstance<IWebServiceLocator>().GetServiceClient(this.webServiceContract, this.cancellationToken, true, true);
        }

        private static string GetFileName(string url)
        {
            // LocalPath is unescaped, so ".../img/a%20b.png" gives "a b.png"; a URL ending in "/"
            // gives an empty name and falls back to "resource". A relative URL makes the Uri
            // constructor throw.
            string fileName = Path.GetFileName(new Uri(url).LocalPath);
            return string.IsNullOrWhiteSpace(fileName) ? "resource" : fileName;
        }
    }
}
