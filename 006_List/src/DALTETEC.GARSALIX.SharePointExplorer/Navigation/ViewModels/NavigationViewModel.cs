using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Net;

using DALTETEC.GARSALIX.Infrastructure.Composition;
using DALTETEC.GARSALIX.Infrastructure.Configuration;
using DALTETEC.GARSALIX.Infrastructure.MVVM;
using DALTETEC.GARSALIX.SharePoint.Client;
using DALTETEC.GARSALIX.SharePoint.Client.Models;
using DALTETEC.GARSALIX.SharePointExplorer.List;
using DALTETEC.GARSALIX.SharePointExplorer.Navigation.Events;
using DALTETEC.GARSALIX.Infrastructure.Logging;
using DALTETEC.GARSALIX.SharePointExplorer.Navigation.Views;


namespace DALTETEC.GARSALIX.SharePointExplorer.Navigation.ViewModels
{
    /// <summary>
    /// This view model holds the navigation tree, the flat list of its groups used by dialogs, and
    /// the current dialog name and data. It reacts to navigation change notifications by refreshing
    /// matching list, folder and web items.
    /// </summary>
    public sealed class NavigationViewModel : ViewModel
    {
        #region fields

        /// <summary>
        /// New ItemsSource that will be initilaizing NavigationViewModel's viewitems
        /// </summary>
        private ItemsSource<NavigationItemViewModelBase> viewItems;

        /// <summary>
        /// New ItemsSource that will be initilaizing NavigationViewModel's viewGroups
        /// </summary>
        private ItemsSource<NavigationItemGroupViewModel> viewGroups;

        /// <summary>
        /// NavigationItemGroupViewModel that will be initilaizing NavigationViewModel's rootItem
        /// </summary>
        private NavigationItemGroupViewModel rootItem;

        /// <summary>
        /// NavigationItemViewModelBase that will be initilaizing NavigationViewModel's selectedItem
        /// </summary>
        private NavigationItemViewModelBase selectedItem;

        /// <summary>
        /// Object that will be initilaizing NavigationViewModel's dialogName
        /// </summary>
        private object dialogName;

        /// <summary>
        /// Object that will be initilaizing NavigationViewModel's dialogData
        /// </summary>
        private object dialogData;

        #endregion

        #region constructors

        /// <summary>
        /// Initializes a new instance of the navigation view model.
        /// </summary>
        /// <param name="configurationService"> IConfigurationService initializing configurationService </param>
        /// <param name="navigationCacheService"> INavigationCacheService initializing navigationCacheService </param>
        /// <param name="navigationChangeNotificationService"> INavigationChangeNotificationService initializing navigationChangeNotificationService </param>
        public NavigationViewModel(IConfigurationService configurationService, INavigationCacheService navigationCacheService, INavigationChangeNotificationService navigationChangeNotificationService)
        {
            // The configuration provider must be read first, because the request and connection
            // limits below depend on it.
            ConfigurationProvider = configurationService.GetConfigurationProvider<ConfigurationProvider>();

            NavigationCacheService = navigationCacheService;
            NavigationChangeNotificationService = navigationChangeNotificationService;

            ViewItems = new ItemsSource<NavigationItemViewModelBase>();
            ViewGroups = new ItemsSource<NavigationItemGroupViewModel>();

            // The root group wraps the cached navigation elements, and the view model passes
            // itself as the owner.
            RootItem = new NavigationItemGroupViewModel(this, NavigationCacheService.SPNavigationElements);

            ExpandItemCommand = new Command(ExpandItemCommandExecute, ExpandItemCommandCanExecute);
            CollapseItemCommand = new Command(CollapseItemCommandExecute, CollapseItemCommandCanExecute);
            CollapseAllItemsCommand = new Command(CollapseAllItemsCommandExecute, CollapseAllItemsCommandCanExecute);
            MoveItemUpCommand = new Command(MoveItemUpCommandExecute, MoveItemUpCommandCanExecute);
            MoveItemDownCommand = new Command(MoveItemDownCommandExecute, MoveItemDownCommandCanExecute);
            DeleteItemCommand = new Command(DeleteItemCommandExecute, DeleteItemCommandCanExecute);
            MoveItemToCommand = new Command(MoveItemToCommandExecute, MoveItemToCommandCanExecute);
            SaveItemToCommand = new Command(SaveItemToCommandExecute, SaveItemToCommandCanExecute);
            OpenItemCommand = new Command(OpenItemCommandExecute, OpenItemCommandCanExecute);
            OpenItemInNewWindowCommand = new Command(OpenItemInNewWindowCommandExecute, OpenItemInNewWindowCommandCanExecute);
            OpenItemInBrowserCommand = new Command(OpenItemInBrowserCommandExecute, OpenItemInBrowserCommandCanExecute);
            OpenItemFromHeaderCommand = new Command(OpenItemFromHeaderCommandExecute, OpenItemFromHeaderCommandCanExecute);
            RefreshItemCommand = new Command(RefreshItemCommandExecute, RefreshItemCommandCanExecute);

            NewGroupCommand = new Command(NewGroupCommandExecute, NewGroupCommandCanExecute);
            NewLinkCommand = new Command(NewLinkCommandExecute, NewLinkCommandCanExecute);
            ShowPropertiesDialogCommand = new Command(ShowPropertiesDialogCommandExecute, ShowPropertiesDialogCommandCanExecute);
            ShowDialogCommand = new Command(ShowDialogCommandExecute, ShowDialogCommandCanExecute);
            CloseDialogCommand = new Command(CloseDialogCommandExecute, CloseDialogCommandCanExecute);

            // This subscribes after the commands exist because the handler calls
            // RefreshItemCommand. An event raised before the commands were created would fail
            // inside the handler's catch and refresh nothing.
            NavigationChangeNotificationService.NavigationChanged += NavigationChangeNotificationService_NavigationChanged;

            // The request limit scales with the machine and is then clamped. For example, a core
            // limit of 4 on 8 processors gives 32; with a minimum of 8 and a maximum of 24, the
            // result is 24. The maximum is checked last, so it wins if the configured minimum ever
            // exceeds it.
            int max = ConfigurationProvider.NavigationCoreRequestLimit  * Environment.ProcessorCount;
            if (max < ConfigurationProvider.NavigationMinRequestLimit)
            {
                max = ConfigurationProvider.NavigationMinRequestLimit;
            }
            
            if (max > ConfigurationProvider.NavigationMaxRequestLimit)
            {
                max = ConfigurationProvider.NavigationMaxRequestLimit;
            }

            MaxRequestLimit = max;

            // Setting default max connections
            if (ConfigurationProvider.AppConnectionLimit != ServicePointManager.DefaultConnectionLimit)
            {
                // DefaultConnectionLimit is process-wide, not per view model. It is only written
                // when it differs from the configured value, and it takes effect for service
                // points created after the change.
                ServicePointManager.DefaultConnectionLimit = ConfigurationProvider.AppConnectionLimit;
            }
        }
        #endregion

