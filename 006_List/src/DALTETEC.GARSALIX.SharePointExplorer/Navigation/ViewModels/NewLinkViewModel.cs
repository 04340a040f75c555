/*
 * Drives a dialog that turns a typed site URL into a saved navigation link. Loading can prefill
 * the URL from the navigation's dialog data and connect at once. Connecting runs through a
 * synchronous command that marks the view busy and then an async command that loads the site's web
 * node; separate success and error callbacks update LinkTitle, HasLink, HasError and IsBusy. Once
 * a site node is held, saving renames it to the chosen title, adds it to a group or to the
 * top-level cache, saves the cache and closes the dialog. One CancellationTokenSource, created in
 * the constructor and cancelled on unload, serves every connect.
 */
using DALTETEC.GARSALIX.Infrastructure.Configuration;
using DALTETEC.GARSALIX.Infrastructure.Logging;
using DALTETEC.GARSALIX.Infrastructure.MVVM;
using DALTETEC.GARSALIX.SharePoint.Client;
using System;
using System.Threading;
using System.Windows.Input;

namespace DALTETEC.GARSALIX.SharePointExplorer.Navigation.ViewModels
{
    public class NewLinkViewModel : ViewModel
    {
        /// <summary>
        /// The configuration provider is fetched once here, and all commands are wired to the
        /// private handlers below.
        /// </summary>
        public NewLinkViewModel(
            IConfigurationService configurationService,
            INavigationCacheService navigationCacheService,
            ISPNavigationService spNavigationService)
            : base()
        {
            this.SPNavigationService = spNavigationService;
            this.NavigationCacheService = navigationCacheService;
            this.ConfigurationProvider = configurationService.GetConfigurationProvider<ConfigurationProvider>();
            this.CancellationTokenSource = new CancellationTokenSource();

            base.LoadCommand = new Command(LoadCommandExecute, LoadCommandCanExecute);
            base.UnloadCommand = new Command(UnloadCommandExecute, UnloadCommandCanExecute);
            this.ConnectToSiteCommand = new Command(ConnectToSiteCommandExecute, ConnectToSiteCommandCanExecute);
            this.ConnectToSiteAsyncCommand = new AsyncCommand(ConnectToSiteAsyncCommandExecute, ConnectToSiteAsyncCommandCanExecute, ConnectToSiteAsyncCommandOnErrror);
            this.GoBackCommand = new Command(GoBackCommandExecute, GoBackCommandCanExecute);
            this.SaveSiteToCacheCommand = new Command(SaveSiteToCacheCommandExecute, SaveSiteToCacheCommandCanExecute);
        }

        public ConfigurationProvider ConfigurationProvider { get; private set; }
        public INavigationCacheService NavigationCacheService { get; private set; }
        public ISPNavigationService SPNavigationService { get; private set; }
        public NavigationViewModel Navigation { get; set; }

        private string linkUrl;
        /// <summary>
        /// Editing LinkUrl or LinkTitle clears HasError, so an error shown for the old value
        /// disappears as soon as the value changes.
        /// </summary>
        public string LinkUrl
        {
            get { return this.linkUrl; }
            set
            {
                if (this.linkUrl != value)
                {
                    this.linkUrl = value;
                    this.HasError = false;

                    this.NotifyPropertyChanged("LinkUrl");
                }
            }
        }

        private string linkTitle;
        public string LinkTitle
        {
            get { return this.linkTitle; }
            set
            {
                if (this.linkTitle != value)
                {
                    this.linkTitle = value;
                    this.HasError = false;

                    this.NotifyPropertyChanged("LinkTitle");
                }
            }
        }

        private NavigationItemGroupViewModel destinationGroup;
        public NavigationItemGroupViewModel DestinationGroup
        {
            get { return this.destinationGroup; }
            set
            {
                if (this.destinationGroup != value)
                {
                    this.destinationGroup = value;

                    this.NotifyPropertyChanged("DestinationGroup");
                }
            }
        }

