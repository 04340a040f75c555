using System;

namespace DALTETEC.GARSALIX.SharePoint.Client
{
    /// <summary>
    /// Represents a document found by a search.
    /// </summary>
    public interface ISPSearchResult
    {
        string Title { get; set; }

        string Description { get; set; }

        string Path { get; set; }

        int Rank { get; set; }

        DateTime Write { get; set; }

        int Size { get; set; }

        string WorkId { get; set; }

        /// <summary>
        /// Results may be non-documents, so check this before treating Path as a file.
        /// </summary>
        bool IsDocument { get; set; }
    }
}
