using System;
using System.Collections.Generic;
using System.Threading;

namespace DALTETEC.GARSALIX.SharePoint.Client
{
    /// <summary>
    /// Represents an SPNavigation data service abstraction layer.
    /// </summary>
    public interface ISPNavigationService
    {
        /// <summary>Loads navigation element based on the URL provided.</summary>
        ISPNavigationElement LoadWebNode(Uri webUri, CancellationToken cancellationToken);

        /// <summary>Reloads a web navigation element.</summary>
        ISPNavigationElement LoadWebNode(ISPNavigationElement webNode, CancellationToken cancellationToken);

        /// <summary>Loads the sites and groups followed by the current user.</summary>
        ISPNavigationElementCollection LoadFollowedSitesAndGroups(string webUrl, IList<string> exclusions, CancellationToken cancellationToken);

        /// <summary>Loads the navigation element children of a web.</summary>
        ISPNavigationElementCollection LoadWebElementChildren(
            ISPNavigationElement parentElement,
            bool resolveSharxXNavigation,
            bool resolveQuickLaunchNavigation,
            bool resolveListsWhenQuickLaunchIsDisabledOrEmpty,
            bool resolveSubwebsWhenQuickLaunchIsDisabledOrEmpty,
            IList<string> exclusions,
            CancellationToken cancellationToken);

        /// <summary>Loads the folders of a list or of a folder.</summary>
        ISPNavigationElementCollection LoadListOrFolderElementChildren(ISPNavigationElement parentElement, bool reqursive, IList<string> exclusions, CancellationToken cancellationToken);

        /// <summary>Gets a value indicating whether a list has folders.</summary>
        bool ListHasFolders(ISPNavigationElement spNavigation, CancellationToken cancellationToken);
    }
}