        #region properties

        /// <summary>
        /// This is static, so every instance shares one value, and the most recently constructed
        /// view model sets it for all of them.
        /// </summary>
        public static int MaxRequestLimit { get; private set; }

        public ConfigurationProvider ConfigurationProvider { get; private set; }

        public INavigationCacheService NavigationCacheService { get; private set; }

        public INavigationChangeNotificationService NavigationChangeNotificationService { get; private set; }

        /// <summary>
        /// Gets or sets the view items.
        /// </summary>
        public ItemsSource<NavigationItemViewModelBase> ViewItems
        {
            get
            {
                return viewItems;
            }

            set
            {
                // The setters notify only on a change, so reassigning the same reference raises no
                // PropertyChanged.
                if (viewItems != value)
                {
                    viewItems = value;
                    NotifyPropertyChanged("ViewItems");
                }
            }
        }

        /// <summary>
        /// Gets or sets the view groups.
        /// </summary>
        public ItemsSource<NavigationItemGroupViewModel> ViewGroups
        {
            get
            {
                return viewGroups;
            }

            set
            {
                if (viewGroups != value)
                {
                    viewGroups = value;
                    NotifyPropertyChanged("ViewGroups");
                }
            }
        }

        /// <summary>
        /// Gets or sets the root item.
        /// </summary>
        public NavigationItemGroupViewModel RootItem
        {
            get
            {
                return rootItem;
            }

            set
            {
                if (rootItem != value)
                {
                    rootItem = value;
                    NotifyPropertyChanged("RootItem");
                }
            }
        }

        /// <summary>
        /// Gets or sets the selected item.
        /// </summary>
        public NavigationItemViewModelBase SelectedItem
        {
            get
            {
                return selectedItem;
            }

            set
            {
                if (selectedItem != value)
                {
                    selectedItem = value;
                    NotifyPropertyChanged("SelectedItem");
                }
            }
        }

        /// <summary>
        /// Gets or sets the view name of the current dialog.
        /// </summary>
        public object DialogName
        {
            get
            {
                return dialogName;
            }

            set
            {
                // With object-typed values, != compares references. An equal value held in a
                // distinct instance still counts as a change and notifies.
                if (dialogName != value)
                {
                    dialogName = value;
                    NotifyPropertyChanged("DialogName");
                }
            }
        }

        /// <summary>
        /// Gets or sets the data required to complete the current dialog.
        /// </summary>
        public object DialogData
        {
            get
            {
                return dialogData;
            }

            set
            {
                if (dialogData != value)
                {
                    dialogData = value;
                    NotifyPropertyChanged("DialogData");
                }
            }
        }

        #endregion

        #region commands

        /// <summary>
        /// Gets the expand item command.
        /// </summary>
        public Command ExpandItemCommand { get; private set; }

        /// <summary>
        /// Gets the collapse item command.
        /// </summary>
        public Command CollapseItemCommand { get; private set; }

