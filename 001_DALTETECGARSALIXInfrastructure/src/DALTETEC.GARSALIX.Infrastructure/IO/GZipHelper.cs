using System.IO;
using System.IO.Compression;

namespace DALTETEC.GARSALIX.Infrastructure.IO
{
    /// <summary>
    /// Compresses and decompresses files in the GZip format (used for the mail HTML previews kept in SharePoint).
    /// </summary>
    public static class GZipHelper
    {
        /// <summary>
        /// Compresses a file into a GZip file.
        /// </summary>
        /// <param name="sourceFilePath">The file to compress.</param>
        /// <param name="targetFilePath">The GZip file to write (overwritten).</param>
        public static void Compress(string sourceFilePath, string targetFilePath)
        {
            using (FileStream source = File.OpenRead(sourceFilePath))
            using (FileStream target = File.Create(targetFilePath))
            using (var gzip = new GZipStream(target, CompressionMode.Compress))
            {
                source.CopyTo(gzip);
            }
        }

        /// <summary>
        /// Decompresses a GZip file.
        /// </summary>
        /// <param name="sourceFilePath">The GZip file.</param>
        /// <param name="targetFilePath">The file to write (overwritten).</param>
        public static void Decompress(string sourceFilePath, string targetFilePath)
        {
            using (FileStream source = File.OpenRead(sourceFilePath))
            using (var gzip = new GZipStream(source, CompressionMode.Decompress))
            using (FileStream target = File.Create(targetFilePath))
            {
                gzip.CopyTo(target);
            }
        }
    }
}
