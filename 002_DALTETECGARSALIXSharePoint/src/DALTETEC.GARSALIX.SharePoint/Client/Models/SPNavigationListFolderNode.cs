/*
 * Navigation nodes for SharePoint lists, carrying the list's base type, template, internal name,
 * title and root folder URL as strings. The folder node adds no members, so only its type tells it
 * apart from a list node.
 */
namespace DALTETEC.GARSALIX.SharePoint.Client.Models
{
    public class SPNavigationListNode : SPNavigationNode, ISPNavigationListNode
    {
        public SPNavigationListNode()
            : base()
        {
        }

        public string ListBaseType
        {
            get;
            set;
        }

        public string ListBaseTemplate
        {
            get;
            set;
        }

        public string ListInternalName
        {
            get;
            set;
        }

        public string ListTitle
        {
            get;
            set;
        }

        public string ListRootFolderUrl
        {
            get;
            set;
        }
    }

    public class SPNavigationFolderNode : SPNavigationListNode, ISPNavigationFolderNode
    {
        public SPNavigationFolderNode()
            : base()
        {
        }
    }
}
