/*
 * View model for the navigation node properties dialog. The load command receives the navigation
 * view model, reads the node from its dialog data, copies the node's title and works out whether
 * the node may be renamed or extended to a mail library. Editing Title marks the view as edited.
 * Save validates the title, writes it to the node and its element, persists the navigation cache
 * and closes the dialog. Unload cancels and disposes the one cancellation source this instance
 * creates.
 */
using System;
using System.Windows.Documents;
using System.Threading;
using DALTETEC.GARSALIX.Infrastructure.MVVM;
using DALTETEC.GARSALIX.Infrastructure.Logging;
using DALTETEC.GARSALIX.SharePoint.Client;
using DALTETEC.GARSALIX.SharePoint.Client.Models;

namespace DALTETEC.GARSALIX.SharePointExplorer.Navigation.ViewModels
{
    public class PropertiesViewModel : ViewModel
    {
        public PropertiesViewModel(INavigationCacheService navigationCacheService, ISPNavigationService spNavigationService)
        {
            SPNavigationService = spNavigationService;
            NavigationCacheService = navigationCacheService;

            // Created only here, so once Unload has disposed it, loading again does not replace
            // it.
            this.CancellationTokenSource = new CancellationTokenSource();

            this.LoadCommand = new Command(this.LoadCommandExecute, this.LoadCommandCanExecute);
            this.UnloadCommand = new Command(this.UnloadCommandExecute, this.UnloadCommandCanExecute);
            this.SaveCommand = new Command(this.SaveCommandExecute, this.SaveCommandCanExecute);
            this.ExtendToMailLibraryCommand = new Command(this.ExtendToMailLibraryCommandExecute, this.ExtendToMailLibraryCommandCanExecute);
        }

        #region Properties

        public INavigationCacheService NavigationCacheService { get; private set; }
        public ISPNavigationService SPNavigationService { get; private set; }

        public NavigationViewModel Navigation { get; set; }

        private NavigationItemViewModelBase navigationItem;
        public NavigationItemViewModelBase NavigationItem
        {
            get
            { return navigationItem; }
            set
            {
                // Compares references, so setting the same item again raises no change
                // notification.
                if (this.navigationItem != value)
	            {
                    this.navigationItem = value;
                    this.NotifyPropertyChanged("NavigationItem");
                }
            }
        }

        public CancellationTokenSource CancellationTokenSource { get; private set; }

        private bool isEditable;
        public bool IsEditable
        {
            get
            { return this.isEditable; }
            set
            {
                if (this.isEditable != value)
	            {
                    this.isEditable = value;
                    this.NotifyPropertyChanged("IsEditable");
                }
            }
        }

        private bool isEdited;
        public bool IsEdited
        {
            get
            { return this.isEdited; }
            set
            {
                if (this.isEdited != value)
	            {
                    this.isEdited = value;
                    this.NotifyPropertyChanged("IsEdited");
                }
            }
        }

        private bool hasError;
        public bool HasError
        {
            get
            { return this.hasError; }
            set
            {
                if (this.hasError != value)
	            {
                    this.hasError = value;
                    this.NotifyPropertyChanged("HasError");
                }
            }
        }

        public Command SaveCommand { get; private set; }
        public Command ExtendToMailLibraryCommand { get; private set; }

        private string title;

        public string Title
        {
            get { return title; }
            set
            {
                if (title != value)
                {
                    title = value;
                    this.NotifyPropertyChanged("Title");
                    // Every real change of the title marks the view as edited and clears any
                    // earlier validation error.
                    this.IsEdited = true;
                    this.HasError = false;
                }
            }
        }

        private bool canExtendToMailLibrary;
        public bool CanExtendToMailLibrary
        {
            get { return canExtendToMailLibrary; }
            // Set only during load, and ExtendToMailLibraryCommandCanExecute reads it.
            private set
            {
                if (canExtendToMailLibrary != value)
                {
                    this.canExtendToMailLibrary = value;
                    this.NotifyPropertyChanged("CanExtendToMailLibrary");
                }
            }
        }
        
        #endregion

        #region Load Command

        private bool LoadCommandCanExecute(object param)
        {
            return true;
        }

