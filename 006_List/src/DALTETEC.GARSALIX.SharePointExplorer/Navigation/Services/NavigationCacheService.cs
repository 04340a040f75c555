/*
 * Loads the saved navigation tree into a shared observable collection and writes it back to disk,
 * exposing both operations as commands. LoadCommand checks that the async load command can start,
 * marks the service busy and starts it. The worker reads the combined navigation file, or builds
 * one from separate favorites and sites cache files, and hands the result to a completion callback
 * that fills SPNavigationElements and sets IsLoaded. IsLoaded and IsBusy gate the commands, so a
 * successful load happens only once and saving is possible only after it. Saving copies the tree,
 * strips children from non-group elements, and serialises it to the combined file.
 */
using global::System;
using global::System.Collections;
using global::System.Collections.Generic;
using global::System.Linq;
using global::System.Text;
using global::System.IO;
using global::System.Windows;
using global::System.Windows.Input;
using global::DALTETEC.GARSALIX.Infrastructure.Configuration;
using global::DALTETEC.GARSALIX.Infrastructure.Logging;
using global::DALTETEC.GARSALIX.Infrastructure.MVVM;
using global::DALTETEC.GARSALIX.Infrastructure.Serialization;
using global::DALTETEC.GARSALIX.SharePoint.Client;
using global::DALTETEC.GARSALIX.SharePoint.Client.Models;
using global::DALTETEC.GARSALIX.SharePoint.WebServices;
using Logger = global::DALTETEC.GARSALIX.Infrastructure.Logging.Logger;
using Category = global::DALTETEC.GARSALIX.Infrastructure.Logging.Category;
using Priority = global::DALTETEC.GARSALIX.Infrastructure.Logging.Priority;

namespace DALTETEC.GARSALIX.SharePointExplorer.Navigation.Services
{
    public class NavigationCacheService : INavigationCacheService
    {
        #region CACHE FIELDS
        /// <summary>
        /// The favorites and sites caches are only read, to build the combined navigation file when
        /// it does not exist yet; NavigationFileName names the file that both load and save use.
        /// </summary>
        internal const string FAVORITES_CACHE_FILENAME = "sharepointexplorer_navigation_favorites.xml";
        internal const string SITES_CACHE_FILENAME = "sharepointexplorer_navigation_sites.xml";
        internal const string GLOBAL_SITES_CONFIGURATION_FILENAME = "DALTETEC.GARSALIX.SharePointExplorer.GlobalSites.xml";
        internal const string NavigationFileName = "DALTETEC.GARSALIX.Navigation.xml";
        #endregion

        #region FIELDS
        private string favoritesCacheFilePath = null;
        private string sitesCacheFilePath = null;
        private string globalSitesFilePath = null;
        private string navigationFilePath = null;

        #endregion

        #region CTOR
        #region NavigationCacheService
        public NavigationCacheService(IConfigurationService configurationService,
                                      ISerializationService serializationService,
                                      ISPNavigationService spNavigationService)
        {
            this.ConfigurationService = configurationService;
            this.SerializationService = serializationService;
            this.SPNavigationService = spNavigationService;
            this.SPNavigationElements = new ItemsSource<ISPNavigationElement>();

            // Paths are fixed at construction, so later changes to the configuration service's
            // paths are not picked up by this instance.
            navigationFilePath = Path.Combine(configurationService.ConfigurationPath, NavigationFileName);

            favoritesCacheFilePath = Path.Combine(configurationService.CachePath, FAVORITES_CACHE_FILENAME);
            sitesCacheFilePath = Path.Combine(configurationService.CachePath, SITES_CACHE_FILENAME);
            globalSitesFilePath = Path.Combine(configurationService.GlobalConfigurationPath, GLOBAL_SITES_CONFIGURATION_FILENAME);
          
            this.LoadCommand = new Command(LoadCommandExecute, LoadCommandCanExecute);
            this.SaveCommand = new Command(SaveCommandExecute, SaveCommandCanExecute);
            // The worker gets LoadNavigationFromCacheCommandOnError as its error callback, which
            // is the path that clears IsBusy when loading fails, and is created with an STA
            // apartment argument.
            this.LoadNavigationFromCacheCommand = new AsyncCommand(LoadNavigationFromCacheCommandExecute,
                                                                    LoadNavigationFromCacheCommandCanExecute,
                                                                    LoadNavigationFromCacheCommandOnError,
                                                                    System.Threading.ApartmentState.STA);
        }
        #endregion
        #endregion

