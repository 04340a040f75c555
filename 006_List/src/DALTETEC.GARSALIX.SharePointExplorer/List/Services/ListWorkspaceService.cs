/*
 * Opens, reuses and reports on list workspace windows. OpenWorkspace either creates a new window
 * or reuses the first open workspace that can navigate content, brings it forward and navigates it
 * to the given element. OpenWorkspaceAndUploadData does the same after attaching upload data and a
 * startup dialog name to the view model. Existing workspaces are found by scanning
 * Application.Current.Windows, and new ones come from the service locator.
 */
using DALTETEC.GARSALIX.Infrastructure.Composition;
using DALTETEC.GARSALIX.Infrastructure.Controls;
using DALTETEC.GARSALIX.SharePoint.Client;
using DALTETEC.GARSALIX.SharePointExplorer.List.Features.Upload;
using DALTETEC.GARSALIX.SharePointExplorer.List.Views;
using System.Windows;

namespace DALTETEC.GARSALIX.SharePointExplorer.List.Services
{
    public class ListWorkspaceService : IListWorkspaceService
    {
        public ListWorkspaceService()
        {
        }

        public void OpenWorkspace(ISPNavigationElement spNavigation, object source, bool openInNewWindow)
        {
            // A new-window request always creates a fresh instance and never reuses an open
            // workspace.
            if (openInNewWindow) // create new ListWorkspace
            {
                var listWorkspace = ServiceLocator.Current.GetInstance<ListWorkspace>();
                listWorkspace.IsNewWindow = true;
                WindowManager.AttachToLastActiveHostAndShow(listWorkspace, true, true);

                // Navigation runs after the window is shown and is skipped when the command
                // rejects the element, which leaves the window shown without navigating.
                if (listWorkspace.ViewModel.NavigateCommand.CanExecute(spNavigation))
                {
                    listWorkspace.ViewModel.NavigateCommand.Execute(spNavigation);
                }

                return;
            }

            var workspace = this.GetOrCreateListWorkspace();

            if (workspace != null)
            {
                // A reused workspace may be hidden or minimized, so it is shown and restored
                // before Activate brings it forward.
                if (!workspace.IsVisible)
                {
                    WindowManager.AttachToLastActiveHostAndShow(workspace, true, true);
                }

                if (workspace.WindowState == System.Windows.WindowState.Minimized)
                {
                    workspace.WindowState = System.Windows.WindowState.Normal;
                }

                workspace.Activate();

                if (workspace.ViewModel.NavigateCommand.CanExecute(spNavigation))
                {
                    workspace.ViewModel.NavigateCommand.Execute(spNavigation);
                }
            }
        }

        public void OpenWorkspaceAndUploadData(ISPNavigationElement spNavigation, object source, object data)
        {
            var workspace = this.GetOrCreateListWorkspace();

            // Tag and StartupDialogName are assigned before the window is shown and navigated, and
            // the show call is made whether or not the workspace is already visible.
            workspace.ViewModel.Tag = data;
            workspace.ViewModel.StartupDialogName = ViewNames.UploadDialog;

            WindowManager.AttachToLastActiveHostAndShow(workspace, true, true);

            if (workspace.ViewModel.NavigateCommand.CanExecute(spNavigation))
            {
                workspace.ViewModel.NavigateCommand.Execute(spNavigation);
            }
        }

        private ListWorkspace GetOrCreateListWorkspace()
        {
            var workspace = this.GetExistingWorkspace();

            if (workspace == null)
            {
                workspace = ServiceLocator.Current.GetInstance<ListWorkspace>();
            }

            return workspace;
        }

        /// <summary>
        /// Returns the first ListWorkspace in Application.Windows order whose CanNavigateContent is
        /// true, or null if there is none.
        /// </summary>
        private ListWorkspace GetExistingWorkspace()
        {
            ListWorkspace currentWorkspace = null;

            foreach (var window in Application.Current.Windows)
            {
                if (window is ListWorkspace)
                {
                    var workspace = window as ListWorkspace;

                    if (workspace.CanNavigateContent)
                    {
                        currentWorkspace = workspace;
                        break;
                    }
                }
            }

            return currentWorkspace;
        }

        /// <summary>
        /// Returns true when any ListWorkspace window is open, whatever its visibility or
        /// CanNavigateContent.
        /// </summary>
        public bool HadActiveWorkspaces()
        {
            bool had = false;

            foreach (var window in Application.Current.Windows)
            {
                if (window is ListWorkspace)
                {
                    had = true;
                    break;
                }
            }

            return had;
        }
    }
}
