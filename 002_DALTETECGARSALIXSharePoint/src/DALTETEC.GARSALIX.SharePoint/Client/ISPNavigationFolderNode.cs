namespace DALTETEC.GARSALIX.SharePoint.Client
{
    /// <summary>
    /// Represents a folder node of the navigation tree.
    /// </summary>
    public interface ISPNavigationFolderNode : ISPNavigationListNode
    {

    }
}