        #region PROPERTIES
        #region ConfigurationService
        public IConfigurationService ConfigurationService
        {
            get;
            private set;
        }
        #endregion
        #region SerializationService
        public ISerializationService SerializationService
        {
            get;
            private set;
        }
        #endregion
        #region SPNavigationService
        public ISPNavigationService SPNavigationService
        {
            get;
            private set;
        }
        #endregion
        #region SPNavigationElements
        public ItemsSource<ISPNavigationElement> SPNavigationElements
        {
            get;
            private set;
        }
        #endregion
        #region IsLoaded
        /// <summary>
        /// Set only by the load completion callback and never cleared, so once true it enables Save
        /// and disables both load commands for the rest of the instance's life.
        /// </summary>
        public bool IsLoaded
        {
            get;
            private set;
        }
        #endregion
        #region IsBusy
        /// <summary>
        /// Set by LoadCommand just before starting the worker and cleared by either the completion
        /// callback or the error callback.
        /// </summary>
        public bool IsBusy
        {
            get;
            private set;
        }
        #endregion
        #region LoadCommand
        public ICommand LoadCommand
        {
            get;
            private set;
        }
        #endregion
        #region LoadNavigationFromCacheCommand
        public AsyncCommand LoadNavigationFromCacheCommand
        {
            get;
            private set;
        }
        #endregion
        #region SaveCommand
        public ICommand SaveCommand
        {
            get;
            private set;
        }
        #endregion
        #endregion

