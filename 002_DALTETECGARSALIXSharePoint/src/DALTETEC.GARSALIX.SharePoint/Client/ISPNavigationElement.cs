/*
 * Describes one entry of the navigation tree, which may be a web, list, folder or link, with the
 * list and view names that go with it. ISPListService.LoadList takes such an element to load its
 * list.
 */
using System;
using DALTETEC.GARSALIX.SharePoint.Client.Models;
using DALTETEC.GARSALIX.SharePoint.WebServices;

namespace DALTETEC.GARSALIX.SharePoint.Client
{
    /// <summary>
    /// Represents a navigation item (web, list, folder, link).
    /// </summary>
    public interface ISPNavigationElement
    {
        Guid Id { get; set; }

        string DisplayName { get; set; }

        string Url { get; set; }

        SPNavigationElementType Type { get; set; }

        WebServiceContract WebServiceContract { get; set; }

        /// <summary>
        /// The concrete SPNavigationElementCollection, so elements nest to form the tree.
        /// </summary>
        SPNavigationElementCollection Children { get; set; }

        string InternalName { get; set; }

        string BaseTemplate { get; set; }

        string BaseType { get; set; }

        string RootFolderUrl { get; set; }

        string ListName { get; set; }

        string ViewName { get; set; }

        string WebName { get; set; }

        string ClientType { get; set; }

        string Description { get; set; }

        /// <summary>
        /// A string, not a bool.
        /// </summary>
        string IsExpanded { get; set; }

        ISPNavigationElement Clone();
    }
}
