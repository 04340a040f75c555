/*
 * An ICollection of concrete SPNavigationElement objects that adds lookup by position or by URL,
 * Insert at a position and AddRange.
 */
using System.Collections.Generic;
using DALTETEC.GARSALIX.SharePoint.Client.Models;

namespace DALTETEC.GARSALIX.SharePoint.Client
{
    /// <summary>
    /// Represents a collection of navigation items.
    /// </summary>
    public interface ISPNavigationElementCollection : ICollection<SPNavigationElement>
    {
        SPNavigationElement this[int index] { get; set; }

        /// <summary>
        /// Unlike in ISPNavigationNodeCollection, this URL indexer can also be set.
        /// </summary>
        SPNavigationElement this[string url] { get; set; }

        void Insert(int index, SPNavigationElement element);

        void AddRange(IEnumerable<SPNavigationElement> collection);
    }
}
