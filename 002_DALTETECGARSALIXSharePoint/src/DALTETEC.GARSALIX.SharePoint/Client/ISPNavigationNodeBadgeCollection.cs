using System.Collections.Generic;

namespace DALTETEC.GARSALIX.SharePoint.Client
{
    /// <summary>
    /// Represents the badges of a navigation node.
    /// </summary>
    public interface ISPNavigationNodeBadgeCollection : ICollection<ISPNavigationNodeBadge>
    {

    }
}
