namespace DALTETEC.GARSALIX.SharePoint.Client
{
    /// <summary>
    /// Specifies a permission of a user on a web or list (values as in Microsoft.SharePoint.Client.PermissionKind).
    /// </summary>
    public enum PermissionKind
    {
        /// <summary>
        /// Create and delete lists, add or remove columns and views of a list.
        /// </summary>
        ManageLists = 12
    }
}
