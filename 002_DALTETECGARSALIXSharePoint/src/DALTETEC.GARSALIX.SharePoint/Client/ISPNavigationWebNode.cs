namespace DALTETEC.GARSALIX.SharePoint.Client
{
    /// <summary>
    /// Represents a web node of the navigation tree.
    /// </summary>
    public interface ISPNavigationWebNode : ISPNavigationNode
    {

    }
}
