using DALTETEC.GARSALIX.Infrastructure.Logging;
using DALTETEC.GARSALIX.Infrastructure.MVVM;
using DALTETEC.GARSALIX.SharePoint.Client;
using DALTETEC.GARSALIX.SharePoint.Client.Models;
using System;
using System.Threading;
using System.Windows.Input;
using System.Xml;
using System.Reflection;

namespace DALTETEC.GARSALIX.SharePointExplorer.Navigation.ViewModels
{
    /// <summary>
    /// View model for a dialog that turns a SharePoint list into a mail library. Load reads the
    /// chosen navigation item from the navigation's DialogData and starts an async check for the
    /// ManageLists permission. The result sets IsPermissionsCheckDone and
    /// UserHasPermissionsToExtendLibrary. Together these flags enable ExtendLibraryCommand, which
    /// marks the view busy and runs the async extend with an email field mapping file read from
    /// disk. Both async operations share one CancellationTokenSource, which Unload cancels and
    /// disposes. IsBusy is set on start and cleared in each completion and error handler.
    /// </summary>
    public class ExtendToMailLibraryViewModel : ViewModel
    {
        #region Variables

        /// <summary>
        /// The item chosen when the dialog opened; its SPNavigationElement supplies the service URL
        /// and the list id for both operations.
        /// </summary>
        private NavigationItemViewModelBase navigationItem;

        /// <summary>
        /// Set only by the extend error handler; a failed permission check leaves it false.
        /// </summary>
        private bool hasError;
        /// <summary>
        /// These two flags gate the extend command, and both must be true before it can run.
        /// </summary>
        private bool isPermissionsCheckDone;
        private bool userHasPermissionsToExtendLibrary;
        /// <summary>
        /// Holds the boolean returned by ExtendToMailLibrary, so false can also mean the service
        /// reported no change.
        /// </summary>
        private bool isExtendDone;

        #endregion

        #region Constructor

        public ExtendToMailLibraryViewModel(INavigationCacheService navigationCacheService, ISPNavigationService spNavigationService, ISPListService spListService)
        {
            this.SPNavigationService = spNavigationService;
            this.SPListService = spListService;
            this.NavigationCacheService = navigationCacheService;
            // One token source covers the whole dialog lifetime, so cancelling on unload stops
            // whichever operation is running.
            this.CancellationTokenSource = new CancellationTokenSource();

            this.LoadCommand = new Command(LoadCommandExecute, LoadCommandCanExecute);
            this.UnloadCommand = new Command(UnloadCommandExecute, UnloadCommandCanExecute);
            this.CheckPermissionsAsyncCommand = new AsyncCommand(CheckPermissionsAsyncCommandExecute, CheckPermissionsAsyncCommandCanExecute, CheckPermissionsAsyncCommandOnError);
            // The plain command is bound in the view. It sets IsBusy before delegating to the
            // async command, which does the SharePoint work.
            this.ExtendLibraryCommand = new Command(ExtendLibraryCommandExecute, ExtendLibraryCommandCanExecute);
            this.ExtendLibraryAsyncCommand = new AsyncCommand(ExtendLibraryAsyncCommandExecute, ExtendLibraryAsyncCommandCanExecute, ExtendLibraryAsyncCommandOnError);
        }

        #endregion

        #region Properties

        public INavigationCacheService NavigationCacheService { get; private set; }
        public ISPNavigationService SPNavigationService { get; private set; }
        public ISPListService SPListService { get; private set; }
        
        public NavigationViewModel Navigation { get; set; }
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

        /// <summary>
        /// Disposed on unload, so its Token must not be read after UnloadCommand has run.
        /// </summary>
        public CancellationTokenSource CancellationTokenSource { get; private set; }

        public bool HasError
        {
            get { return hasError; }
            set
            {
                if (hasError != value)
                {
                    hasError = value;
                    NotifyPropertyChanged("HasError");
                }
            }
        }

