/*
 * Opens a list workspace for a navigation element, in a window or not, or opens one and uploads
 * data into it, and reports whether workspaces were active.
 */
using System;
using System.Windows;
using DALTETEC.GARSALIX.SharePoint.Client;

namespace DALTETEC.GARSALIX.SharePointExplorer.List
{
    public interface IListWorkspaceService
    {
        void OpenWorkspace(ISPNavigationElement spNavigation, Object sourceFrameworkElement, Boolean openInWindow);

        void OpenWorkspaceAndUploadData(ISPNavigationElement spNavigation, Object sourceFrameworkElement, Object dataObject);

        bool HadActiveWorkspaces();
    }
}
