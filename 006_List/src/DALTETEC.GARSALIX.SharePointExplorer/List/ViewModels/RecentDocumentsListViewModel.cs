/*
 * Presents a recent-documents list inside the list workspace, supplying its own set of commands on
 * top of the base list view model. Load creates a single recent-documents view and loads it,
 * unload cancels pending work, and reload asks the workspace to clean and navigate to this list's
 * navigation again. Navigation into items or a parent is always unavailable. Features run only for
 * the three named feature strings, reading each selected item's OriginalPath value to open a
 * document, copy hyperlinks or email them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DALTETEC.GARSALIX.Infrastructure;
using DALTETEC.GARSALIX.Infrastructure.MVVM;
using DALTETEC.GARSALIX.SharePoint.Client;
using DALTETEC.GARSALIX.Infrastructure.Logging;
using DALTETEC.GARSALIX.SharePointExplorer.List.Features.Clipboard;
using DALTETEC.GARSALIX.SharePointExplorer.List.Features.Email;
using DALTETEC.GARSALIX.SharePointExplorer.List.Features.Open;
using DALTETEC.GARSALIX.Infrastructure.Composition;
using DALTETEC.GARSALIX.SharePointExplorer.List.Features;
using DALTETEC.GARSALIX.Infrastructure.Controls;

namespace DALTETEC.GARSALIX.SharePointExplorer.List.ViewModels
{
    public class RecentDocumentsListViewModel : ListViewModel
    {
        public RecentDocumentsListViewModel(ISPNavigationElement navigation, ListWorkspaceViewModel workspaceWindow)
            : base(navigation, workspaceWindow)
        {
            // Identifies this list as the recent-documents type to the base class.
            CustomListTypeName = "RecentDocuments";

            this.LoadCommand = new Command(LoadCommandExecute, LoadCommandCanExecute);
            this.UnloadCommand = new Command(UnloadCommandExecute, UnloadCommandCanExecute);
            this.ReloadCommand = new Command(ReloadCommandExecute, ReloadCommandCanExecute);
            this.NavigateCommand = new Command(NavigateCommandExecute, NavigateCommandCanExecute);
            this.NavigateToParentCommand = new Command(NavigateToParentCommandExecute, NavigateToParentCommandCanExecute);
            this.RunFeatureCommand = new Command(RunFeatureCommandExecute, RunFeatureCommandCanExecute);
        }

        /// <summary>
        /// Loading is offered only while no view has been created, so a second load does nothing.
        /// </summary>
        private bool LoadCommandCanExecute(object param)
        {
            return (this.SelectedView == null);
        }

        private void LoadCommandExecute(object param)
        {
            try
            {
                if (this.SelectedView == null)
                {
                    RecentDocumentsViewViewModel recentDocumentsViewViewModel = new RecentDocumentsViewViewModel(this);
                    this.SelectedView = recentDocumentsViewViewModel;
                    // The new view's own LoadCommand is run right after it is selected, so its
                    // content loads as part of this list's load.
                    if (this.SelectedView.LoadCommand.CanExecute(null))
                    {
                        this.SelectedView.LoadCommand.Execute(null);
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Current.Log(e.ToString(), Category.Unexpected, Priority.Medium);
            }
        }

        private bool UnloadCommandCanExecute(object param)
        {
            return true;
        }

        /// <summary>
        /// Cancels the shared token before clearing IsLoaded; any exception here is swallowed
        /// without logging.
        /// </summary>
        private void UnloadCommandExecute(object param)
        {
            try
            {
                this.CancellationTokenSource.Cancel();

                if (this.IsLoaded)
                {
                    this.IsLoaded = false;
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Depends entirely on the workspace: without one, reload is unavailable.
        /// </summary>
        private bool ReloadCommandCanExecute(object param)
        {
            return (this.Workspace != null && this.Workspace.CleanAndNavigateCommand.CanExecute(this.Navigation));
        }

        private void ReloadCommandExecute(object param)
        {
            if (this.Workspace != null && this.Workspace.CleanAndNavigateCommand.CanExecute(this.Navigation))
            {
                this.Workspace.CleanAndNavigateCommand.Execute(this.Navigation);
            }
        }

        /// <summary>
        /// Always false, so binding this command disables navigation into items for this list.
        /// </summary>
        private bool NavigateCommandCanExecute(object param)
        {
            return false;
        }

        private void NavigateCommandExecute(object param)
        {
        }

        private bool NavigateToParentCommandCanExecute(object param)
        {
            return false;
        }

        private void NavigateToParentCommandExecute(object param)
        {            
        }

        /// <summary>
        /// Any feature name other than these three, or a null parameter, leaves the feature
        /// disabled.
        /// </summary>
        private bool RunFeatureCommandCanExecute(object param)
        {
            if (param != null)
            {
                string featureName = param.ToString();
                switch (featureName)
                {
                    case "OpenDocumentOrFolderFeature":
                    case "CopyHyperlinksFeature":
                    case "EmailHyperlinksFeature":
                        return true;
                }
            }

            return false;
        }

        private void RunFeatureCommandExecute(object param)
        {
            try
            {
                if (param != null)
                {
                    string featureName = param.ToString();
                    switch (featureName)
                    {
                        case "OpenDocumentOrFolderFeature":
                            {
                                // Only the first selected item is opened, even when several are
                                // selected; an item without a string OriginalPath is skipped
                                // silently.
                                RecentDocumentsItemViewModel recentDocumentsItemViewModel = this.SelectedView.Selection.FirstOrDefault() as RecentDocumentsItemViewModel;
                                if (recentDocumentsItemViewModel != null)
                                {
                                    string url = recentDocumentsItemViewModel.SPRecentDocument["OriginalPath"] as string;
                                    if (url != null)
                                    {
                                        ServiceLocator.Current.GetInstance<IOpenDocumentService>().OpenDocument(url);
                                    }
                                }
                                break;
                            }

                        case "CopyHyperlinksFeature":
                            {
                                // An empty URL list skips the clipboard call rather than copying
                                // nothing.
                                ICollection<string> urls = this.GetUrlsFromSelectedItems();
                                if (urls.Count > 0)
                                {
                                    ServiceLocator.Current.GetInstance<IClipboardService>().CopyHyperlinks(urls);
                                }
                                break;
                            }

                        case "EmailHyperlinksFeature":
                            {
                                ICollection<string> urls = this.GetUrlsFromSelectedItems();
                                if (urls.Count > 0)
                                {
                                    ServiceLocator.Current.GetInstance<IEmailService>().EmailHyperlinks(urls);
                                }
                                break;
                            }
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Current.Log(e.ToString(), Category.Unexpected, Priority.High);
            }
        }

        /// <summary>
        /// Collects an absolute URL for each selected recent-document item with a string
        /// OriginalPath, skipping other items and returns an empty list when there is no selection.
        /// </summary>
        private ICollection<string> GetUrlsFromSelectedItems()
        {
            List<string> urlList = new List<string>();

            ItemSelectionViewModel selection = this.SelectedView.Selection;
            if (selection != null)
            {
                foreach (var item in selection)
                {
                    RecentDocumentsItemViewModel recentDocumentsItemViewModel = item as RecentDocumentsItemViewModel;
                    if (recentDocumentsItemViewModel != null)
                    {
                        string url = recentDocumentsItemViewModel.SPRecentDocument["OriginalPath"] as string;
                        if (url != null)
                        {
                            // A path that is not a valid absolute URI throws here; that exception
                            // reaches the feature command's handler and is logged, so no URLs are
                            // copied or emailed for that run. AbsoluteUri returns the escaped
                            // form, so a space in a path becomes %20.
                            Uri itemUri = new Uri(url);
                            urlList.Add(itemUri.AbsoluteUri);
                        }
                    }
                }
            }

            return urlList;
        }
    }
}
