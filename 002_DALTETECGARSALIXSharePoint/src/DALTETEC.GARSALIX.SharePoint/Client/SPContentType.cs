namespace DALTETEC.GARSALIX.SharePoint.Client
{
    /// <summary>
    /// Represents a content type.
    /// </summary>
    public interface ISPContentType
    {
        /// <summary>
        /// Gets the name of the content type.
        /// </summary>
        string Name { get; set; }

        /// <summary>
        /// Gets the identifier of the content type.
        /// </summary>
        string Id { get; set; }

        /// <summary>
        /// Gets the description of the content type.
        /// </summary>
        string Description { get; set; }

        /// <summary>
        /// Gets the document template for the content type.
        /// </summary>
        string DocumentTemplate { get; set; }

        /// <summary>
        /// Gets the scope of the content type.
        /// </summary>
        string Scope { get; set; }

        /// <summary>
        /// Gets the version number of the content type.
        /// </summary>
        string Version { get; set; }

        /// <summary>
        /// Gets a value indicating whether the content type is a document content type.
        /// </summary>
        bool IsDocumentContentType { get; set; }

        /// <summary>
        /// Gets a value indicating whether the content type is a folder content type.
        /// </summary>
        bool IsFolderContentType { get; set; }

        /// <summary>
        /// Gets a value indicating whether the content type is a site form content type.
        /// </summary>
        bool IsFormContentType { get; set; }
    }
}