        /// <summary>
        /// Gets the collapse all items command.
        /// </summary>
        public Command CollapseAllItemsCommand { get; set; }

        /// <summary>
        /// Gets the move item up command.
        /// </summary>
        public Command MoveItemUpCommand { get; private set; }

        /// <summary>
        /// Gets the move item down command.
        /// </summary>
        public Command MoveItemDownCommand { get; private set; }

        /// <summary>
        /// Gets the move item command.
        /// </summary>
        public Command MoveItemToCommand { get; private set; }

        /// <summary>
        /// Gets the save item command.
        /// </summary>
        public Command SaveItemToCommand { get; private set; }

        /// <summary>
        /// Gets the open item.
        /// </summary>
        public Command OpenItemCommand { get; private set; }

        /// <summary>
        /// Gets the open item in new window.
        /// </summary>
        public Command OpenItemInNewWindowCommand { get; private set; }

        /// <summary>
        /// Gets the open item in browser.
        /// </summary>
        public Command OpenItemInBrowserCommand { get; private set; }

        /// <summary>
        /// Gets the open item from header command.
        /// </summary>
        public Command OpenItemFromHeaderCommand { get; private set; }

        /// <summary>
        /// Gets the refresh item.
        /// </summary>
        public Command RefreshItemCommand { get; private set; }

        /// <summary>
        /// Gets the delete item command.
        /// </summary>
        public Command DeleteItemCommand { get; private set; }

        /// <summary>
        /// Gets the new group command.
        /// </summary>
        public Command NewGroupCommand { get; private set; }

        /// <summary>
        /// Gets the new link command.
        /// </summary>
        public Command NewLinkCommand { get; private set; }

        /// <summary>
        /// Gets the show properties dialog command.
        /// </summary>
        public Command ShowPropertiesDialogCommand { get; private set; }

        /// <summary>
        /// Gets the show dialog command.
        /// </summary>
        public Command ShowDialogCommand { get; set; }

        /// <summary>
        /// Gets the close dialog command.
        /// </summary>
        public Command CloseDialogCommand { get; set; }

        #endregion

        #region expand item

        /// <summary>
        /// Returns a bool determining if the item can be expanded.
        /// </summary>
        private bool ExpandItemCommandCanExecute(object param)
        {
            NavigationItemViewModelBase navigationItemViewModelBase = param as NavigationItemViewModelBase;

            if (navigationItemViewModelBase != null)
            {
                // Expand is enabled only for expandable items that are currently collapsed.
                // Collapse requires the reverse.
                return navigationItemViewModelBase.CanExpand && navigationItemViewModelBase.IsExpanded == false;
            }

            return false;
        }

        /// <summary>
        /// Executes the commands that expands the item.
        /// </summary>
        private void ExpandItemCommandExecute(object param)
        {
            NavigationItemViewModel navigationItemViewModel = param as NavigationItemViewModel;

            if (navigationItemViewModel != null)
            {
                navigationItemViewModel.IsExpanded = true;
            }
        }

        #endregion

        #region collapse item
        /// <summary>
        /// Returns a bool determining if the item can be collapsed.
        /// </summary>
        private bool CollapseItemCommandCanExecute(object param)
        {
            NavigationItemViewModelBase navigationItemViewModelBase = param as NavigationItemViewModelBase;

            if (navigationItemViewModelBase != null)
            {
                return navigationItemViewModelBase.CanExpand && navigationItemViewModelBase.IsExpanded;
            }

            return false;
        }

        /// <summary>
        /// Executes the commands that collapses the item.
        /// </summary>
        private void CollapseItemCommandExecute(object param)
        {
            NavigationItemViewModelBase navigationItemViewModelBase = param as NavigationItemViewModelBase;

            if (navigationItemViewModelBase != null)
            {
                navigationItemViewModelBase.IsExpanded = false;
            }
        }
        #endregion

        #region collapse all items
        /// <summary>
        /// Returns a bool determining if all items can be collapsed.
        /// </summary>
        private bool CollapseAllItemsCommandCanExecute(object param)
        {
            return true;
        }

        /// <summary>
        /// Executes the commands that collapses all items.
        /// </summary>
        private void CollapseAllItemsCommandExecute(object param)
        {
            foreach (NavigationItemViewModelBase item in RootItem.SubItems)
            {
                // CanExecute filters out items that cannot expand or are already collapsed.
                if (CollapseItemCommand.CanExecute(item))
                {
                    CollapseItemCommand.Execute(item);
                }
            }
        }
        #endregion

        #region move item up