        public bool IsPermissionsCheckDone
        {
            get { return isPermissionsCheckDone; }
            set
            {
                if (isPermissionsCheckDone != value)
                {
                    isPermissionsCheckDone = value;
                    NotifyPropertyChanged("IsPermissionsCheckDone");
                }
            }
        }

        public bool UserHasPermissionsToExtendLibrary
        {
            get { return userHasPermissionsToExtendLibrary; }
            set
            {
                if (userHasPermissionsToExtendLibrary != value)
                {
                    userHasPermissionsToExtendLibrary = value;
                    NotifyPropertyChanged("UserHasPermissionsToExtendLibrary");
                }
            }
        }

        public bool IsExtendDone
        {
            get { return isExtendDone; }
            set
            {
                if (isExtendDone != value)
                {
                    isExtendDone = value;
                    NotifyPropertyChanged("IsExtendDone");
                }
            }
        }

        #endregion

        #region Commands

        public AsyncCommand CheckPermissionsAsyncCommand { get; private set; }
        public Command ExtendLibraryCommand { get; private set; }
        public AsyncCommand ExtendLibraryAsyncCommand { get; private set; }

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
                // The parameter is expected to be the NavigationViewModel; the item to extend
                // travels in its DialogData.
                this.Navigation = param as NavigationViewModel;
                if (this.Navigation != null)
                {
                    this.NavigationItem = this.Navigation.DialogData as NavigationItemViewModelBase;
                    if(this.NavigationItem != null)
                    { 
                        // IsBusy is raised before the check starts and is lowered in the check's
                        // completion or error handler.
                        this.IsBusy = true;
                        this.CheckPermissionsAsyncCommand.Execute(null);
                    }
                }
            }
            catch (Exception exception)
            {
                Logger.Current.Log(exception.ToString(), Category.Exception, Priority.High);
            }
        }

        private bool UnloadCommandCanExecute(object param)
        {
            return true;
        }

        private void UnloadCommandExecute(object param)
        {
            try
            {
                // Cancel comes before Dispose, so pending calls see a cancelled token before the
                // source is released.
                this.CancellationTokenSource.Cancel();
                this.CancellationTokenSource.Dispose();
            }
            catch (Exception exception)
            {
                Logger.Current.Log(exception.ToString(), Category.Warn, Priority.Medium);
            }
        }

        private bool CheckPermissionsAsyncCommandCanExecute(object param)
        {
            return true;
        }

        /// <summary>
        /// Captures the command and token first. It then resolves the list address: ServiceUrl from
        /// the element's web service contract, and the list id parsed from InternalName. After that
        /// it asks the list service whether the user holds ManageLists on that list.
        /// </summary>
        private void CheckPermissionsAsyncCommandExecute(object param)
        {
            AsyncCommand asyncCommand = this.CheckPermissionsAsyncCommand;
            CancellationToken cancellationToken = this.CancellationTokenSource.Token;
            ISPNavigationElement spNavigationElement = this.NavigationItem.SPNavigationElement;
            string serviceURL = spNavigationElement.WebServiceContract.ServiceUrl;
            // Guid.Parse throws a FormatException when InternalName is not in GUID form, so this
            // flow only works for elements whose internal name is a list id.
            Guid listInternalName = Guid.Parse(spNavigationElement.InternalName);
            bool userHasPermissionsToChangeLibrary = this.SPListService.CheckPermissions(serviceURL, listInternalName, PermissionKind.ManageLists, cancellationToken);
            // The boolean result goes through the async command's OnCompleted, which calls
            // CheckPermissionsAsyncCommandOnExecuted with it.
            asyncCommand.OnCompleted<bool>(CheckPermissionsAsyncCommandOnExecuted, userHasPermissionsToChangeLibrary);
        }

        private void CheckPermissionsAsyncCommandOnExecuted(bool userHasPermissionsToChangeLibrary)
        {
            try
            {
                UserHasPermissionsToExtendLibrary = userHasPermissionsToChangeLibrary;
                IsPermissionsCheckDone = true;
                this.IsBusy = false;
                // WPF re-queries CanExecute only on certain input events, so the requery is forced
                // here. This lets the extend button pick up the new permission flags at once.
                CommandManager.InvalidateRequerySuggested(); 
            }
            catch (Exception exception)
            {
                Logger.Current.Log(exception);
            }
        }

        /// <summary>
        /// On failure only IsBusy is cleared. IsPermissionsCheckDone stays false, so extending
        /// stays disabled.
        /// </summary>
        private void CheckPermissionsAsyncCommandOnError(Exception error)
        {
            this.IsBusy = false;
        }

        private bool ExtendLibraryCommandCanExecute(object param)
        {
            // Mirrors the async command's availability, so the bound button follows the permission
            // flags without repeating them.
            return this.ExtendLibraryAsyncCommand.CanExecute(null);
        }

        private void ExtendLibraryCommandExecute(object param)
        {
            try
            {
                this.IsBusy = true;
                this.ExtendLibraryAsyncCommand.Execute(null);
            }
            catch (Exception exception)
            {
                Logger.Current.Log(exception);
            }
        }

        private bool ExtendLibraryAsyncCommandCanExecute(object param)
        {
            // Example: if the check finished but returned false, this yields false and extending
            // stays disabled for the rest of the dialog.
            return ( this.IsPermissionsCheckDone == true && this.UserHasPermissionsToExtendLibrary == true );
        }

        private void ExtendLibraryAsyncCommandExecute(object param)
        {
            AsyncCommand asyncCommand = this.ExtendLibraryAsyncCommand;
            CancellationToken cancellationToken = this.CancellationTokenSource.Token;
            ISPNavigationElement spNavigationElement = this.NavigationItem.SPNavigationElement;
            string serviceURL = spNavigationElement.WebServiceContract.ServiceUrl;
            Guid listInternalName = Guid.Parse(spNavigationElement.InternalName);

            // The mapping file is found relative to the folder of the executing assembly, under
            // Assets\Configuration. Example: an assembly at C:\App\X.dll resolves to
            // C:\App\Assets\Configuration\DALTETEC.GARSALIX.SharePointExplorer.EmailFieldMappings.xml.
            string appLocation = Assembly.GetExecutingAssembly().Location;
            string appPath = System.IO.Path.GetDirectoryName(appLocation);
            string mappingFileLocation = System.IO.Path.Combine(appPath, @"Assets\Configuration", @"DALTETEC.GARSALIX.SharePointExplorer.EmailFieldMappings.xml");
            XmlDocument emailMapping = new XmlDocument();
            // With no resolver, loading the mapping file does not fetch external DTDs or entities
            // that the XML might reference.
            emailMapping.XmlResolver = null;
            // A missing or malformed file throws here, before any SharePoint call is made.
            emailMapping.Load(mappingFileLocation);

            // The parsed mapping document goes to the list service together with the list address
            // and the shared cancellation token.
            bool isExtended = this.SPListService.ExtendToMailLibrary(serviceURL, listInternalName, emailMapping, cancellationToken);
            asyncCommand.OnCompleted<bool>(ExtendLibraryAsyncCommandOnExecuted, isExtended);
        }

        private void ExtendLibraryAsyncCommandOnExecuted(bool isExtended)
        {
            // IsExtendDone reflects the returned value, so a false result is shown as "not
            // extended" rather than as an error.
            IsExtendDone = isExtended;
            this.IsBusy = false;
        }

        private void ExtendLibraryAsyncCommandOnError(Exception error)
        {
            try
            {
                // Only a thrown exception sets HasError; a false return from the service goes
                // through the completion handler instead.
                this.HasError = true;
                this.IsBusy = false;
            }
            catch (Exception exception)
            {
                Logger.Current.Log(exception);
            }
        }

        #endregion
    }
}
