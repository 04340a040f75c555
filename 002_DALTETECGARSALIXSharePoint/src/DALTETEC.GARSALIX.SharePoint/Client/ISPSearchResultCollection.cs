using System.Collections.Generic;
using DALTETEC.GARSALIX.SharePoint.Client.Models;

namespace DALTETEC.GARSALIX.SharePoint.Client
{
    /// <summary>
    /// Represents the documents found by a search.
    /// </summary>
    public interface ISPSearchResultCollection : ICollection<ISPSearchResult>
    {
        /// <summary>
        /// Status belongs to the whole search, so an empty collection can still report an outcome.
        /// </summary>
        SPSearchStatus Status { get; set; }

        ISPSearchResult this[int index] { get; set; }
    }
}
