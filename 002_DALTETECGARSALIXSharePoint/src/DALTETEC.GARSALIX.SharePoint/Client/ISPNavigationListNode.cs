namespace DALTETEC.GARSALIX.SharePoint.Client
{
    /// <summary>
    /// Represents a list node of the navigation tree.
    /// </summary>
    public interface ISPNavigationListNode : ISPNavigationNode
    {
        /// <summary>
        /// All list details, including base type and template, are kept as strings.
        /// </summary>
        string ListBaseType { get; set; }

        string ListBaseTemplate { get; set; }

        string ListInternalName { get; set; }

        string ListTitle { get; set; }

        string ListRootFolderUrl { get; set; }
    }
}