        private bool hasError;
        public bool HasError
        {
            get { return this.hasError; }
            set
            {
                if (this.hasError != value)
                {
                    this.hasError = value;
                    this.NotifyPropertyChanged("HasError");
                }
            }
        }

        private bool hasLink;
        /// <summary>
        /// HasLink is set to true only by a successful connect and to false by GoBack, changing
        /// alongside SPSiteNavigation in those two handlers.
        /// </summary>
        public bool HasLink
        {
            get { return this.hasLink; }
            set
            {
                if (this.hasLink != value)
                {
                    this.hasLink = value;
                    this.NotifyPropertyChanged("HasLink");
                }
            }
        }

        private ISPNavigationElement spSiteNavigation;
        public ISPNavigationElement SPSiteNavigation
        {
            get { return this.spSiteNavigation; }
            set
            {
                if (this.spSiteNavigation != value)
                {
                    this.spSiteNavigation = value;
                    this.NotifyPropertyChanged("SPSiteNavigation");
                }
            }
        }

        /// <summary>
        /// Shared by every connect request this instance makes; UnloadCommand cancels and disposes
        /// it, and it is not replaced afterwards.
        /// </summary>
        public CancellationTokenSource CancellationTokenSource { get; private set; }

        // Commands

        public Command ConnectToSiteCommand { get; private set; }
        public AsyncCommand ConnectToSiteAsyncCommand { get; private set; }
        public Command GoBackCommand { get; private set; }
        public Command SaveSiteToCacheCommand { get; private set; }

        private bool LoadCommandCanExecute(object param)
        {
            return true;
        }

        /// <summary>
        /// Expects the NavigationViewModel as the parameter; any other value sets Navigation to
        /// null. A string DialogData becomes LinkUrl, and a LinkUrl that is not blank triggers an
        /// immediate connect.
        /// </summary>
        private void LoadCommandExecute(object param)
        {
            try
            {
                this.Navigation = param as NavigationViewModel;

                if (this.Navigation != null && this.Navigation.DialogData != null && this.Navigation.DialogData is string)
                {
                    this.LinkUrl = this.Navigation.DialogData.ToString();
                }

                if (!String.IsNullOrWhiteSpace(this.LinkUrl) && this.ConnectToSiteCommand.CanExecute(null))
                {
                    this.ConnectToSiteCommand.Execute(null);
                }
            }
            catch (Exception error)
            {
                Logger.Current.Log(error.ToString(), Category.Exception, Priority.High);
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
                // Cancelling first signals any connect in progress through its token before the
                // source is disposed.
                this.CancellationTokenSource.Cancel();
                this.CancellationTokenSource.Dispose();
            }
            catch (Exception error)
            {
                Logger.Current.Log(error.ToString(), Category.Warn, Priority.Medium);
            }
        }

        // Connect To Site

        private bool ConnectToSiteCommandCanExecute(object param)
        {
            // The enabled state mirrors that of the async command.
            return this.ConnectToSiteAsyncCommand.CanExecute(null);
        }

        /// <summary>
        /// IsBusy is set and HasError cleared before the async work starts; the success or error
        /// callback clears IsBusy again.
        /// </summary>
        private void ConnectToSiteCommandExecute(object param)
        {
            if (this.ConnectToSiteAsyncCommand.CanExecute(null))
            {
                base.IsBusy = true;
                this.HasError = false;

                this.ConnectToSiteAsyncCommand.Execute(null);
            }
        }

        private bool ConnectToSiteAsyncCommandCanExecute(object param)
        {
            return true;
        }

