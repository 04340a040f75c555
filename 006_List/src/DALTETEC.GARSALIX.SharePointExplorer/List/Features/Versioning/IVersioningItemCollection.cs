/*
 * A collection of versioning items that adds nothing to ICollection.
 */
using System.Collections.Generic;

namespace DALTETEC.GARSALIX.SharePointExplorer.List.Features.Versioning
{
    public interface IVersioningItemCollection : ICollection<IVersioningItem>
    {
    }
}
