using System.Collections.Generic;

namespace DALTETEC.GARSALIX.SharePoint.Client
{
    /// <summary>
    /// Represents a collection of recently used documents.
    /// </summary>
    public interface ISPRecentDocumentCollection : ICollection<ISPRecentDocument>
    {
        /// <summary>
        /// This gives positional access alongside the plain ICollection members.
        /// </summary>
        ISPRecentDocument this[int index] { get; set; }
    }
}