        /// <summary>
        /// Returns a bool determining if the item can be moved up one place in its item container.
        /// </summary>
        private bool MoveItemUpCommandCanExecute(object param)
        {
            try
            {
                NavigationItemViewModelBase navigationItemViewModelBase = param as NavigationItemViewModelBase;

                if (navigationItemViewModelBase != null)
                {
                    NavigationItemGroupViewModel navigationItemGroupViewModel = navigationItemViewModelBase.ParentItem as NavigationItemGroupViewModel;

                    if (navigationItemGroupViewModel != null)
                    {
                        // IndexOf returns -1 for an element missing from the group, so both a
                        // missing element and the first element report false.
                        return navigationItemGroupViewModel.ObservableSPNavigationElements.IndexOf(navigationItemViewModelBase.SPNavigationElement) > 0;
                    }
                }
            }
            catch (Exception ex)
            {
                // A failed lookup is logged and disables the command.
                Logger.Current.Log(ex.ToString(), Category.Exception, Priority.Medium);
            }

            return false;
        }


        /// <summary>
        /// Executes the command that moves the item up one place in its item container
        /// </summary>
        private void MoveItemUpCommandExecute(object param)
        {
            try
            {
                NavigationItemViewModelBase navigationItemViewModelBase = param as NavigationItemViewModelBase;

                if (navigationItemViewModelBase != null)
                {
                    NavigationItemGroupViewModel navigationItemGroupViewModel = navigationItemViewModelBase.ParentItem as NavigationItemGroupViewModel;

                    if (navigationItemGroupViewModel != null)
                    {
                        int oldIndex = navigationItemGroupViewModel.ObservableSPNavigationElements.IndexOf(navigationItemViewModelBase.SPNavigationElement);
                        int newIndex = oldIndex - 1;
                        // This guard repeats the CanExecute rule, so a stale or missing index (0
                        // or -1) never reaches Move.
                        if (oldIndex > 0)
                        {
                            navigationItemGroupViewModel.ObservableSPNavigationElements.Move(oldIndex, newIndex);

                            // The new order is persisted through the cache service only after a
                            // move has actually happened.
                            if (NavigationCacheService.SaveCommand.CanExecute(null))
                            {
                                NavigationCacheService.SaveCommand.Execute(null);
                            }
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

        #region move item down

        /// <summary>
        /// Returns a bool determining if the item can be moved down one place in its item container.
        /// </summary>
        private bool MoveItemDownCommandCanExecute(object param)
        {
            try
            {
                NavigationItemViewModelBase navigationItemViewModelBase = param as NavigationItemViewModelBase;

                if (navigationItemViewModelBase != null)
                {
                    NavigationItemGroupViewModel navigationItemGroupViewModel = navigationItemViewModelBase.ParentItem as NavigationItemGroupViewModel;

                    if (navigationItemGroupViewModel != null)
                    {
                        // The last valid index is Count - 1. With three elements, only indexes 0
                        // and 1 can move down.
                        return navigationItemGroupViewModel.ObservableSPNavigationElements.IndexOf(navigationItemViewModelBase.SPNavigationElement) < navigationItemGroupViewModel.ObservableSPNavigationElements.Count - 1;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Current.Log(ex.ToString(), Category.Exception, Priority.Medium);
            }
            return false;
        }

        /// <summary>
        /// Executes the command that moves the item down one place in its item container
        /// </summary>
        private void MoveItemDownCommandExecute(object param)
        {
            try
            {
                NavigationItemViewModelBase navigationItemViewModelBase = param as NavigationItemViewModelBase;

                if (navigationItemViewModelBase != null)
                {
                    NavigationItemGroupViewModel navigationItemGroupViewModel = navigationItemViewModelBase.ParentItem as NavigationItemGroupViewModel;

                    if (navigationItemGroupViewModel != null)
                    {
                        int oldIndex = navigationItemGroupViewModel.ObservableSPNavigationElements.IndexOf(navigationItemViewModelBase.SPNavigationElement);
                        int newIndex = oldIndex + 1;
                        // Move is called only when the target index is still inside the
                        // collection.
                        if (newIndex < navigationItemGroupViewModel.ObservableSPNavigationElements.Count)
                        {
                            navigationItemGroupViewModel.ObservableSPNavigationElements.Move(oldIndex, newIndex);

                            if (NavigationCacheService.SaveCommand.CanExecute(null))
                            {
                                NavigationCacheService.SaveCommand.Execute(null);
                            }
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

        #region move item to

        /// <summary>
        /// Determines whether the 'move item' command can be executed
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        private bool MoveItemToCommandCanExecute(object param)
        {
            NavigationItemViewModelBase navigationItemViewModelBase = param as NavigationItemViewModelBase;

            if (navigationItemViewModelBase != null)
            {
                NavigationItemGroupViewModel navigationItemGroupViewModel = navigationItemViewModelBase.ParentItem as NavigationItemGroupViewModel;

                if (navigationItemGroupViewModel != null)
                {
                    // Moving is allowed only for items whose parent is a group, which is the
                    // opposite rule from saving.
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Executes the command that moves an item from one group to another, Moving the item is done using the 'NavigationItemGroupView' dialog to determine the destination group 
        /// </summary>
        /// <param name="param"></param>
        private void MoveItemToCommandExecute(object param)
        {
            try
            {
                NavigationItemViewModelBase navigationItemViewModelBase = param as NavigationItemViewModelBase;

                if (navigationItemViewModelBase != null && ShowDialogCommand.CanExecute(ViewNames.MoveToView))
                {
                    // DialogData is assigned before the dialog name is set. When the DialogName
                    // change is announced, a view reacting to it already finds the item to move.
                    DialogData = navigationItemViewModelBase;
                    ShowDialogCommand.Execute(ViewNames.MoveToView);
                }
            }
            catch (Exception ex)
            {
                Logger.Current.Log(ex.ToString());
            }
        }
        #endregion

        #region save item to
        /// <summary>
        /// Determines whether the 'save item' command can be executed
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        private bool SaveItemToCommandCanExecute(object param)
        {
            NavigationItemViewModelBase navigationItemViewModelBase = param as NavigationItemViewModelBase;

            if (navigationItemViewModelBase != null)
            {
                NavigationItemGroupViewModel navigationItemGroupViewModel = navigationItemViewModelBase.ParentItem as NavigationItemGroupViewModel;

                // Saving to a group is offered only for items whose parent is not a group, such as
                // items found through browsing.
                if (navigationItemGroupViewModel == null)
                {
                    return true;
                }
            }

            return false;
        }
        /// <summary>
        /// Executes the command that saves an item to a group, Saving the item is done using the 'NavigationItemGroupView' dialog to determine the destination group 
        /// </summary>
        /// <param name="param"></param>
        private void SaveItemToCommandExecute(object param)
        {
            try
            {
                NavigationItemViewModelBase navigationItemViewModelBase = param as NavigationItemViewModelBase;

                if (navigationItemViewModelBase != null && ShowDialogCommand.CanExecute(ViewNames.SaveToView))
                {
                    // DialogData is assigned before the name for the same reason as in the move
                    // dialog, so the save-to view sees its item as soon as it appears.
                    DialogData = navigationItemViewModelBase;
                    ShowDialogCommand.Execute(ViewNames.SaveToView);
                }
            }
            catch (Exception ex)
            {
                Logger.Current.Log(ex.ToString());
            }
        }
        #endregion

        #region open item

        /// <summary>
        /// Determines whether the 'open item' command can be executed.
        /// </summary>
        private bool OpenItemCommandCanExecute(object param)
        {
            NavigationItemViewModel navigationItemViewModel = param as NavigationItemViewModel;

            if (navigationItemViewModel != null)
            {
                ISPNavigationElement navigationElement = navigationItemViewModel.SPNavigationElement;

                if (navigationElement != null)
                {
                    // Only lists, folders and the recent-documents AllItems element open in a
                    // workspace. Every other type, including other AllItems client types, is
                    // refused.
                    switch (navigationElement.Type)
                    {
                        case SPNavigationElementType.List:
                        case SPNavigationElementType.Folder:
                            return true;
                        case SPNavigationElementType.AllItems:
                            if (navigationElement.ClientType == SPNavigationElement.ClientTypes.RecentDocuments)
                            {
                                return true;
                            }
                            return false;
                        default:
                            return false;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Executes the command that opens an explorer instance for the selected list or library.
        /// </summary>
        private void OpenItemCommandExecute(object param)
        {
            NavigationItemViewModel navigationItemViewModel = param as NavigationItemViewModel;

            if (navigationItemViewModel == null || navigationItemViewModel.SPNavigationElement == null)
            {
                return;
            }

            switch (navigationItemViewModel.SPNavigationElement.Type)
            {
                case SPNavigationElementType.List:
                case SPNavigationElementType.Folder:
                    var service = ServiceLocator.Current.GetInstance<IListWorkspaceService>();
                    // The final false opens in the current window. The new-window command passes
                    // true instead.
                    service.OpenWorkspace(navigationItemViewModel.SPNavigationElement, null, false);
                    break;
                case SPNavigationElementType.AllItems:
                    if (navigationItemViewModel.SPNavigationElement.ClientType == SPNavigationElement.ClientTypes.RecentDocuments)
                    {
                        var serviceClient = ServiceLocator.Current.GetInstance<IListWorkspaceService>();
                        serviceClient.OpenWorkspace(navigationItemViewModel.SPNavigationElement, null, false);
                    }
                    break;
            }
        }
        #endregion

        #region open item in new window

        /// <summary>
        /// Determines whether the 'open item in new window' command can be executed.
        /// </summary>
        private bool OpenItemInNewWindowCommandCanExecute(object param)
        {
            try
            {
                NavigationItemViewModel navigationItemViewModel = param as NavigationItemViewModel;

                if (navigationItemViewModel != null)
                {
                    if (navigationItemViewModel.SPNavigationElement != null)
                    {
                        if (navigationItemViewModel.SPNavigationElement.Type == SPNavigationElementType.List ||
                            navigationItemViewModel.SPNavigationElement.Type == SPNavigationElementType.Folder ||
                            (
                                navigationItemViewModel.SPNavigationElement.Type == SPNavigationElementType.AllItems
                                &&
                                navigationItemViewModel.SPNavigationElement.ClientType == SPNavigationElement.ClientTypes.RecentDocuments
                            )
                            )
                        {
                            var service = ServiceLocator.Current.GetInstance<IListWorkspaceService>();
                            // Opening in a new window is offered only while the workspace service
                            // reports active workspaces. If the lookup throws, the command is
                            // disabled after logging.
                            return service.HadActiveWorkspaces();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Current.Log(ex.ToString(), Category.Exception, Priority.High);
            }

            return false;
        }

        /// <summary>
        /// Executes the command that opens a new explorer window for the current list or library.
        /// </summary>
        private void OpenItemInNewWindowCommandExecute(object param)
        {
            NavigationItemViewModel navigationItemViewModel = param as NavigationItemViewModel;

            if (navigationItemViewModel != null)
            {
                if (navigationItemViewModel.SPNavigationElement != null)
                {
                    if (navigationItemViewModel.SPNavigationElement.Type == SPNavigationElementType.List ||
                            navigationItemViewModel.SPNavigationElement.Type == SPNavigationElementType.Folder ||
                            (
                                navigationItemViewModel.SPNavigationElement.Type == SPNavigationElementType.AllItems
                                &&
                                navigationItemViewModel.SPNavigationElement.ClientType == SPNavigationElement.ClientTypes.RecentDocuments
                            )
                        )
                    {
                        var service = ServiceLocator.Current.GetInstance<IListWorkspaceService>();
                        service.OpenWorkspace(navigationItemViewModel.SPNavigationElement, null, true);
                    }
                }
            }
        }
        #endregion

        #region open item in browser

        /// <summary>
        /// Determines whether the 'open item in browser' command can be executed.
        /// </summary>
        private bool OpenItemInBrowserCommandCanExecute(object param)
        {
            NavigationItemViewModel navigationItemViewModel = param as NavigationItemViewModel;

            // Any item with an element can be opened in the browser, whatever its type.
            if (navigationItemViewModel != null && navigationItemViewModel.SPNavigationElement != null)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Executes the command that opens the “Absolute URL” property in a web browser
        /// </summary>
        private void OpenItemInBrowserCommandExecute(object param)
        {
            try
            {
                NavigationItemViewModel navigationItemViewModel = param as NavigationItemViewModel;

                if (navigationItemViewModel != null && navigationItemViewModel.SPNavigationElement != null)
                {
                    var url = new Uri(navigationItemViewModel.SPNavigationElement.Url, UriKind.RelativeOrAbsolute);

                    if (!url.IsAbsoluteUri)
                    {
                        // If TryCreate fails, url becomes null, and building the start info then
                        // throws. The empty catch below absorbs this, so nothing opens.
                        Uri.TryCreate(new Uri(navigationItemViewModel.SPNavigationElement.WebServiceContract.ServiceUrl), url, out url);
                    }

                    // A URL given as the file name is opened by the shell's default handler. No
                    // events are raised on exit.
                    var process = new Process { EnableRaisingEvents = false, StartInfo = new ProcessStartInfo(url.ToString()) };

                    process.Start();
                }
            }
            catch
            {
                //ignore
            }
        }
        #endregion

        #region open item from header command

        /// <summary>
        /// Determines if we can execute open item from header command
        /// </summary>
        /// <param name="param">Command parameter</param>
        /// <returns>Flag indicating that command execution is allowed</returns>
        private bool OpenItemFromHeaderCommandCanExecute(object param)
        {
            return true;
        }

        /// <summary>
        /// Executes the open item from header command
        /// </summary>
        /// <param name="param">Command parameter</param>
        private void OpenItemFromHeaderCommandExecute(object param)
        {
            // the tree's double-click hands the item with the clicked element
            IList<object> multiParams = param as IList<object>;
            // Only the first entry of a multi-value parameter is used. An empty list is passed on
            // unchanged, which neither open command accepts.
            if (multiParams != null && multiParams.Count > 0)
            {
                param = multiParams[0];
            }

            // Opening inside the application takes precedence. The browser is the fallback for
            // element types the workspace cannot open.
            if (OpenItemCommand.CanExecute(param))
            {
                OpenItemCommand.Execute(param);
                return;
            }

            if (OpenItemInBrowserCommand.CanExecute(param))
            {
                OpenItemInBrowserCommand.Execute(param);
                return;
            }
        }

        #endregion

        #region refresh item

        /// <summary>
        /// Determines whether the 'refresh item' command can be executed.
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        private bool RefreshItemCommandCanExecute(object param)
        {
            NavigationItemViewModel navigationItemViewModel = param as NavigationItemViewModel;

            // Refresh applies only to items populated on demand, because a refresh re-runs that
            // population.
            if (navigationItemViewModel == null || navigationItemViewModel.SPNavigationElement == null || !navigationItemViewModel.PopulateOnDemand)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Executes the 'refresh list' command, performing the refreshment in two steps, just as we did the previous population,
        /// First colapses the item and then expands the item by setting both properties
        /// </summary>
        /// <param name="param"></param>
        private void RefreshItemCommandExecute(object param)
        {
            NavigationItemViewModel navigationItemViewModel = param as NavigationItemViewModel;

            // This repeats the CanExecute checks and also requires PopulateOnDemandCanExecute, so
            // the command can be enabled yet still do nothing when population is not currently
            // allowed.
            if (navigationItemViewModel != null && navigationItemViewModel.SPNavigationElement != null && navigationItemViewModel.PopulateOnDemand && navigationItemViewModel.PopulateOnDemandCanExecute(null))
            {
                // Make sure that the item is not already populated so that the refresh will take place again
                navigationItemViewModel.IsPopulatedOnDemand = false;
                // Setting false and then true makes IsExpanded actually change even when the item
                // was already expanded, so the expansion path runs again. It runs after
                // IsPopulatedOnDemand has been cleared.
                navigationItemViewModel.IsExpanded = false;
                navigationItemViewModel.IsExpanded = true;
            }
        }

        #endregion

        #region delete item
        /// <summary>
        /// Determines whether the 'delete item' command can be executed.
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        private bool DeleteItemCommandCanExecute(object param)
        {
            NavigationItemViewModelBase navigationItemViewModelBase = param as NavigationItemViewModelBase;

            if (navigationItemViewModelBase != null)
            {
                NavigationItemGroupViewModel navigationItemGroupViewModel = navigationItemViewModelBase.ParentItem as NavigationItemGroupViewModel;

                if (navigationItemGroupViewModel != null)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Executes the 'delete item' command.
        /// </summary>
        /// <param name="param"></param>
        private void DeleteItemCommandExecute(object param)
        {
            NavigationItemViewModelBase navigationItemViewModelBase = param as NavigationItemViewModelBase;

            if (navigationItemViewModelBase != null)
            {
                NavigationItemGroupViewModel navigationItemGroupViewModel = navigationItemViewModelBase.ParentItem as NavigationItemGroupViewModel;

                if (navigationItemGroupViewModel != null)
                {
                    ISPNavigationElement navigationItem = navigationItemViewModelBase.SPNavigationElement;

                    // This requires the element to be in the parent's own collection, so a save is
                    // issued only when something was removed.
                    if (navigationItem != null && navigationItemGroupViewModel.ObservableSPNavigationElements.Contains(navigationItem))
                    {
                        navigationItemGroupViewModel.ObservableSPNavigationElements.Remove(navigationItem);

                        // Deleting saves immediately. There is no confirmation step here.
                        if (NavigationCacheService.SaveCommand.CanExecute(null))
                        {
                            NavigationCacheService.SaveCommand.Execute(null);
                        }
                    }
                }
            }
        }
        #endregion

        #region new group

        /// <summary>
        /// Determines whether the 'new navigation item group' command can be executed.
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        private bool NewGroupCommandCanExecute(object param)
        {
            return true;
        }

        /// <summary>
        /// Executes the 'new navigation item group' command.
        /// </summary>
        /// <param name="param"></param>
        private void NewGroupCommandExecute(object param)
        {
            if (ShowDialogCommand.CanExecute(ViewNames.NewGroupView))
            {
                ShowDialogCommand.Execute(ViewNames.NewGroupView);
            }
        }

        #endregion

        #region new link

        /// <summary>
        /// Determines whether the 'new navigation item link' command can be executed.
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        private bool NewLinkCommandCanExecute(object param)
        {
            return true;
        }

        /// <summary>
        /// Executes the 'new navigation item link' command.
        /// </summary>
        /// <param name="param"></param>
        private void NewLinkCommandExecute(object param)
        {
            if (ShowDialogCommand.CanExecute(ViewNames.NewLinkView))
            {
                // A null parameter leaves any earlier DialogData in place rather than clearing it.
                if (param != null)
                {
                    DialogData = param;
                }

                ShowDialogCommand.Execute(ViewNames.NewLinkView);
            }
        }

        #endregion

        #region show properties dialog

        /// <summary>
        /// Determines whether the 'show properties dialog' command can be executed.
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        private bool ShowPropertiesDialogCommandCanExecute(object param)
        {
            // Properties can be shown for any navigation item, whether it is a group or a plain
            // item.
            return param is NavigationItemViewModelBase;
        }

        /// <summary>
        /// Executes the 'show properties dialog' command.
        /// </summary>
        /// <param name="param"></param>
        private void ShowPropertiesDialogCommandExecute(object param)
        {
            if (ShowDialogCommand.CanExecute(ViewNames.PropertiesView))
            {
                DialogData = param;
                ShowDialogCommand.Execute(ViewNames.PropertiesView);
            }
        }

        #endregion

        #region show dialog

        /// <summary>
        /// Determines whether the 'show dialog' command can be executed.
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        private bool ShowDialogCommandCanExecute(object param)
        {
            return true;
        }

        /// <summary>
        /// Executes the 'show dialog' command.
        /// </summary>
        /// <param name="param"></param>
        private void ShowDialogCommandExecute(object param)
        {
            IList<object> multiParams = param as IList<object>;
            // A list parameter must hold exactly two entries, in the order name then data. A list
            // of any other length sets neither value, but the groups are still rebuilt.
            if (multiParams != null)
            {
                if (multiParams.Count == 2)
                {
                    // The data is set before the name, so listeners on DialogName read data that
                    // belongs to the new dialog.
                    DialogData = multiParams[1];
                    DialogName = multiParams[0];
                }
            }
            else
            {
                // A plain parameter sets only the name, and DialogData keeps whatever was assigned
                // before the call.
                DialogName = param;
            }

            // The group list is rebuilt every time a dialog opens, so any group picker in the
            // dialog reflects the current tree.
            InvalidateGroups();
        }

        /// <summary>
        /// Determines whether the 'close dialog' command can be executed.
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        private bool CloseDialogCommandCanExecute(object param)
        {
            return true;
        }

        /// <summary>
        /// Executes the 'close dialog' command.
        /// </summary>
        /// <param name="param"></param>
        private void CloseDialogCommandExecute(object param)
        {
            // Both dialog values are cleared before the groups are rebuilt.
            DialogName = null;
            DialogData = null;
            InvalidateGroups();
        }

        #endregion

        #region methods

        /// <summary>
        /// Resets the viewgroups collection.
        /// </summary>
        public void InvalidateGroups()
        {
            // The list is cleared first because the traversal appends; without this, every call
            // would add the whole tree again.
            ViewGroups.Clear();
            AddGroupsToViewGroups(RootItem);
        }

        /// <summary>
        /// Traverses a given navigation group, adding every sub group to the view group collection.
        /// </summary>
        /// <param name="parentGroup">The parent group to traverse.</param>
        public void AddGroupsToViewGroups(NavigationItemGroupViewModel parentGroup)
        {
            if (parentGroup != null)
            {
                // This is a pre-order walk, so a parent always precedes its subgroups. For
                // example, root with groups A (containing A1) and B yields root, A, A1, B. A null
                // group adds nothing.
                ViewGroups.Add(parentGroup);

                foreach (NavigationItemViewModelBase child in parentGroup.SubItems)
                {
                    // Only group children are followed. Plain items are skipped, and their
                    // descendants are never reached.
                    if (child is NavigationItemGroupViewModel)
                    {
                        NavigationItemGroupViewModel childAsGroup = (NavigationItemGroupViewModel)child;

                        AddGroupsToViewGroups(childAsGroup);
                    }
                }
            }
        }

        /// <summary>
        /// Nothing is released here. The NavigationChanged subscription made in the constructor
        /// stays attached.
        /// </summary>
        public void Release()
        {
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Re-Populates a list or library root folder after re-saving navigation to the service cache
        /// </summary>
        private void NavigationChangeNotificationService_NavigationChanged(object sender, NavigationChangedEventArgs e)
        {
            try
            {
                // This walks backwards by index. Refreshing or collapsing an entry can change
                // ViewItems, and going from the end keeps the indexes still to be visited pointing
                // at the same entries when later entries are removed.
                for (int i = ViewItems.Count - 1; i > -1; i--)
                {
                    var ivm = ViewItems[i] as NavigationItemViewModel;
                    if (ivm != null && ivm.SPNavigationElement != null)
                    {
                        if (ivm.SPNavigationElement.Type == SPNavigationElementType.List ||
                            ivm.SPNavigationElement.Type == SPNavigationElementType.Folder)
                        {
                            // Lists and folders match the changed navigation only when both the
                            // service URL and the element URL are equal, ignoring case with
                            // invariant rules. A list with the same URL under a different service
                            // is left alone.
                            if (ivm.SPNavigationElement.WebServiceContract.ServiceUrl.Equals(e.SPNavigation.WebServiceContract.ServiceUrl, StringComparison.InvariantCultureIgnoreCase) &&
                                ivm.SPNavigationElement.Url.Equals(e.SPNavigation.Url, StringComparison.InvariantCultureIgnoreCase))
                            {
                                if (RefreshItemCommand.CanExecute(ivm))
                                {
                                    RefreshItemCommand.Execute(ivm);
                                }
                            }
                        }
                        else if (ivm.SPNavigationElement.Type == SPNavigationElementType.Web)
                        {
                            if (ivm.SPNavigationElement.WebServiceContract.ServiceUrl.Equals(e.SPNavigation.WebServiceContract.ServiceUrl, StringComparison.InvariantCultureIgnoreCase) &&
                                ivm.SPNavigationElement.Url.Equals(e.SPNavigation.Url, StringComparison.InvariantCultureIgnoreCase))
                            {
                                // A matching web is renamed and collapsed rather than refreshed,
                                // so its children are rebuilt only when it is next expanded.
                                ivm.Title = e.SPNavigation.DisplayName;
                                ivm.IsExpanded = false;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure while walking the items is logged, and the remaining items in the
                // loop are skipped.
                Logger.Current.Log(ex.ToString(), Category.Exception, Priority.High);
            }
        }

        #endregion
    }
}
