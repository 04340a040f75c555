/*
 * View model for a dialog that saves a navigation item as a link in the navigation cache. Load
 * reads the item from the navigation's DialogData and proposes a link title. Save validates that
 * title, clones the item's SharePoint element under the new name and adds it either to the chosen
 * navigation group or to the top level. It then persists the cache and closes the dialog. A blank
 * title sets HasError instead of saving.
 */
using System;
using System.Collections.Generic;
using DALTETEC.GARSALIX.Infrastructure.MVVM;
using DALTETEC.GARSALIX.Infrastructure.Logging;
using DALTETEC.GARSALIX.SharePoint.Client;
using DALTETEC.GARSALIX.SharePoint.Client.Models;

namespace DALTETEC.GARSALIX.SharePointExplorer.Navigation.ViewModels
{
    public class SaveToViewModel : ViewModel
    {
        #region Variables
        
        private NavigationViewModel navigation;
        private NavigationItemViewModelBase navigationItem;
        /// <summary>
        /// Optional target. When it is null or not a navigation group, the link goes to the top
        /// level of the cache.
        /// </summary>
        private NavigationItemGroupViewModel destinationGroup;

        private string linkTitle;
        private bool hasError;

        #endregion

        #region Constructor

        public SaveToViewModel()
        {
            this.LoadCommand = new Command(LoadCommandExecute, LoadCommandCanExecute);
            this.SaveCommand = new Command(SaveCommandExecute, SaveCommandCanExecute);
        }

        #endregion

        #region Properties

        public NavigationViewModel Navigation
        {
            get { return this.navigation; }
            set
            {
                if (this.navigation != value)
                {
                    this.navigation = value;
                }
            }
        }

        public NavigationItemViewModelBase NavigationItem
        {
            get { return this.navigationItem; }
            set
            {
                if (this.navigationItem != value)
                {
                    this.navigationItem = value;
                    NotifyPropertyChanged("NavigationItem");
                }
            }
        }

        public NavigationItemGroupViewModel DestinationGroup
        {
            get { return destinationGroup; }
            set
            {
                if (destinationGroup != value)
                {
                    destinationGroup = value;
                    NotifyPropertyChanged("DestinationGroup");
                }
            }
        }

        public string LinkTitle
        {
            get { return this.linkTitle; }
            set
            {
                if (this.linkTitle != value)
                {
                    this.linkTitle = value;
                    // Editing the title clears any earlier validation error, so the error shows
                    // only until the user types.
                    this.HasError = false;
                    NotifyPropertyChanged("LinkTitle");
                }
            }
        }

        public bool HasError
        {
            get { return this.hasError; }
            set
            {
                if (this.hasError != value)
                {
                    this.hasError = value;
                    NotifyPropertyChanged("HasError");
                }
            }
        }

        #endregion

        #region Commands

        public Command SaveCommand { get; private set; }

        #endregion

        #region Commands actions

        private bool LoadCommandCanExecute(object param)
        {
            return true;
        }

        private void LoadCommandExecute(object param)
        {
            try
            {
                this.Navigation = param as NavigationViewModel;
                if (this.Navigation != null)
                {
                    this.NavigationItem = this.Navigation.DialogData as NavigationItemViewModelBase;
                }

                if (this.NavigationItem != null)
                {
                    // The proposed title is the item title followed by " - WebName" and, for
                    // lists, " - ListName". Example: Title "Docs", WebName "Team", list name
                    // "Shared" gives "Docs - Team - Shared". Blank parts are left out.
                    this.LinkTitle = this.NavigationItem.Title;
                    ISPNavigationElement navigationItemSpNavigationElement = this.NavigationItem.SPNavigationElement;
                    if (navigationItemSpNavigationElement != null)
                    {
                        string propertiesInfo = string.Empty;
                        if (!string.IsNullOrWhiteSpace(navigationItemSpNavigationElement.WebName))
                        {
                            propertiesInfo += string.Format(" - {0}", navigationItemSpNavigationElement.WebName);
                        }
                        if (navigationItemSpNavigationElement.Type == SPNavigationElementType.List && 
                            !string.IsNullOrWhiteSpace(navigationItemSpNavigationElement.ListName))
                        {
                            propertiesInfo += string.Format(" - {0}", navigationItemSpNavigationElement.ListName);
                        }

                        if (!string.IsNullOrWhiteSpace(propertiesInfo))
                        {
                            this.LinkTitle += propertiesInfo;
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                Logger.Current.Log(exception.ToString(), Category.Exception, Priority.High);
            }
        }

        private bool SaveCommandCanExecute(object param)
        {
            // Saving requires a loaded item that has a SharePoint element; a blank title is
            // checked only inside Execute.
            return ( this.NavigationItem != null ) && ( this.NavigationItem.SPNavigationElement != null );
        }

        private void SaveCommandExecute(object param)
        {
            try
            {
                if (!string.IsNullOrWhiteSpace(this.LinkTitle))
                {
                    ISPNavigationElement originalSpNavigationElement = this.navigationItem.SPNavigationElement;
                    if (originalSpNavigationElement != null)
                    {
                        // The clone is changed instead of the original element, so the tree item
                        // keeps its own name and state.
                        ISPNavigationElement spNavigationElement = originalSpNavigationElement.Clone();
                        spNavigationElement.DisplayName = this.LinkTitle;
                        // Expansion state and children are cleared, so the saved link stores only
                        // the element itself, not a copy of the subtree below it.
                        spNavigationElement.IsExpanded = null;
                        spNavigationElement.Children = null;

                        if (this.DestinationGroup != null && this.DestinationGroup.IsNavigationGroup)
                        {
                            this.DestinationGroup.ObservableSPNavigationElements.Add(spNavigationElement);
                        }
                        else
                        { 
                            this.Navigation.NavigationCacheService.SPNavigationElements.Add(spNavigationElement);
                        }

                        // The cache is persisted right after the add, so the new link is written
                        // out before the dialog closes.
                        if (this.Navigation.NavigationCacheService.SaveCommand.CanExecute(null))
                        {
                            this.Navigation.NavigationCacheService.SaveCommand.Execute(null);
                        }
                    }

                    // The dialog closes only when the title is valid.
                    if (this.Navigation.CloseDialogCommand.CanExecute(null))
                    {
                        this.Navigation.CloseDialogCommand.Execute(null);
                    }
                }
                else
                {
                    this.HasError = true;
                    // HasError changes first, then LinkTitle is raised again even though it did
                    // not change, so bindings re-read the title along with the error flag.
                    this.NotifyPropertyChanged("LinkTitle");
                }
            }
            catch (Exception exception)
            {
                Logger.Current.Log(exception);
            }
        }

        #endregion
    }
}