        /// <summary>
        /// new Uri throws for a null or malformed LinkUrl, and a null node is turned into an
        /// exception, so every failure here leaves as an exception.
        /// ConnectToSiteAsyncCommandOnErrror is the error callback given to this command in the
        /// constructor.
        /// </summary>
        private void ConnectToSiteAsyncCommandExecute(object param)
        {
            var siteNavigation = this.SPNavigationService.LoadWebNode(new Uri(this.LinkUrl), this.CancellationTokenSource.Token);

            if (siteNavigation == null)
            {
                throw new Exception("Site navigation is null");
            }

            // The loaded node is handed to ConnectToSiteAsyncCommandOnExecuted through the
            // command's OnCompleted rather than applied here.
            this.ConnectToSiteAsyncCommand.OnCompleted<ISPNavigationElement>(this.ConnectToSiteAsyncCommandOnExecuted, siteNavigation);
        }

        private void ConnectToSiteAsyncCommandOnExecuted(ISPNavigationElement siteNavigation)
        {
            this.SPSiteNavigation = siteNavigation;
            // The site's display name becomes the default title, which can still be edited before
            // saving.
            this.LinkTitle = this.SPSiteNavigation.DisplayName;

            base.IsBusy = false;
            this.HasError = false;
            this.HasLink = true;

            // Asks WPF to query CanExecute again; for example, SaveSiteToCacheCommand becomes
            // enabled now that SPSiteNavigation is set.
            CommandManager.InvalidateRequerySuggested();
        }

        private void ConnectToSiteAsyncCommandOnErrror(Exception error)
        {
            Logger.Current.Log(error.ToString(), Category.Debug, Priority.Medium);

            base.IsBusy = false;
            this.HasError = true;
            // LinkUrl keeps its value; raising its change again lets bindings on it re-evaluate
            // against the new HasError.
            this.NotifyPropertyChanged("LinkUrl");

            CommandManager.InvalidateRequerySuggested();
        }

        // Go Back

        private bool GoBackCommandCanExecute(object param)
        {
            return true;
        }

        /// <summary>
        /// Returns to URL entry by dropping the loaded site and its title, while LinkUrl keeps its
        /// value.
        /// </summary>
        private void GoBackCommandExecute(object param)
        {
            this.HasLink = false;
            this.SPSiteNavigation = null;
            this.LinkTitle = null;
            base.IsBusy = false;
            this.HasError = false;
        }

        // Add to Site Cache command

        private bool SaveSiteToCacheCommandCanExecute(object param)
        {
            // Saving needs both the cache service and a loaded site node.
            if (this.NavigationCacheService == null)
            {
                return false;
            }

            if (this.SPSiteNavigation == null)
            {
                return false;
            }

            return true;
        }
        
        private void SaveSiteToCacheCommandExecute(object param)
        {
            try
            {
                // A blank title sets HasError and raises the LinkTitle change again instead of
                // saving.
                if (!String.IsNullOrWhiteSpace(this.LinkTitle))
                {
                    // The title overwrites both DisplayName and WebName of the loaded node in
                    // place.
                    this.SPSiteNavigation.DisplayName = this.LinkTitle;
                    this.SPSiteNavigation.WebName = this.LinkTitle;

                    // The node goes into DestinationGroup only when that is a navigation group;
                    // with no group, or a group that is not a navigation group, it is added to the
                    // top-level cache list.
                    if (this.DestinationGroup != null && this.DestinationGroup.IsNavigationGroup)
                    {
                        this.DestinationGroup.ObservableSPNavigationElements.Add(this.SPSiteNavigation);
                    }
                    else
                    {
                        this.NavigationCacheService.SPNavigationElements.Add(this.SPSiteNavigation);
                    }

                    // The cache is saved and the dialog closed only after the node is added; each
                    // step is skipped if its command is disabled.
                    if (this.NavigationCacheService.SaveCommand.CanExecute(null))
                    {
                        this.NavigationCacheService.SaveCommand.Execute(null);
                    }

                    if (this.Navigation.CloseDialogCommand.CanExecute(null))
                    {
                        this.Navigation.CloseDialogCommand.Execute(null);
                    }
                }
                else
                {
                    this.HasError = true;
                    this.NotifyPropertyChanged("LinkTitle");
                }
            }
            catch (Exception error)
            {
                Logger.Current.Log(error.ToString(), Category.Exception, Priority.High);
            }
        }
    }
}
