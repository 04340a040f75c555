/*
 * Drives one list view in the explorer. When the view is opened, it loads the view definition if
 * needed and builds the query and field view models. It then fetches one page of items from the
 * list service and shows them flat or in one or two group levels. Loading runs through
 * AsyncCommand objects: each Execute method calls the service and passes its results through
 * OnCompleted to an OnExecuted callback, while the OnError callbacks put the exception on the
 * owning list and clear IsBusy. The paginator, selection cache and group-state cache outlive a
 * single page load, so further pages append, cached selections are restored and group expansion is
 * kept.
 */
namespace DALTETEC.GARSALIX.SharePointExplorer.List.ViewModels
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.Caching;
    using System.Threading;
    using System.Windows.Input;
    using DALTETEC.GARSALIX.Infrastructure;
    using DALTETEC.GARSALIX.Infrastructure.Diagnostics;
    using DALTETEC.GARSALIX.Infrastructure.IO;
    using DALTETEC.GARSALIX.Infrastructure.MVVM;
    using DALTETEC.GARSALIX.SharePoint.Client;
    using DALTETEC.GARSALIX.SharePoint.Client.Models;

    /// <summary>
    /// View model for a single view of a list; it also serves as the IViewContext handed to its
    /// selection, finder, paginator, field, item and group view models.
    /// </summary>
    public class ViewViewModel : ViewModel, IViewContext
    {
        #region Events

        /// <summary>
        /// Raised by UpdateColumnAutoSizing after each loaded page has been placed in Items, so a
        /// subscribed view can resize its columns to the new content.
        /// </summary>
        public event EventHandler ColumnAutoSizingRequested;

        #endregion


        #region Fields

        private ISPView spView;
        private ISPListService listService;
        private string title;
        private bool paged;
        private ListViewModel list;
        private QueryViewModel query;
        private ItemsSource<FieldViewModel> fields;
        private ItemsSource<ItemViewModel> items;
        private ItemSelectionViewModel selection;
        private ItemSelectionCacheViewModel selectionCache;
        private ItemGroupStateCacheViewModel groupStateCache;
        private ItemCollectionFinderViewModel finder;
        /// <summary>
        /// Holds one entry per loaded page; the last page's position drives paging of the next
        /// items load, and Clear with clearPaginator resets it.
        /// </summary>
        private ItemCollectionPaginatorViewModel paginator;
        /// <summary>
        /// Number of group-by fields of the view's query, set after each page load.
        /// </summary>
        private int groupsCount;
        private bool isSelected;
        /// <summary>
        /// True while a loaded page is being placed into Items and the cached selection is being
        /// restored.
        /// </summary>
        private bool isSuspended;

        #endregion


        #region Constructors

        /// <summary>
        /// Requires a non-null list, whose list service is read here. With a null view the title
        /// stays null and none of the commands are created; with a view, the commands are built and
        /// LoadItemsCommand is given ApartmentState.STA.
        /// </summary>
        public ViewViewModel(ISPView spView, ListViewModel list)
        {
            this.SPView = spView;
            this.Title = SPView == null ? null : SPView.DisplayName;
            this.List = list;
            this.ListService = this.List.SPListService;
            this.Items = new ItemsSource<ItemViewModel>();
            // Selection, finder and paginator receive this instance as their context; the two
            // caches take no context and persist across loads.
            this.Selection = new ItemSelectionViewModel(this);
            this.SelectionCache = new ItemSelectionCacheViewModel();
            this.GroupStateCache = new ItemGroupStateCacheViewModel();
            this.Finder = new ItemCollectionFinderViewModel(this);
            this.Paginator = new ItemCollectionPaginatorViewModel(this);
            

            if (this.SPView != null)
            {
                this.LoadCommand = new Command(this.LoadCommandExecute);
                this.UnloadCommand = new Command(this.UnloadCommandExecute);
                this.LoadViewCommand = new AsyncCommand(this.LoadViewCommandExecute, this.LoadViewCommandCanExecute, this.LoadViewCommandOnError);
                this.LoadItemsCommand = new AsyncCommand(this.LoadItemsCommandExecute, this.LoadItemsCommandCanExecute, this.LoadItemsCommandOnError, apartmentState: ApartmentState.STA);
                this.SelectAllItemsCommand = new Command(this.SelectAllItemsCommandExecute);
            }
        }

        #endregion


        #region Properties

        public ISPView SPView
        {
            get { return this.spView; }
            set
            {
                if (this.spView != value)
                {
                    this.spView = value;
                    NotifyPropertyChanged("SPView");
                }
            }
        }

        public ISPListService ListService
        {
            get { return this.listService; }
            private set { this.listService = value; }
        }

        /// <summary>
        /// Created anew by each LoadCommand and cancelled on unload; SetProperties hands its token
        /// to the view's SPResourceProvider, so it must be set before SetProperties runs.
        /// </summary>
        internal CancellationTokenSource ResourceProviderCancellationTokenSource { get; set; }
        /// <summary>
        /// Created lazily through TempFolderHelper by the first items load, then reused by later
        /// loads of this view.
        /// </summary>
        public string TempFolderPath { get; set; }

        public string Title
        {
            get { return this.title; }
            set
            {
                if (this.title != value)
                {
                    this.title = value;
                    NotifyPropertyChanged("Title");
                }
            }
        }

        public bool Paged
        {
            get { return this.paged; }
            set
            {
                if (this.paged != value)
                {
                    this.paged = value;
                    NotifyPropertyChanged("Paged");
                }
            }
        }

        public int GroupsCount
        {
            get { return this.groupsCount; }
            set
            {
                if (this.groupsCount != value)
                {
                    this.groupsCount = value;
                    NotifyPropertyChanged("GroupsCount");
                }
            }
        }

        public bool IsSelected
        {
            get { return this.isSelected; }
            set
            {
                if (this.isSelected != value)
                {
                    this.isSelected = value;
                    NotifyPropertyChanged("IsSelected");
                }
            }
        }

        public bool IsSuspended
        {
            get { return this.isSuspended; }
            set
            {
                if (this.isSuspended != value)
                {
                    this.isSuspended = value;
                    NotifyPropertyChanged("IsSuspended");
                }
            }
        }

        public ListViewModel List
        {
            get { return this.list; }
            set
            {
                if (this.list != value)
                {
                    this.list = value;
                    NotifyPropertyChanged("List");
                }
            }
        }

        public ItemSelectionViewModel Selection
        {
            get { return this.selection; }
            set
            {
                if (this.selection != value)
                {
                    this.selection = value;
                    NotifyPropertyChanged("Selection");
                }
            }
        }

        public ItemSelectionCacheViewModel SelectionCache
        {
            get { return this.selectionCache; }
            set
            {
                if (this.selectionCache != value)
                {
                    this.selectionCache = value;
                    NotifyPropertyChanged("SelectionCache");
                }
            }
        }

        public ItemGroupStateCacheViewModel GroupStateCache
        {
            get { return this.groupStateCache; }
            set
            {
                if (this.groupStateCache != value)
                {
                    this.groupStateCache = value;
                    NotifyPropertyChanged("GroupStateCache");
                }
            }
        }

        public ItemCollectionFinderViewModel Finder
        {
            get { return this.finder; }
            set
            {
                if (this.finder != value)
                {
                    this.finder = value;
                    NotifyPropertyChanged("Finder");
                }
            }
        }

        public ItemCollectionPaginatorViewModel Paginator
        {
            get { return this.paginator; }
            set
            {
                if (this.paginator != value)
                {
                    this.paginator = value;
                    NotifyPropertyChanged("Paginator");
                }
            }
        }

        /// <summary>
        /// Rebuilt from the view's query in SetProperties and set to null on unload; the items load
        /// reads both its SPQuery and the output of GetSPQuery.
        /// </summary>
        public QueryViewModel Query
        {
            get { return this.query; }
            set
            {
                if (this.query != value)
                {
                    this.query = value;
                    NotifyPropertyChanged("Query");
                }
            }
        }

        /// <summary>
        /// Gets or sets the fields.
        /// </summary>
        /// <value>The fields.</value>
        public ItemsSource<FieldViewModel> Fields
        {
            get { return this.fields; }
            set
            {
                if (this.fields != value)
                {
                    this.fields = value;
                    NotifyPropertyChanged("Fields");
                }
            }
        }

        /// <summary>
        /// Gets or sets the items.
        /// </summary>
        /// <value>The items.</value>
        public ItemsSource<ItemViewModel> Items
        {
            get { return this.items; }
            set
            {
                if (this.items != value)
                {
                    this.items = value;
                    NotifyPropertyChanged("Items");
                }
            }
        }

        #endregion


        #region Commands

        /// <summary>
        /// Gets the load view command.
        /// </summary>
        public AsyncCommand LoadViewCommand { get; private set; }

        /// <summary>
        /// Gets or sets the load items command.
        /// </summary>
        public AsyncCommand LoadItemsCommand { get; set; }

        /// <summary>
        /// Gets the refresh command.
        /// </summary>
        public Command RefreshCommand { get; private set; }

        /// <summary>
        /// Gets the select all items command.
        /// </summary>
        public Command SelectAllItemsCommand { get; internal set; }

        #endregion


        #region Load an Unload Commands

        /// <summary>
        /// Opens the view. If the view definition is not loaded yet, only LoadViewCommand runs
        /// here; its completion callback calls SetProperties and starts the items load, so this
        /// method returns early. Otherwise the properties are rebuilt and the first page is loaded
        /// from scratch. Items, selection, paginator, finder and selection cache are cleared, while
        /// the group-state cache is kept so groups reopen as the user left them.
        /// </summary>
        private void LoadCommandExecute()
        {
            this.IsSelected = true;
            // A fresh token source and a uniquely named MemoryCache are created for each load;
            // UnloadCommandExecute cancels and disposes them.
            this.ResourceProviderCancellationTokenSource = new CancellationTokenSource();
            this.Cache = new MemoryCache(Guid.NewGuid().ToString());

            if (!this.SPView.Loaded)
            {
                if (this.LoadViewCommand.CanExecute(null))
                {
                    // IsBusy is cleared again by the items load callbacks or by
                    // LoadViewCommandOnError.
                    this.IsBusy = true;
                    this.LoadViewCommand.Execute(null);
                }
                return;
            }

            this.SetProperties();

            if (this.LoadItemsCommand.CanExecute(null))
            {
                this.IsBusy = true;
                // Resetting the paginator makes the load start at the first page, because paging
                // is only set when pages exist.
                this.Clear(clearItems: true, clearPaginator: true, clearFinder: true, clearSorting: false, clearFiltering: false, clearGroupStateCache: false, clearSelectionCache: true);
                this.LoadItemsCommand.Execute(null);
            }
        }

        #endregion


        #region LoadView Command
           

        /// <summary>
        /// The view definition is loaded only while SPView.Loaded is false.
        /// </summary>
        private bool LoadViewCommandCanExecute(object param)
        {
            return !this.SPView.Loaded;
        }

        /// <summary>
        /// Makes the service call with the list's cancellation token and passes the same view
        /// instance to LoadViewCommandOnExecuted through OnCompleted.
        /// </summary>
        private void LoadViewCommandExecute(object param)
        {
            ISPView thisSPView = this.SPView;
            this.ListService.LoadView(this.List.SPList, thisSPView, this.List.CancellationTokenSource.Token);
            this.LoadViewCommand.OnCompleted<ISPView>(this.LoadViewCommandOnExecuted, thisSPView);
        }

        /// <summary>
        /// Reassigns SPView, raising a change notification only if the instance differs. It then
        /// builds title, paging, query and fields and chains straight into the items load, so
        /// IsBusy stays true across both steps.
        /// </summary>
        private void LoadViewCommandOnExecuted(ISPView spView)
        {
            this.SPView = spView;
            this.SetProperties();

            if (this.LoadItemsCommand.CanExecute(null))
            {
                this.LoadItemsCommand.Execute(null);
            }
            else
            {
                this.IsBusy = false;
            }
        }

        /// <summary>
        /// Reports the failure on the owning list and ends the busy state; no items load is
        /// started.
        /// </summary>
        private void LoadViewCommandOnError(Exception error)
        {
            this.List.Error = error;
            this.IsBusy = false;
        }

        #endregion


        #region LoadItems Command

        /// <summary>
        /// Items can always be loaded; callers still check CanExecute before Execute.
        /// </summary>
        private bool LoadItemsCommandCanExecute(object param)
        {
            return true;
        }

        /// <summary>
        /// Fetches one page of items for the current query. The query sent combines grouping,
        /// ordering and every where part. The row limit is the view's own, or the configured group
        /// item limit when the view groups and the override is on. The resulting view models, the
        /// page's item count and the next page position go to LoadItemsCommandOnExecuted.
        /// </summary>
        private void LoadItemsCommandExecute(object param)
        {
            using (var measurement = new PerformanceMonitoredScope("ViewViewModel.LoadItemsCommandExecute"))
            {
                if (string.IsNullOrWhiteSpace(this.TempFolderPath))
                {
                    this.TempFolderPath = TempFolderHelper.CreateUniqueTempFolder();
                }

                ISPList spList = this.List.SPList;
                ISPView thisSPView = this.SPView;
                // This query is read only for its group-by fields; the query actually sent is
                // built into spQuery below.
                ISPQuery query = this.Query.SPQuery;

                var fields = new SPFieldCollection();
                foreach (ISPField field in thisSPView.Fields)
                {
                    fields.Add(field);
                }
                // Group-by fields missing from the view are added once each, because GroupItems
                // reads them from every item. Example: view fields Title and Modified grouped by
                // Author request Title, Modified and Author.
                foreach (ISPQueryGroupByField groupField in query.GroupByFields)
                {
                    if (!fields.Contains(groupField.Field))
                    {
                        fields.Add(groupField.Field);
                    }
                }

                ISPQuery spQuery = this.query.GetSPQuery(includeGroupByFields: true, includeOrderByFields: true, includeDefaultWhereFields: true, includeUserWhereFields: true, includeSearchWhereFields: true);
                var spQueryOptions = new SPQueryOptions();
                // Items are requested from the folder URL of the list's navigation model.
                spQueryOptions.Folder = spList.NavigationModel.Url;
                if (this.Query.SearchWhereFields.Count > 0)
                {
                    // While search terms are active, the RecursiveAll scope makes SharePoint
                    // return matches from all subfolders, not just the folder itself.
                    spQueryOptions.ViewAttributes.Add("Scope", "RecursiveAll");
                }
                if (this.Paginator.Pages.Count > 0)
                {
                    // Continues after the last loaded page; after a paginator reset there are no
                    // pages, so the first page is fetched.
                    spQueryOptions.Paging = this.Paginator.Pages[this.Paginator.Pages.Count - 1].PagePosition;
                }
                int rowLimit = thisSPView.RowLimit;
                // Example: a view with RowLimit 30 grouped by one field, with the override on and
                // a configured limit of 100, requests 100 rows; without grouping it requests 30
                // whatever the configuration says.
                if (this.SPView.Query.GroupByFields.Count > 0)
                {
                    if (this.List.ConfigurationProvider.ListOverrideDefaultGroupLimit)
                    {
                        rowLimit = this.List.ConfigurationProvider.ListGroupItemLimit;
                    }
                }
                // Service call that the list can cancel through its token source.
                var newSPItemCollection = this.ListService.LoadItems(spList, thisSPView, spQuery, spQueryOptions, fields, rowLimit.ToString(), null, this.List.CancellationTokenSource.Token);
                
                // Icons are mapped only when the DocIcon field is among the requested fields; the
                // indexer yields null for an absent field.
                if (fields["DocIcon"] != null)
                {
                    this.ListService.MapToIcons(spList, thisSPView, newSPItemCollection, useLargeIcon: true, timeout: 0, cancellationToken: this.List.CancellationTokenSource.Token);
                }

                // View models are built here, before OnCompleted, so the callback only has to
                // place them.
                var newItemViewModels = this.CreateItems(newSPItemCollection);

                this.LoadItemsCommand.OnCompleted<List<ItemViewModel>, string, string>
                    (this.LoadItemsCommandOnExecuted, newItemViewModels, newSPItemCollection.ItemCount, newSPItemCollection.ListItemCollectionPositionNext);
            }
        }

        /// <summary>
        /// Places a loaded page. Items are appended rather than replaced, so a page reached through
        /// paging adds to what is shown; a fresh load clears Items beforehand. With grouping the
        /// items go into group nodes, otherwise straight into Items. Items whose id the selection
        /// cache remembers are selected again, and a startup dialog pending on the workspace is
        /// shown once. IsSuspended and the command requery are reset in finally.
        /// </summary>
        private void LoadItemsCommandOnExecuted(List<ItemViewModel> sourceItems, string currentPageItemCount, string nextPagePosition)
        {
            try
            {
                // The page is recorded first, so its next position is there for the following
                // load.
                this.Paginator.AddPage(currentPageItemCount, nextPagePosition);

                this.IsBusy = false;
                if (this.SPView != null && this.SPView.Query != null)
                {
                    // Counts the group-by fields of the view's own query, while the branch below
                    // tests the SPQuery of the query view model.
                    this.GroupsCount = this.SPView.Query.GroupByFields.Count;
                }

                this.IsSuspended = true;
                try
                {
                    if (this.Query.SPQuery.GroupByFields.Count > 0)
                    {
                        this.GroupItems(sourceItems);
                    }
                    else
                    {
                        foreach (var item in sourceItems)
                        {
                            this.Items.Add(item);
                        }
                    }
                }
                catch (Exception error)
                {
                    // A grouping failure is reported on the list, and the remaining steps (column
                    // autosizing, reselection and the startup dialog) still run.
                    this.List.Error = error;
                }

                this.UpdateColumnAutoSizing();

                // Selection changes are deferred for the whole reselection loop.
                using (var selectionChange = this.Selection.DeferChanges())
                {
                    foreach (var item in sourceItems)
                    {
                        if (this.SelectionCache.GetSelectedState(item.Id))
                        {
                            item.IsSelected = true;
                        }
                    }
                }

                this.IsSuspended = false;

                // The dialog receives the workspace tag as DialogData; clearing both afterwards
                // keeps later page loads from opening it again.
                if (this.List.Workspace.StartupDialogName != null)
                {
                    this.List.DialogData = this.List.Workspace.Tag;
                    this.List.ShowDialogCommand.Execute(this.List.Workspace.StartupDialogName);
                    this.List.Workspace.StartupDialogName = null;
                    this.List.Workspace.Tag = null;
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                this.IsSuspended = false;
                // Requery is requested so that command availability reflects the new items.
                this.InvalidateRequerySuggested();
            }
        }

        /// <summary>
        /// Handled the same way as a view load error.
        /// </summary>
        private void LoadItemsCommandOnError(Exception error)
        {
            this.List.Error = error;
            this.IsBusy = false;
        }

        #endregion


        #region Unload Command

        /// <summary>
        /// Closes the view and expects a prior LoadCommand, which created the token source and the
        /// cache. It cancels resource requests still using the token, drops fields and query,
        /// empties items and selection, and disposes the cache. The paginator, finder and caches
        /// are left as they are; the next LoadCommand clears what it needs.
        /// </summary>
        private void UnloadCommandExecute()
        {
            this.IsSelected = false;

            this.ResourceProviderCancellationTokenSource.Cancel();

            this.Fields = null;
            this.Query = null;
            this.Items.Clear();
            this.Selection.Clear();
            
            var memoryCache = this.Cache as MemoryCache;
            memoryCache.Dispose();

            this.IsLoaded = false;
        }

        #endregion


        #region SelectAllItems Command

        /// <summary>
        /// Select All Items.
        /// </summary>
        /// <param name="param">The param.</param>
        private void SelectAllItemsCommandExecute(object param)
        {
            // Works as a toggle. If anything is selected, every selected item is deselected;
            // otherwise every non-group entry in Items is selected, all under one deferred change.
            using (var change = this.Selection.DeferChanges())
            {
                if (this.Selection.Count > 0)
                {
                    // Walks from the end so that indices stay valid if deselecting removes the
                    // item from Selection.
                    for (int i = this.Selection.Count - 1; i > -1; i--)
                    {
                        var itemViewModel = this.Selection[i];
                        itemViewModel.IsSelected = false;
                    }
                }
                else
                {
                    if (this.Items != null)
                    {
                        foreach (var itemViewModel in this.Items)
                        {
                            // Group header nodes are never selected.
                            if (itemViewModel.IsGroup == false)
                            {
                                itemViewModel.IsSelected = true;
                            }
                        }
                    }
                }
            }
        }
        
        #endregion


        #region View Methods

        /// <summary>
        /// Rebuilds everything that depends on the loaded view definition: title, paging, resource
        /// provider, query view model and field view models. Needs
        /// ResourceProviderCancellationTokenSource to be set and List.SPList to be available.
        /// </summary>
        private void SetProperties()
        {
            this.Title = SPView.DisplayName;
            this.Paged = SPView.Paged;

            this.SPView.ResourceProvider = new SPResourceProvider(this.List.SPList.NavigationModel.WebServiceContract, this.ResourceProviderCancellationTokenSource.Token);
            
            this.Query = new QueryViewModel(this.SPView.Query);

            var newFields = new ItemsSource<FieldViewModel>();
            using (var selectionChange = newFields.DeferChanges())
            {
                foreach (ISPField field in this.SPView.Fields)
                {
                    var fieldViewModel = new FieldViewModel(field, this);
                    newFields.Add(fieldViewModel);
                }
                // Fields is assigned inside the using block, so the new collection is published
                // before its deferral ends.
                this.Fields = newFields;
            }
        }

        /// <summary>
        /// Wraps each item of the collection in an ItemViewModel bound to this view, keeping the
        /// collection's order.
        /// </summary>
        private List<ItemViewModel> CreateItems(ISPItemCollection listModelItems)
        {
            var items = new List<ItemViewModel>();

            foreach (ISPItem spItem in listModelItems)
            {
                var itemViewModel = new ItemViewModel(spItem, this);
                items.Add(itemViewModel);
            }
            
            return items;
        }

        /// <summary>
        /// Builds one or two levels of group nodes from a page, using only the first two group-by
        /// fields. Each top-level (niveau) node is keyed by its group value and added to Items when
        /// first seen. With two fields, each detail node is keyed by both values and hangs under
        /// its niveau node. Nodes appear in the order their first item arrives, and the sorted
        /// dictionaries serve only for lookup. Their tuple keys need group values that compare with
        /// each other or are null.
        /// </summary>
        private void GroupItems(List<ItemViewModel> sourceItems)
        {
            ISPQueryGroupByField groupByField0 = null;
            ISPQueryGroupByField groupByField1 = null;

            if (this.Query.GroupByFields.Count > 0)
            {
                groupByField0 = this.Query.GroupByFields[0].SPQueryGroupByField;
            }
            if (this.Query.GroupByFields.Count > 1)
            {
                groupByField1 = this.Query.GroupByFields[1].SPQueryGroupByField;
            }
            // The query's Collapse flag sets the default expansion of a new node when the
            // group-state cache has no entry for it.
            bool collapseLevels = this.Query.SPQuery.GroupByFields.Collapse;

            var niveauGroepen = new SortedDictionary<Tuple<object>, ItemViewModel>();
            var detailGroepen = new SortedDictionary<Tuple<object, object>, ItemViewModel>();
            
            foreach (ItemViewModel item in sourceItems)
            {
                if (groupByField1 != null)
                {
                    // The group value keys the lookups and the expansion cache; the display value
                    // is only handed to the node.
                    object thisColVal0 = groupByField0.Field.GetGroupValue(this.List.SPList, this.SPView, item.SPItem, item.SPItem[groupByField0.Field.InternalName]);
                    object thisColDisp0 = groupByField0.Field.GetGroupDisplayValue(this.List.SPList, this.SPView, item.SPItem, item.SPItem[groupByField0.Field.InternalName]);

                    object thisColVal1 = groupByField1.Field.GetGroupValue(this.List.SPList, this.SPView, item.SPItem, item.SPItem[groupByField1.Field.InternalName]);
                    object thisColDisp1 = groupByField1.Field.GetGroupDisplayValue(this.List.SPList, this.SPView, item.SPItem, item.SPItem[groupByField1.Field.InternalName]);

                    var tsNiveauVal = new Tuple<object>(thisColVal0);
                    var tsDetailVal = new Tuple<object, object>(thisColVal0, thisColVal1);

                    // Example: items with values A/x, A/x, A/y give niveau A a count of 3, detail
                    // x 2 and detail y 1. The first item creates both nodes, the second takes this
                    // branch, and the third creates detail y under the existing A.
                    if (detailGroepen.ContainsKey(tsDetailVal))
                    {
                        #region Add To Existing Detail Group

                        // The niveau node always exists here, since a detail node is only created
                        // together with, or under, its niveau node.
                        var niveauGroepenNode = niveauGroepen[tsNiveauVal] as ItemGroupViewModel;
                        niveauGroepenNode.GroupItemsCount += 1;
                        
                        var detailGroepenNode = detailGroepen[tsDetailVal] as ItemGroupViewModel;
                        
                        detailGroepenNode.AddGroupItem(item);
                        detailGroepenNode.GroupItemsCount += 1;

                        #endregion
                    }
                    else
                    {
                        #region Create a new Detail Item in an existing or new Niveau Group

                        // A cached state wins; otherwise the node is expanded unless the query
                        // collapses groups.
                        bool niveauGetExpanded = !collapseLevels;
                        var niveauCacheGetExpanded = this.GroupStateCache.GetExpandedState(thisColVal0, isRootGroup: true);
                        if (niveauCacheGetExpanded.HasValue)
                            niveauGetExpanded = niveauCacheGetExpanded.Value;

                        bool detailGetExpanded = !collapseLevels;
                        // The detail state is looked up by its own value only, so the same detail
                        // value shares one cached state under every niveau value.
                        var detailCacheGetExpanded = this.GroupStateCache.GetExpandedState(thisColVal1, isRootGroup: false);
                        if (detailCacheGetExpanded.HasValue)
                            detailGetExpanded = detailCacheGetExpanded.Value;

                        // Detail-Item
                        var newDetailNode = new ItemGroupViewModel(groupByField1, thisColVal1, thisColDisp1, isRootGroup: false, isExpanded: niveauGetExpanded && detailGetExpanded, view: this);
                        // The detail node was created expanded only if both the niveau state and
                        // its own state are expanded, so a collapsed niveau also collapses every
                        // detail node created under it.
                        detailGroepen.Add(tsDetailVal, newDetailNode);

                        if (niveauGroepen.ContainsKey(tsNiveauVal))
                        {
                            var existingNiveauNode = niveauGroepen[tsNiveauVal] as ItemGroupViewModel;
                            existingNiveauNode.AddGroupItem(newDetailNode);

                            // Counts one more item under the niveau node; the new detail node
                            // itself is not counted.
                            existingNiveauNode.GroupItemsCount += 1;
                        }
                        else
                        {
                            // Niveau-Item
                            var newNiveauNode = new ItemGroupViewModel(groupByField0, thisColVal0, thisColDisp0, isRootGroup: true, isExpanded: niveauGetExpanded, view: this);
                            niveauGroepen.Add(tsNiveauVal, newNiveauNode);
                            // Only niveau nodes go into Items directly; detail nodes and items are
                            // attached through AddGroupItem.
                            this.Items.Add(newNiveauNode);

                            newNiveauNode.AddGroupItem(newDetailNode);
                            newNiveauNode.GroupItemsCount += 1;
                        }

                        newDetailNode.AddGroupItem(item);
                        newDetailNode.GroupItemsCount += 1;

                        #endregion
                    }
                }
                else
                {
                    // Single-level grouping: each item goes straight under its niveau node.
                    object thisColVal0 = groupByField0.Field.GetGroupValue(this.List.SPList, this.SPView, item.SPItem, item.SPItem[groupByField0.Field.InternalName]);
                    object thisColDisp0 = groupByField0.Field.GetGroupDisplayValue(this.List.SPList, this.SPView, item.SPItem, item.SPItem[groupByField0.Field.InternalName]);

                    var tsNiveauVal = new Tuple<object>(thisColVal0);

                    if (niveauGroepen.ContainsKey(tsNiveauVal))
                    {
                        #region Add To Niveau Group

                        var niveauGroepenNode = niveauGroepen[tsNiveauVal] as ItemGroupViewModel;
                        niveauGroepenNode.AddGroupItem(item);
                        niveauGroepenNode.GroupItemsCount += 1;

                        #endregion
                    }
                    else
                    {
                        #region Create a new Item in an existing or new Group

                        bool niveauGetExpanded = !collapseLevels;
                        var niveauCacheGetExpanded = this.GroupStateCache.GetExpandedState(thisColVal0, isRootGroup: true);
                        if (niveauCacheGetExpanded.HasValue)
                            niveauGetExpanded = niveauCacheGetExpanded.Value;

                        // Niveau-Item
                        var newNiveauNode = new ItemGroupViewModel(groupByField0, thisColVal0, thisColDisp0, isRootGroup: true, isExpanded: niveauGetExpanded, view: this);
                        niveauGroepen.Add(tsNiveauVal, newNiveauNode);
                        this.Items.Add(newNiveauNode);

                        newNiveauNode.AddGroupItem(item);
                        newNiveauNode.GroupItemsCount += 1;

                        #endregion
                    }
                }
            }
        }

        /// <summary>
        /// Resets parts of the view state by flag; each part is touched only when its flag is set
        /// and the object exists. A non-empty selection is emptied whatever clearItems says.
        /// LoadCommandExecute uses this to start a fresh load while keeping the group-state cache.
        /// </summary>
        public void Clear(bool clearItems, bool clearPaginator, bool clearFinder, bool clearSorting, bool clearFiltering, bool clearGroupStateCache, bool clearSelectionCache)
        {
            if (clearItems && this.Items != null)
            {
                this.Items.Clear();
            }

            if (this.selection != null && this.selection.Count > 0)
            {
                this.selection.Clear();
            }

            if (clearItems && this.Selection != null)
            {
                this.Selection.Clear();
            }

            if (clearPaginator && this.Paginator != null)
            {
                this.Paginator.Reset();
            }

            if (clearFinder && this.Finder != null)
            {
                this.Finder.Reset();
            }

            if (clearGroupStateCache && this.GroupStateCache != null)
            {
                this.GroupStateCache.Clear();
            }

            if (clearSelectionCache && this.SelectionCache != null)
            {
                this.SelectionCache.Clear();
            }
        }

        /// <summary>
        /// Raises ColumnAutoSizingRequested when there are subscribers; called after each page is
        /// placed.
        /// </summary>
        public void UpdateColumnAutoSizing()
        {
            if (this.ColumnAutoSizingRequested != null)
            {
                this.ColumnAutoSizingRequested(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Asks the views to query the commands again (WPF's CommandManager, apart from the work of the callers).
        /// </summary>
        protected void InvalidateRequerySuggested()
        {
            CommandManager.InvalidateRequerySuggested();
        }

        #endregion


        #region SPItem Getters

        /// <summary>
        /// Returns the SharePoint items behind the selection in selection order, skipping entries
        /// without one.
        /// </summary>
        public ISPItemCollection GetSelectedSPItems()
        {
            var result = new SPItemCollection();
            foreach (var selectedItem in this.Selection)
            {
                var spItem = selectedItem.SPItem;
                if (spItem != null)
                {
                    result.Add(spItem);
                }
            }
            return result;
        }

        /// <summary>
        /// Files only: the result is empty for a list that is not a document library, and folders
        /// and entries without an item are skipped.
        /// </summary>
        public ISPItemCollection GetSelectedSPFiles()
        {
            var result = new SPItemCollection();
            if (this.List.IsDocumentLibrary)
            {
                foreach (var selectedItem in this.Selection)
                {
                    var spItem = selectedItem.SPItem;
                    if (spItem != null && !spItem.IsFolder)
                    {
                        result.Add(spItem);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Folders only, for any list type.
        /// </summary>
        public ISPItemCollection GetSelectedSPFolders()
        {
            var result = new SPItemCollection();
            foreach (var selectedItem in this.Selection)
            {
                var spItem = selectedItem.SPItem;
                if (spItem != null && spItem.IsFolder)
                {
                    result.Add(spItem);
                }
            }
            return result;
        }

        #endregion


        #region IViewContext

        /// <summary>
        /// Explicit interface implementation that exposes the view read-only.
        /// </summary>
        ISPView IViewContext.SPView
        {
            get { return this.SPView; }
        }

        /// <summary>
        /// The per-load MemoryCache set in LoadCommandExecute and disposed on unload, typed as
        /// ObjectCache for the interface.
        /// </summary>
        public ObjectCache Cache { get; set; }



        public IListContext ListContext
        {
            get { return this.List; }
        }

        /// <summary>
        /// Returns the live Items collection, so callers see later changes to it.
        /// </summary>
        public IEnumerable<IItemContext> GetItems()
        {
            return this.Items;
        }

        /// <summary>
        /// Same filter as GetSelectedSPItems, but it returns the item view models as IItemContext.
        /// </summary>
        public IList<IItemContext> GetSelectedItems()
        {
            List<IItemContext> result = new List<IItemContext>();
            foreach (var selectedItem in this.Selection)
            {
                var spItem = selectedItem.SPItem;
                if (spItem != null)
                {
                    result.Add(selectedItem);
                }
            }

            return result;
        }

        /// <summary>
        /// Counterpart of GetSelectedSPFiles that returns item contexts.
        /// </summary>
        public IList<IItemContext> GetSelectedFiles()
        {
            List<IItemContext> result = new List<IItemContext>();
            if (this.List.IsDocumentLibrary)
            {
                foreach (var selectedItem in this.Selection)
                {
                    var spItem = selectedItem.SPItem;
                    if (spItem != null && !spItem.IsFolder)
                    {
                        result.Add(selectedItem);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Counterpart of GetSelectedSPFolders that returns item contexts.
        /// </summary>
        public IList<IItemContext> GetSelectedFolders()
        {
            List<IItemContext> result = new List<IItemContext>();
            foreach (var selectedItem in this.Selection)
            {
                var spItem = selectedItem.SPItem;
                if (spItem != null && spItem.IsFolder)
                {
                    result.Add(selectedItem);
                }
            }
            return result;
        }

        #endregion
    }
}
