using System.Runtime.Caching;

namespace DALTETEC.GARSALIX.SharePoint.Client
{
    /// <summary>
    /// Downloads and caches the files (icons, thumbnails, documents) of a web.
    /// </summary>
    public interface ISPResourceProvider
    {
        /// <summary>
        /// Gets the cache of the resources already downloaded.
        /// </summary>
        ObjectCache Cache { get; }

        /// <summary>
        /// Loads a resource downloaded before to a local file.
        /// </summary>
        /// <param name="filePath">The local file path.</param>
        /// <returns>The resource, or null when the file does not exist.</returns>
        ISPResource LoadFile(string filePath);

        /// <summary>
        /// Downloads a file to a local file path.
        /// </summary>
        ISPResource DownloadFile(string url, string filePath);

        /// <summary>
        /// Downloads a file to a new temporary file.
        /// </summary>
        ISPResource DownloadFile(string url);

        /// <summary>
        /// Downloads a file into memory.
        /// </summary>
        ISPResource DownloadData(string url);
    }
}
