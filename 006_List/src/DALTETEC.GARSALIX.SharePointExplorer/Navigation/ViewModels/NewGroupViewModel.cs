/*
 * Backs the dialog that creates a navigation group. The load command takes the
 * NavigationViewModel, which is used only to close the dialog. The save command checks the title
 * and builds a group element. It adds the element to DestinationGroup when that is a navigation
 * group, and otherwise to the root collection of the cache service. It then saves the cache and
 * closes the dialog. Errors are logged rather than thrown.
 */
using System;
using DALTETEC.GARSALIX.Infrastructure.Logging;
using DALTETEC.GARSALIX.Infrastructure.MVVM;
using DALTETEC.GARSALIX.SharePoint.Client.Models;

namespace DALTETEC.GARSALIX.SharePointExplorer.Navigation.ViewModels
{
    /// <summary>
    /// The view model of the 'new group' dialog: adds a navigation group to a group or to the root of the saved navigation.
    /// </summary>
    public class NewGroupViewModel : ViewModel
    {
        #region Variables

        private NavigationItemGroupViewModel destinationGroup;
        private string groupTitle;
        private bool hasError;

        #endregion

        #region Constructor

        public NewGroupViewModel(INavigationCacheService navigationCacheService)
        {
            this.NavigationCacheService = navigationCacheService;

            this.LoadCommand = new Command(LoadCommandExecute, LoadCommandCanExecute);
            this.SaveCommand = new Command(SaveCommandExecute, SaveCommandCanExecute);
        }

        #endregion

        #region Properties

        public INavigationCacheService NavigationCacheService { get; private set; }

        public NavigationViewModel Navigation { get; set; }

        public NavigationItemGroupViewModel DestinationGroup
        {
            get { return this.destinationGroup; }
            set
            {
                if (this.destinationGroup != value)
                {
                    this.destinationGroup = value;
                    NotifyPropertyChanged("DestinationGroup");
                }
            }
        }

        public string GroupTitle
        {
            get { return this.groupTitle; }
            set
            {
                if (this.groupTitle != value)
                {
                    this.groupTitle = value;
                    // Any edit to the title clears a previous empty-title error.
                    this.HasError = false;
                    NotifyPropertyChanged("GroupTitle");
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
            this.Navigation = param as NavigationViewModel;
        }

        private bool SaveCommandCanExecute(object param)
        {
            // Only the service is checked here, so the button stays enabled while the title is
            // empty and the check happens on execute.
            return this.NavigationCacheService != null;
        }

        private void SaveCommandExecute(object param)
        {
            try
            {
                // A null, empty or whitespace title sets HasError. The GroupTitle notice is raised
                // again, though the value is unchanged, so bindings on the title re-evaluate.
                if (String.IsNullOrWhiteSpace(this.GroupTitle))
                {
                    this.HasError = true;
                    this.NotifyPropertyChanged("GroupTitle");
                    return;
                }

                // Both DisplayName and InternalName take the title as typed, without trimming.
                // IsExpanded is stored as the string form of true.
                var group = new SPNavigationElement
                {
                    BaseType = SPNavigationElement.ClientTypes.NavigationGroup,
                    ClientType = SPNavigationElement.ClientTypes.NavigationGroup,
                    Children = new SPNavigationElementCollection(),
                    DisplayName = this.GroupTitle,
                    InternalName = this.GroupTitle,
                    IsExpanded = bool.TrueString,
                    Type = SPNavigationElementType.GROUP
                };

                // The group goes to the root when no group is chosen or the chosen item is not a
                // navigation group.
                if (this.DestinationGroup != null && this.DestinationGroup.IsNavigationGroup)
                {
                    this.DestinationGroup.ObservableSPNavigationElements.Add(group);
                }
                else
                {
                    this.NavigationCacheService.SPNavigationElements.Add(group);
                }

                if (this.NavigationCacheService.SaveCommand.CanExecute(null))
                {
                    this.NavigationCacheService.SaveCommand.Execute(null);
                }

                // Navigation is null when the load command did not get a NavigationViewModel; the
                // group is still added and saved, but the dialog stays open.
                if (this.Navigation != null && this.Navigation.CloseDialogCommand.CanExecute(null))
                {
                    this.Navigation.CloseDialogCommand.Execute(null);
                }
            }
            catch (Exception exception)
            {
                // When adding or saving throws, the exception is logged and the dialog stays open.
                Logger.Current.Log(exception);
            }
        }

        #endregion
    }
}
