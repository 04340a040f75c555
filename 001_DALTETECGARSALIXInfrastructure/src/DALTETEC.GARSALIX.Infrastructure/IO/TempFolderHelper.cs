using System;
using System.IO;
using System.Linq;

namespace DALTETEC.GARSALIX.Infrastructure.IO
{
    /// <summary>
    /// The product's temporary folders: one root (%TEMP%\DALTETEC\GARSALIX, the folder the Cleaner empties), unique
    /// working folders under it, and one icon cache folder per SharePoint host.
    /// </summary>
    public static class TempFolderHelper
    {
        private const string CacheFolderName = "Cache";

        /// <summary>
        /// Lock taken by the callers while they create or read files of a cache folder.
        /// </summary>
        public static readonly object CacheFolderLock = new object();

        /// <summary>
        /// Gets the root of the product's temporary folders; the folders made under it create it when missing.
        /// </summary>
        /// <returns>The full path of the temp root folder.</returns>
        public static string GetTempRootFolderPath()
        {
            return Path.Combine(Path.GetTempPath(), "DALTETEC", "GARSALIX");
        }

        /// <summary>
        /// Creates a new, empty folder with a unique name under the temp root.
        /// </summary>
        /// <returns>The full path of the new folder.</returns>
        public static string CreateUniqueTempFolder()
        {
            string path;

            do
            {
                path = Path.Combine(GetTempRootFolderPath(), Guid.NewGuid().ToString("N"));
            }
            while (Directory.Exists(path));

            Directory.CreateDirectory(path);

            return path;
        }

        /// <summary>
        /// Gets a random name usable as a file or folder name (no extension).
        /// </summary>
        public static string GetRandomName()
        {
            return Path.GetFileNameWithoutExtension(Path.GetRandomFileName());
        }

        /// <summary>
        /// Makes sure the cache folder of the given host exists under the temp root.
        /// </summary>
        /// <param name="host">The host name (e.g. of a SharePoint site).</param>
        /// <returns>The full path of the cache folder, or an empty string when it cannot be made.</returns>
        public static string EnsureCacheFolder(string host)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(host))
                {
                    return string.Empty;
                }

                char[] invalid = Path.GetInvalidFileNameChars();
                string folderName = new string(host.Select(c => invalid.Contains(c) ? '_' : c).ToArray());

                string path = Path.Combine(GetTempRootFolderPath(), CacheFolderName, folderName);

                Directory.CreateDirectory(path);

                return path;
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }
    }
}
