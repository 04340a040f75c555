/*
 * Holds the list shown by a workspace window and switches that list when the window is navigated.
 * NavigateCommand first offers the target to the current list and keeps that list if it accepts.
 * Otherwise it unloads and drops the current list, builds a new list view model chosen by the
 * element type, loads it, and copies the element's display name and web name into Title and
 * Description. CleanAndNavigateCommand takes the same steps but always starts over. Errors in
 * either command are logged and not rethrown.
 */
using DALTETEC.GARSALIX.Infrastructure.MVVM;
using DALTETEC.GARSALIX.Infrastructure.Logging;
using System;
using System.Windows.Input;
using DALTETEC.GARSALIX.SharePoint.Client;
using Client = DALTETEC.GARSALIX.SharePoint.Client;

namespace DALTETEC.GARSALIX.SharePointExplorer.List.ViewModels
{
    /// <summary>
    /// Passes itself to each list it creates as that list's IListWorkspaceContext.
    /// </summary>
    public class ListWorkspaceViewModel : ViewModel, IListWorkspaceContext
    {
        private ListViewModel list;
        private string title;
        private string description;

        public ListWorkspaceViewModel()
            : base()
        {
            CleanAndNavigateCommand = new Command(CleanAndNavigateCommandExecute, CleanAndNavigateCommandCanExecute);
            NavigateCommand = new Command(NavigateCommandExecute, NavigateCommandCanExecute);
        }

        public string StartupDialogName { get; set; }

        /// <summary>
        /// The setters of List, Title and Description raise a change notification only when the
        /// value actually changes.
        /// </summary>
        public ListViewModel List
        {
            get { return this.list; }
            set
            {
                if (this.list != value)
                {
                    this.list = value;
                    this.NotifyPropertyChanged("List");
                }
            }
        }

        public string Title
        {
            get { return this.title; }
            set
            {
                if (this.title != value)
                {
                    this.title = value;
                    this.NotifyPropertyChanged("Title");
                }
            }
        }

        public string Description
        {
            get { return this.description; }
            set
            {
                if (this.description != value)
                {
                    this.description = value;
                    this.NotifyPropertyChanged("Description");
                }
            }
        }

        // ICommand
        
        public Command CleanAndNavigateCommand { get; private set; }
        public Command NavigateCommand { get; private set; }

        /// <summary>
        /// Only ISPNavigationElement parameters enable the command; null or any other type disables
        /// it.
        /// </summary>
        private bool NavigateCommandCanExecute(object param)
        {
            return (param is ISPNavigationElement);
        }

        private void NavigateCommandExecute(object param)
        {
            try
            {
                ISPNavigationElement spNavigation = param as ISPNavigationElement;

                if (spNavigation != null)
                {
                    if (this.List != null)
                    {
                        // When the current list accepts the element, it handles the navigation
                        // itself and is kept; only the title is refreshed.
                        if (this.List.NavigateCommand.CanExecute(spNavigation))
                        {
                            this.List.NavigateCommand.Execute(spNavigation);
                            this.UpdateTitle(spNavigation);
                            return;
                        }

                        // Otherwise the old list's unload step runs before the reference to it is
                        // cleared.
                        if (this.List.UnloadCommand.CanExecute(null))
                        {
                            this.List.UnloadCommand.Execute(null);
                        }

                        this.List = null;
                    }

                    // Folder and List elements get a ListViewModel, and AllItems elements of the
                    // RecentDocuments client type get a RecentDocumentsListViewModel. Any other
                    // element leaves List null, yet the title below is still updated.
                    if (spNavigation.Type == Client.Models.SPNavigationElementType.Folder ||
                        spNavigation.Type == Client.Models.SPNavigationElementType.List)
                    {
                        this.List = new ListViewModel(spNavigation, this);
                    }
                    else if (
                        spNavigation.Type == Client.Models.SPNavigationElementType.AllItems &&
                        spNavigation.ClientType == Client.Models.SPNavigationElement.ClientTypes.RecentDocuments)
                    {
                        this.List = new RecentDocumentsListViewModel(spNavigation, this);
                    }

                    // Loading starts only after List is assigned, so the change notification for
                    // the new list is raised before it loads.
                    if (this.List != null && this.List.LoadCommand.CanExecute(null))
                    {
                        this.List.LoadCommand.Execute(null);
                    }

                    this.UpdateTitle(spNavigation);
                }
            }
            catch (Exception error)
            {
                Logger.Current.Log(error.ToString(), Category.Exception, Priority.High);
            }
        }
        
        private bool CleanAndNavigateCommandCanExecute(object param)
        {
            return (param is ISPNavigationElement);
        }

        /// <summary>
        /// Same as NavigateCommandExecute except that the current list is never offered the
        /// element, so a new list is always built, even for a target the old list could handle.
        /// </summary>
        private void CleanAndNavigateCommandExecute(object param)
        {
            try
            {
                ISPNavigationElement spNavigation = param as ISPNavigationElement;

                if (spNavigation != null)
                {
                    if (this.List != null)
                    {
                        if (this.List.UnloadCommand.CanExecute(null))
                        {
                            this.List.UnloadCommand.Execute(null);
                        }

                        this.List = null;
                    }
                    
                    if (spNavigation.Type == Client.Models.SPNavigationElementType.Folder ||
                        spNavigation.Type == Client.Models.SPNavigationElementType.List)
                    {
                        this.List = new ListViewModel(spNavigation, this);
                    }
                    else if (
                        spNavigation.Type == Client.Models.SPNavigationElementType.AllItems &&
                        spNavigation.ClientType == Client.Models.SPNavigationElement.ClientTypes.RecentDocuments)
                    {
                        this.List = new RecentDocumentsListViewModel(spNavigation, this);
                    }

                    if (this.List != null && this.List.LoadCommand.CanExecute(null))
                    {
                        this.List.LoadCommand.Execute(null);
                    }

                    this.UpdateTitle(spNavigation);
                }
            }
            catch (Exception error)
            {
                Logger.Current.Log(error.ToString(), Category.Exception, Priority.High);
            }
        }
        
        private void UpdateTitle(ISPNavigationElement navigation)
        {
            // A null element leaves Title and Description unchanged.
            if (navigation != null)
            {
                this.Title = navigation.DisplayName;
                this.Description = navigation.WebName;
            }
        }

        // IListWorkspaceContext
        ICommand IListWorkspaceContext.NavigateCommand { get { return this.NavigateCommand; } }
    }
}
