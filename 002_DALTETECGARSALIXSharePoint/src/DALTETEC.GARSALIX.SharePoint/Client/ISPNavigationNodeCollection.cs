/*
 * An ICollection of navigation nodes that adds lookup by position or by URL, Insert at a position
 * and AddRange.
 */
using System.Collections.Generic;

namespace DALTETEC.GARSALIX.SharePoint.Client
{
    /// <summary>
    /// Represents a collection of navigation nodes.
    /// </summary>
    public interface ISPNavigationNodeCollection : ICollection<ISPNavigationNode>
    {
        ISPNavigationNode this[int index] { get; set; }

        /// <summary>
        /// Get-only, so a node can be found by its URL but not replaced through it.
        /// </summary>
        ISPNavigationNode this[string url] { get; }

        void Insert(int index, ISPNavigationNode node);

        void AddRange(IEnumerable<ISPNavigationNode> nodes);
    }
}
