namespace DALTETEC.GARSALIX.SharePoint.Client
{
    /// <summary>
    /// Represents a link node of the navigation tree.
    /// </summary>
    public interface ISPNavigationLinkNode : ISPNavigationNode
    {
        ISPNavigationNodeBadgeCollection Badges { get; set; }

        /// <summary>
        /// This points up the tree, while ChildNodes points down.
        /// </summary>
        ISPNavigationNode ParentNode { get; set; }
    }
}