        private void LoadCommandExecute(object param)
        {
            try
            {
                //Workaround due to the fact that the xaml datacontext is set via the 
                //NavigationViewModel (which is the DataContext in the view here is)
                this.Navigation = param as NavigationViewModel;

                if (this.Navigation != null)
                {
                    // The node to show comes from the navigation view model's dialog data.
                    // Anything that is not a NavigationItemViewModelBase leaves NavigationItem
                    // null and skips the setup below.
                    this.NavigationItem = this.Navigation.DialogData as NavigationItemViewModelBase;

                    if (this.NavigationItem != null && this.NavigationItem.SPNavigationElement != null)
                    {
                        // Only nodes whose parent is a group view model are marked editable.
                        this.IsEditable = (this.NavigationItem.ParentItem is NavigationItemGroupViewModel);

                        //Display the defined title of the navigation node
                        this.Title = this.NavigationItem.Title;

                        this.CanExtendToMailLibrary = this.CheckIfListCanBeExtendedToMailLibrary();
                    }

                    // This reset has to come after the title copy above. Without it, a freshly
                    // loaded dialog would count as edited and Save would write the unchanged title
                    // back.
                    this.IsEdited = false;
                }
            }
            catch (Exception ex)
            {
                Logger.Current.Log(ex.ToString(), Category.Exception, Priority.High);
            }
        }

        #endregion

        #region Unload Command

        private bool UnloadCommandCanExecute(object param)
        {
            return true;
        }

        private void UnloadCommandExecute(object param)
        {
            try
            {
                // Calling Cancel on a disposed source throws ObjectDisposedException. A second
                // unload therefore lands in the catch and is only logged.
                this.CancellationTokenSource.Cancel();
                this.CancellationTokenSource.Dispose();
            }
            catch (Exception ex)
            {
                Logger.Current.Log(ex.ToString(), Category.Debug, Priority.Low);
            }
        }

        #endregion

        #region Save Command

        private bool SaveCommandCanExecute(object param)
        {
            return true;
        }

        private void SaveCommandExecute(object param)
        {
            try
            {
                // Saving an unedited dialog does nothing: it neither persists the cache nor closes
                // the dialog.
                if (this.IsEdited)
                {
                    // An empty or whitespace title sets HasError and raises the Title notification
                    // again so bindings can show the error. The dialog then stays open because the
                    // block below is skipped.
                    if (string.IsNullOrWhiteSpace(this.Title))
	                {
		                this.HasError = true;
                        this.NotifyPropertyChanged("Title");
	                }
	                else
	                {
                        // The new title goes both to the view model node and to its underlying
                        // navigation element, so the display name the cache saves matches what the
                        // tree shows.
                        this.NavigationItem.Title = this.Title;
                        this.NavigationItem.SPNavigationElement.DisplayName = this.Title;
	                }

                    if (!this.HasError)
                    {
                        // The cache is persisted before the dialog closes, and each command runs
                        // only if it reports that it can execute.
                        if (NavigationCacheService.SaveCommand.CanExecute(null))
                        {
                            NavigationCacheService.SaveCommand.Execute(null);
                        }

                        if (this.Navigation.CloseDialogCommand.CanExecute(null))
                        {
                            Navigation.CloseDialogCommand.Execute(null);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Current.Log(ex);
            }
        }

        #endregion

        #region ExtendToMailLibraryCommand Command

        private bool ExtendToMailLibraryCommandCanExecute(object param)
        {
            // Uses the value computed at load time, so it changes only when the dialog is loaded
            // again.
            return this.CanExtendToMailLibrary;
        }

        private void ExtendToMailLibraryCommandExecute(object param)
        {
            try
            {
                if (this.Navigation.ShowDialogCommand.CanExecute(ViewNames.ExtendToMailLibraryView))
                {
                    // Hands the current node to the next dialog through the shared dialog data
                    // slot before that dialog opens.
                    this.Navigation.DialogData = this.NavigationItem;
                    this.Navigation.ShowDialogCommand.Execute(ViewNames.ExtendToMailLibraryView);
                }
            }
            catch (Exception ex)
            {
                Logger.Current.Log(ex);
            }
        }

        #endregion

        /// <summary>
        /// Only list nodes that are not already mail libraries qualify, and only when their base
        /// template or their base type parses as a document library.
        /// </summary>
        private bool CheckIfListCanBeExtendedToMailLibrary()
        {
            try
            {
                if (this.NavigationItem.SPNavigationElement.Type == SPNavigationElementType.List &&
                    this.NavigationItem.SPNavigationElement.ClientType != SPNavigationElement.ClientTypes.MailLibrary)
                {
                    SPListType listType;
                    // TryParse leaves the enum's default value when the text is null or does not
                    // name a member, and that default is what gets compared below.
                    Enum.TryParse<SPListType>(this.NavigationItem.SPNavigationElement.BaseTemplate, out listType);

                    SPListBaseType listBaseType;
                    Enum.TryParse<SPListBaseType>(this.NavigationItem.SPNavigationElement.BaseType, out listBaseType);
                    
                    //only document library types can be extended
                    return (listType == SPListType.DocumentLibrary || listBaseType == SPListBaseType.DocumentLibrary);
                }
            }
            catch (Exception ex)
            {
                Logger.Current.Log(ex);
            }

            return false;
        }
    }
}
