namespace DALTETEC.GARSALIX.SharePoint.Client
{
    /// <summary>
    /// Represents a badge shown on a navigation node.
    /// </summary>
    public interface ISPNavigationNodeBadge
    {
        string Id { get; set; }

        /// <summary>
        /// The value is untyped, so readers must know its type from the badge Id.
        /// </summary>
        object Value { get; set; }
    }
}
