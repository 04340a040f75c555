/*
 * Concrete link node that adds nothing to the shared navigation node state.
 */
namespace DALTETEC.GARSALIX.SharePoint.Client.Models
{
    public class SPNavigationLinkNode : SPNavigationNode, ISPNavigationLinkNode
    {
        #region Constructors

        public SPNavigationLinkNode(){}

        #endregion
    }
}
