/*
 * Describes a node of the navigation tree. ChildNodes holds its children, and the list, folder and
 * link node interfaces extend it with further properties.
 */
using System;
using DALTETEC.GARSALIX.SharePoint.WebServices;

namespace DALTETEC.GARSALIX.SharePoint.Client
{
    /// <summary>
    /// Represents a node of the navigation tree.
    /// </summary>
    public interface ISPNavigationNode
    {
        Guid ClientId { get; set; }

        string Title { get; set; }

        string Description { get; set; }

        string Url { get; set; }

        ISPNavigationNodeCollection ChildNodes { get; set; }

        WebServiceContract WebServiceContract { get; set; }
    }
}
