/*
 * Backs a flyout that renames a navigation link and saves the change through the navigation cache
 * service. LoadCommand must run first with the NavigationViewModel: it takes that model's
 * CloseDialogCommand and, if its DialogData is a NavigationItemViewModel, the item and its current
 * title. SaveSiteToCacheCommand stays disabled until an item is loaded. It then writes a non-blank
 * LinkTitle into the item and its SharePoint navigation element, runs the cache's SaveCommand and
 * closes the flyout. Validation goes through IDataErrorInfo, which reports only on LinkTitle.
 */
using System;
using System.ComponentModel;
using System.Windows;
using DALTETEC.GARSALIX.Infrastructure.IO;
using DALTETEC.GARSALIX.Infrastructure.Logging;
using DALTETEC.GARSALIX.Infrastructure.MVVM;
using DALTETEC.GARSALIX.SharePoint;
using DALTETEC.GARSALIX.SharePoint.Client;

namespace DALTETEC.GARSALIX.SharePointExplorer.Navigation.ViewModels
{
    public class RenameLinkFlyoutViewModel : ViewModel, IDataErrorInfo
    {
        #region Fields

        private NavigationItemViewModel navigationItem;
        private string linkTitle;
        private bool hasError;

        #endregion Fields

        #region Constructors

        public RenameLinkFlyoutViewModel(INavigationCacheService navigationCacheService)
        {
            NavigationCacheService = navigationCacheService;
            
            LoadCommand = new Command(LoadCommandExecute, LoadCommandCanExecute);
            CloseCommand = new Command(CloseCommandExecute, CloseCommandCanExecute);            
            SaveSiteToCacheCommand = new Command(SaveSiteToCacheCommandExecute, SaveSiteToCacheCommandCanExecute);
        }

        #endregion Constructors

        #region Services

        public INavigationCacheService NavigationCacheService
        {
            get;
            private set;
        }

        #endregion"

        #region Public Properties
        
        public NavigationItemViewModel NavigationItem
        {
            get
            {
                return this.navigationItem;
            }
            set
            {
                if (this.navigationItem != value)
                {
                    this.navigationItem = value;
                    this.NotifyPropertyChanged("NavigationItem");
                }
            }
        }

        public string LinkTitle
        {
            get
            {
                return this.linkTitle;
            }
            set
            {
                if (this.linkTitle != value)
                {
                    this.linkTitle = value;
                    this.NotifyPropertyChanged("LinkTitle");
                }
            }
        }

        public bool HasError
        {
            get
            {
                return this.hasError;
            }
            set
            {
                if (this.hasError != value)
                {
                    this.hasError = value;
                    this.NotifyPropertyChanged("HasError");
                }
            }
        }

        #endregion Public Properties        

        #region Load

        private bool LoadCommandCanExecute(object param)
        {
            return true;
        }

        private void LoadCommandExecute(object param)
        {
            try
            {
                var vm = param as NavigationViewModel;
                if (vm != null)
                {
                    // The close command is borrowed from the parent model, so CloseCommand below
                    // can close the flyout only after a load; before that it does nothing.
                    this.CloseDialogCommand = vm.CloseDialogCommand;

                    // The is-check already excludes null, and DialogData of any other type leaves
                    // NavigationItem and LinkTitle as they were.
                    if (vm.DialogData != null && vm.DialogData is NavigationItemViewModel)
                    {
                        this.NavigationItem = (NavigationItemViewModel)vm.DialogData;
                        this.LinkTitle = this.NavigationItem.Title;                        
                    }                    
                }
            }
            catch (Exception ex)
            {
                Logger.Current.Log(ex.ToString(), Category.Exception, Priority.High);
            }
        }

        #endregion Load

        #region Close

        public Command CloseDialogCommand { get; private set; }

        public Command CloseCommand { get; private set; }

        private bool CloseCommandCanExecute(object param)
        {
            return true;
        }

        private void CloseCommandExecute(object param)
        {
            try
            {
                // Passes null to both CanExecute and Execute; any exception from the parent's
                // command is logged, not thrown.
                if (this.CloseDialogCommand != null
                        && this.CloseDialogCommand.CanExecute(null))
                {
                    this.CloseDialogCommand.Execute(null);
                }
            }
            catch (Exception ex)
            {
                Logger.Current.Log(ex.ToString(), Category.Exception, Priority.High);
            }
        }

        #endregion Close

        #region SaveSiteToCacheCommand        

        public Command SaveSiteToCacheCommand { get; private set; }

        private bool SaveSiteToCacheCommandCanExecute(object param)
        {
            // Requires the cache service and a loaded item; the title is not checked here, and a
            // blank title is rejected at execute time instead.
            if (this.NavigationCacheService == null)
            {
                return false;
            }

            if (this.NavigationItem == null)
            {
                return false;
            }

            return true;
        }

        private void SaveSiteToCacheCommandExecute(object param)
        {
            try
            {
                // A blank or whitespace-only title stops the save: HasError is set, and a
                // LinkTitle change is raised so bindings re-query the indexer below and show the
                // message.
                if (string.IsNullOrWhiteSpace(this.LinkTitle))
                {
                    this.HasError = true;
                    this.NotifyPropertyChanged("LinkTitle");
                    return;
                }

                // Both the view model title and the underlying element's DisplayName are updated
                // before the cache is saved, so the save sees the new name.
                this.NavigationItem.Title = this.LinkTitle;
                this.NavigationItem.SPNavigationElement.DisplayName = this.LinkTitle;

                if (this.NavigationCacheService.SaveCommand.CanExecute(null))
                {
                    this.NavigationCacheService.SaveCommand.Execute(null);
                }

                // Closing comes last, after the save attempt, and runs whether or not the cache's
                // SaveCommand was allowed to execute.
                if (this.CloseCommand.CanExecute(null))
                {
                    this.CloseCommand.Execute(null);
                }
            }
            catch (Exception ex)
            {
                Logger.Current.Log(ex.ToString(), Category.Exception, Priority.High);
            }
        }
        #endregion SaveSiteToCacheCommand

        #region Validate

        /// <summary>
        /// No object-level error is ever reported; all messages come from the per-property indexer.
        /// </summary>
        public string Error
        {
            get
            {
                return string.Empty;
            }
        }

        public string this[string columnName]
        {
            get
            {
                return this.ValidateData(columnName);
            }
        }

        /// <summary>
        /// Returns an empty string for valid input and for any column other than LinkTitle, with
        /// the column name compared ignoring case.
        /// </summary>
        private string ValidateData(string columnName)
        {
            string message = string.Empty;

            try
            {
                if (columnName.Equals("LinkTitle", StringComparison.InvariantCultureIgnoreCase))
                {
                    if (string.IsNullOrWhiteSpace(this.LinkTitle))
                    {
                        try
                        {
                            // FindResource throws when the key is missing, and the empty catch
                            // absorbs that; a missing or blank resource falls back to the English
                            // text below.
                            message = Application.Current.FindResource("sharepointexplorer_navigation_new_link_description_save_error_title") as string;
                        }
                        catch { }

                        if (string.IsNullOrWhiteSpace(message))
                            message = "Title cannot be empty";
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Current.Log(ex.ToString(), Category.Warn, Priority.High);
            }

            return message;
        }        

        #endregion Validate
    }
}
