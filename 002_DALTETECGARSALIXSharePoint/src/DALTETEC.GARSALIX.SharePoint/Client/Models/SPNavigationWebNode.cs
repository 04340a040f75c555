/*
 * Declares a web navigation node that adds no members of its own to SPNavigationNode.
 */
namespace DALTETEC.GARSALIX.SharePoint.Client.Models {
    public class SPNavigationWebNode : SPNavigationNode, ISPNavigationWebNode {

        public SPNavigationWebNode() {
        }

    }

}