        #region METHODS
        #region LoadCommandExecute
        private void LoadCommandExecute(object param)
        {
            // The check runs before IsBusy is set because the async command's CanExecute itself
            // requires IsBusy to be false; setting IsBusy first would make this check always fail.
            if (LoadNavigationFromCacheCommand.CanExecute(null))
            {
                IsBusy = true;
                LoadNavigationFromCacheCommand.Execute(null);
            }
        }
        private bool LoadCommandCanExecute(object param)
        {
            return (!IsLoaded && !IsBusy);
        }
        #endregion
        #region LoadNavigationFromCacheCommandExecute
        private void LoadNavigationFromCacheCommandExecute(object param)
        {
            // Stays null when neither the combined file nor either separate cache exists; it is
            // replaced by an empty collection further down.
            var oSettings = default(SPNavigationElementCollection);

            #region LOAD SITES AND FAVORITES
            try
            {
                // When the combined file exists it takes precedence and the separate caches are
                // not read at all.
                if (File.Exists(navigationFilePath))
                {
                    oSettings = SerializationService.DeserializeFromFile<SPNavigationElementCollection>(navigationFilePath);
                }
                else
                {
                    var oFavorites = default(SPNavigationElementCollection);
                    var oSites = default(SPNavigationElementCollection);
                    if (File.Exists(favoritesCacheFilePath))
                    {
                        oFavorites = SerializationService.DeserializeFromFile<SPNavigationElementCollection>(favoritesCacheFilePath);
                    }
                    if (File.Exists(sitesCacheFilePath))
                    {
                        oSites = SerializationService.DeserializeFromFile<SPNavigationElementCollection>(sitesCacheFilePath);
                    }
                    // Migration runs only if at least one separate cache deserialised to a
                    // non-null collection.
                    if ((oFavorites != null) || (oSites != null))
                    {
                        oSettings = new SPNavigationElementCollection();

                        if (oFavorites != null)
                        {
                            try
                            {
                                var sFavoritesTitle = string.Empty;
                                try
                                {
                                    // FindResource throws when the key is missing, and
                                    // Application.Current may be null; both cases are swallowed
                                    // and fall through to the fixed fallback title.
                                    sFavoritesTitle = Application.Current.FindResource("sharepointexplorer_navigation_favorites") as string;
                                }
                                catch { }
                                if (string.IsNullOrWhiteSpace(sFavoritesTitle))
                                {
                                    sFavoritesTitle = "Favorites";
                                }
                                // The wrapper's Type and ClientType both mark it as a navigation
                                // group, the combination NavigationItemGroupViewModel turns into
                                // an expandable group. It gets a new Guid on each migration, and
                                // IsExpanded holds the string form of true.
                                var oFavoritesNavigation = new SPNavigationElement()
                                {
                                    BaseTemplate = null,
                                    BaseType = SPNavigationElement.ClientTypes.NavigationGroup,
                                    ClientType = SPNavigationElement.ClientTypes.NavigationGroup,
                                    Children = new SPNavigationElementCollection(),
                                    Description = null,
                                    DisplayName = sFavoritesTitle,
                                    Id = Guid.NewGuid(),
                                    InternalName = sFavoritesTitle,
                                    IsExpanded = bool.TrueString,
                                    ListName = null,
                                    RootFolderUrl = null,
                                    Type = SPNavigationElementType.GROUP,
                                    Url = null,
                                    ViewName = null,
                                    WebName = null,
                                    WebServiceContract = null
                                };
                                // The group is added before its children are filled, so an
                                // exception midway leaves it in the result with only the favorites
                                // processed so far.
                                oSettings.Add(oFavoritesNavigation);
                                foreach (SPNavigationElement oElement in oFavorites)
                                {
                                    // Each favorite becomes a leaf: its children are dropped, its
                                    // web name is copied into Description, and suffixes are
                                    // appended to its display name. For example, DisplayName
                                    // Tasks, WebName Team, Type LIST and ListName Issues ends up
                                    // as Tasks - Team - Issues, while a non-list keeps only the
                                    // web suffix.
                                    oElement.Children = null;
                                    oElement.Description = oElement.WebName;
                                    var sAdditionalDetails = string.Empty;
                                    if (!string.IsNullOrWhiteSpace(oElement.WebName))
                                    {
                                        sAdditionalDetails += string.Format(" - {0}", oElement.WebName);
                                    }
                                    if ((oElement.Type == SPNavigationElementType.LIST) && !string.IsNullOrWhiteSpace(oElement.ListName))
                                    {
                                        sAdditionalDetails += string.Format(" - {0}", oElement.ListName);
                                    }
                                    if (!string.IsNullOrWhiteSpace(sAdditionalDetails))
                                    {
                                        oElement.DisplayName += sAdditionalDetails;
                                    }
                                    oFavoritesNavigation.Children.Add(oElement);
                                }
                            }
                            catch(Exception oException)
                            {
                                Logger.Current.Log(oException.ToString(),
                                                   Category.Exception, 
                                                   Priority.Medium);
                            }
                        }
                        try
                        {
                            if (oSites != null)
                            {
                                foreach (SPNavigationElement oElement in oSites)
                                {
                                    // Sites are added at top level after the favorites group, with
                                    // WebName cleared.
                                    oElement.WebName = null;
                                    oSettings.Add(oElement);
                                }
                            }
                        }
                        catch(Exception oException)
                        {
                            Logger.Current.Log(oException.ToString(), 
                                               Category.Exception, 
                                               Priority.Medium);
                        }
                        
                        // Once this file is written, the next load takes the first branch and the
                        // separate caches are not read again; a write failure here leaves the
                        // method through the rethrow below.
                        SerializationService.SerializeToFile<SPNavigationElementCollection>(oSettings, navigationFilePath);
                    }
                }
            }
            catch { throw; }
            #endregion

            // With no files at all, the completion callback still receives an empty collection
            // rather than null.
            if (oSettings == null)
            {
                oSettings = new SPNavigationElementCollection();
            }
            // The result goes back through the async command's completion mechanism, so
            // SPNavigationElements is filled by the callback rather than by this worker method.
            LoadNavigationFromCacheCommand.OnCompleted(LoadNavigationFromCacheCommandOnExecuted, oSettings);
        }
        private void LoadNavigationFromCacheCommandOnExecuted(ISPNavigationElementCollection navigation)
        {
            if (navigation != null)
            {
                // Each entry is cast to the concrete SPNavigationElement, so a collection holding
                // some other implementation of the interface would throw InvalidCastException
                // here.
                foreach (SPNavigationElement oElement in navigation)
                {
                    SPNavigationElements.Add(oElement);
                }
            }
            // IsLoaded is set even when the collection was null or empty, and this is what enables
            // Save afterwards.
            IsLoaded = true;
            IsBusy = false;
        }
        private void LoadNavigationFromCacheCommandOnError(Exception error)
        {
            if (error != null)
            {
                Logger.Current.Log(error);
            }
            // IsLoaded stays false after a failure, so both load commands become available again
            // for a retry.
            IsBusy = false;
        }
        private bool LoadNavigationFromCacheCommandCanExecute(object param)
        { 
            return (!IsLoaded && !IsBusy);
        }
        #endregion
        #region SaveCommandExecute
        private void SaveCommandExecute(object param)
        {
            try
            {
                // Builds a separate top-level collection from Clone results rather than
                // serialising SPNavigationElements directly.
                var oNavigationData = new SPNavigationElementCollection();
                foreach (var oNavigationItem in SPNavigationElements)
                {
                    AddNavigationElementToNavigation((SPNavigationElement)oNavigationItem, ref oNavigationData);
                }
                // Only the combined navigation file is written; the separate favorites and sites
                // cache files are left as they are.
                SerializationService.SerializeToFile<SPNavigationElementCollection>(oNavigationData, navigationFilePath);
            }
            catch(Exception e)
            {
                // Any failure, including a cast failure on an entry that is not an
                // SPNavigationElement, is logged and not rethrown.
                SaveCommandOnError(e);
            }
        }
        /// <summary>
        /// Recursive step: appends a clone of the element to the given collection, and for groups
        /// replaces the clone's Children with a collection built by calling itself on each child.
        /// </summary>
        private void AddNavigationElementToNavigation(SPNavigationElement navigationElement, 
                                                      ref SPNavigationElementCollection navigation)
        {
            var oNavigationElement = navigationElement.Clone() as SPNavigationElement;
            if (oNavigationElement != null)
            {
                // Children and IsExpanded are kept only when Type is GROUP and ClientType is the
                // navigation-group type together; if either one differs, the element is saved as a
                // leaf.
                if ((oNavigationElement.Type != SPNavigationElementType.GROUP) || (oNavigationElement.ClientType != SPNavigationElement.ClientTypes.NavigationGroup))
                {
                    oNavigationElement.Children = null;
                    oNavigationElement.IsExpanded = null;
                }
                // The clone is added before its children are rebuilt; because the collection holds
                // the reference, the later Children assignment still ends up in the output.
                navigation.Add(oNavigationElement);
                if (oNavigationElement.Children != null)
                {
                    var oSubItems = oNavigationElement.Children;
                    var oSubItemsData = new SPNavigationElementCollection();
                    foreach (SPNavigationElement oSubItem in oSubItems)
                    {
                        AddNavigationElementToNavigation(oSubItem, ref oSubItemsData);
                    }
                    // A group with no children is saved with null Children rather than an empty
                    // list. For example, a group with two list children saves both as leaves,
                    // while a group with none saves Children as null.
                    if (oSubItemsData.Count > 0)
                    {
                        oNavigationElement.Children = oSubItemsData;
                    }
                    else
                    {
                        oNavigationElement.Children = null;
                    }
                }
            }
        }
        private void SaveCommandOnExecuted()
        {
        }
        private void SaveCommandOnError(Exception error)
        {
            if (error != null)
            {
                Logger.Current.Log(error);
            }
        }
        private bool SaveCommandCanExecute(object param)
        {
            // Saving requires a completed load, so an empty in-memory tree from before loading
            // cannot overwrite the navigation file.
            return (IsLoaded && !IsBusy);
        }
        #endregion
        #endregion
    }
}
