namespace DALTETEC.GARSALIX.SharePoint.Client
{
    /// <summary>
    /// Represents a file (icon, document) downloaded from SharePoint.
    /// </summary>
    public interface ISPResource
    {
        string Name { get; set; }

        string Url { get; set; }

        /// <summary>
        /// A resource may hold a temporary file path or in-memory Data, matching the provider's two
        /// download kinds.
        /// </summary>
        string TempFilePath { get; set; }

        byte[] Data { get; set; }
    }
}
