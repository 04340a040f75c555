using System.Collections.Generic;
using System.Threading;
using System.Linq;
using DALTETEC.GARSALIX.Infrastructure.Composition;
using DALTETEC.GARSALIX.Infrastructure.MVVM;
using DALTETEC.GARSALIX.Infrastructure.Threading;
using DALTETEC.GARSALIX.SharePoint.Client;
using DALTETEC.GARSALIX.SharePoint.Client.Models;
using System;
using System.Windows.Threading;
using ClientTypes = DALTETEC.GARSALIX.SharePoint.Client.Models.SPNavigationElement.ClientTypes;

namespace DALTETEC.GARSALIX.SharePointExplorer.Navigation.ViewModels
{
    /// <summary>
    /// Tree node for a SharePoint navigation element. Children load lazily through a request queue
    /// shared by all nodes, which caps how many service calls run at once.
    /// </summary>
    public class NavigationItemViewModel : NavigationItemViewModelBase
    {
        #region Static

        /// <summary>
        /// These lists are static, so the queue is shared by every node. syncLock guards changes to
        /// both lists.
        /// </summary>
        private static Object syncLock = new Object();
        private static List<NavigationAsyncRequest> activeRequests = new List<NavigationAsyncRequest>();
        private static List<NavigationAsyncRequest> pendingRequests = new List<NavigationAsyncRequest>();

        #endregion

        #region NavigationAsyncRequest

        /// <summary>
        /// Base class for queued work. Subclasses do the service call in ExecuteAction and must
        /// reach ExecuteNext when they finish; until then the request stays in activeRequests and
        /// keeps its slot.
        /// </summary>
        private class NavigationAsyncRequest
        {
            public NavigationAsyncRequest()
            {
                this.Command = new AsyncCommand(this.ExecuteAction, this.CanExecutePredicate);
            }

            AsyncCommand Command { get; set; }

            public bool IsHighPriority { get; set; }

            public bool IsExecuted { get; set; }

            /// <summary>
            /// DateTime.MinValue, the default, means no delayed progress is scheduled, and the
            /// timer tick skips such requests.
            /// </summary>
            public DateTime ProgressShowTime { get; set; }

            public NavigationItemViewModel NavigationItem { get; set; }

            public virtual void Execute(object param)
            {
                this.Command.Execute(param);
            }

            public virtual bool CanExecutePredicate(object param)
            {
                return true;
            }

            public virtual void ExecuteAction(object param) { }

            public virtual void ExecuteNext()
            {
                NavigationItemViewModel.ReleaseNavigationRequest(this);
            }

            /// <summary>
            /// delay is in seconds. A delay of 2 set at 10:00:00 shows the busy state at the first
            /// timer tick after 10:00:02, so up to about a second later, and only if the request
            /// has not finished by then.
            /// </summary>
            public virtual void ShowProgress(int delay)
            {
                // If its delayed execution, set the time for showing
                if (delay > 0)
                {
                    this.ProgressShowTime = DateTime.Now.AddSeconds(delay);
                }
                else
                {
                    this.ShowProgressInternal();
                }
            }

            public virtual void HideProgress()
            {
                this.NavigationItem.IsBusy = false;
            }

            internal void ShowProgressInternal()
            {
                // IsExecuted stops a late timer tick from setting the node busy again after its
                // result has arrived.
                if (!this.IsExecuted)
                {
                    this.NavigationItem.IsBusy = true;
                }
            }
        }

        #endregion

        #region PopulateChildrenRequest

        private class PopulateChildrenRequest : NavigationAsyncRequest
        {
            public PopulateChildrenRequest(NavigationItemViewModel navigationItem)
            {
                this.NavigationItem = navigationItem;
                this.IsHighPriority = true;
            }

            /// <summary>
            /// Progress is scheduled before base.Execute starts the work, so the delay is counted
            /// from the start of the load.
            /// </summary>
            public override void Execute(object param)
            {
                // Keep in mind that progress bar is showed before get children
                // so if progress text content needs items count then you can't use it
                // unless you cache the number of children per element and next time you will
                // be able to get it.
                if (this.NavigationItem.Navigation.ConfigurationProvider.NavigationShowProgressWhileLoading)
                {
                    this.ShowProgress(this.NavigationItem.Navigation.ConfigurationProvider.NavigationLoadingProgressShowDelayTime);
                }

                base.Execute(param);
            }

            public override bool CanExecutePredicate(object param)
            {
                return true;
            }

            /// <summary>
            /// Results and errors are handed back through DispatcherHelper, so the node's state and
            /// its children are changed from the dispatcher.
            /// </summary>
            public override void ExecuteAction(object param)
            {
                try
                {
                    ISPNavigationElement spParent = this.NavigationItem.SPNavigationElement;
                    ConfigurationProvider provider = this.NavigationItem.Navigation.ConfigurationProvider;
                    ISPNavigationService navigation = ServiceLocator.Current.GetInstance<ISPNavigationService>();
                    CancellationToken ct = this.NavigationItem.CancellationTokenSource.Token;

                    // SPWebElement
                    if (spParent.Type == SPNavigationElementType.Web)
                    {
                        // Try to get BaseTemplate and InternalName by loading web if it has not been loaded yet
                        ISPNavigationElement spDoubleCheckParent = null;
                        // Only a top-level web (Level 0) is reloaded when its BaseTemplate or
                        // InternalName is missing; deeper webs go on with what they have. A null
                        // reload result is turned into an error so that OnError runs.
                        if (String.IsNullOrWhiteSpace(spParent.BaseTemplate) || String.IsNullOrWhiteSpace(spParent.InternalName))
                        {
                            if (this.NavigationItem.Level == 0)
                            {
                                spDoubleCheckParent = navigation.LoadWebNode(spParent, ct);
                                if (spDoubleCheckParent == null)
                                {
                                    throw new NullReferenceException("spParent");
                                }
                            }
                        }

                        ISPNavigationElementCollection spChildren = navigation.LoadWebElementChildren(
                            spParent,
                            provider.NavigationResolveSharxXNavigation,
                            provider.NavigationResolveQuickLaunchNavigation,
                            provider.NavigationResolveListsWhenQuickLaunchIsEmptyOrDisabled,
                            provider.NavigationResolveSubwebsWhenQuickLaucnhIsEmptyOrDisabled,
                            provider.NavigationExclusions,
                            ct);

                        // Null children count as a failure, so the user sees the error view
                        // instead of an empty node.
                        if (spChildren == null)
                        {
                            throw new NullReferenceException("spChildren");
                        }

                        // Dispatch execution results
                        DispatcherHelper.Invoke<ISPNavigationElement, ISPNavigationElementCollection>(this.OnExecuted, spDoubleCheckParent, spChildren);
                    }
                    // SPFollowsElement
                    else if (spParent.Type == SPNavigationElementType.Follows)
                    {
                        if (spParent.ClientType == ClientTypes.Followed)
                        {
                            ISPNavigationElementCollection spChildren = navigation.LoadFollowedSitesAndGroups(
                                spParent.WebServiceContract.ServiceUrl,
                                provider.NavigationExclusions,
                                ct);

                            // Dispatch execution results
                            DispatcherHelper.Invoke<ISPNavigationElement, ISPNavigationElementCollection>(this.OnExecuted, null, spChildren);
                        }
                    }
                    // SPListElement, SPFolderElement
                    else if (spParent.Type == SPNavigationElementType.List || spParent.Type == SPNavigationElementType.Folder)
                    {
                        // First load all folders recursively, and then queried files items ...or
                        // only load list and folder items without subfolders.
                        bool populateOnlyFirstLevelFolders = !provider.NavigationPopulateSubFoldersOnDemand;

                        ISPNavigationElementCollection spChildren = navigation.LoadListOrFolderElementChildren(
                            spParent,
                            populateOnlyFirstLevelFolders,
                            provider.NavigationExclusions,
                            ct);

                        // Dispatch execution results
                        DispatcherHelper.Invoke<ISPNavigationElement, ISPNavigationElementCollection>(this.OnExecuted, null, spChildren);
                    }
                }
                catch (Exception error)
                {
                    // Dispatch execution resutls
                    DispatcherHelper.Invoke<Exception>(this.OnError, error);
                }
            }

            /// <summary>
            /// spParent is non-null only for a web reloaded above. Its BaseTemplate and
            /// InternalName are copied onto this node's element and the cache is saved. Any failure
            /// in that step is swallowed so the children are still added.
            /// </summary>
            private void OnExecuted(ISPNavigationElement spParent, ISPNavigationElementCollection spChildren)
            {
                // Set flag that indicate that's executed
                this.IsExecuted = true;

                // Defer changes notification
                using (this.NavigationItem.DeferChanges())
                {
                    // It's possible that double check SPWebElement object was loaded, BaseTemplate and InternalName
                    // were colected andthat we need to update parent SPWebElement object of current navigation item
                    // Also we will cache web navigation element in the store
                    try
                    {
                        if (spParent != null)
                        {
                            this.NavigationItem.SPNavigationElement.BaseTemplate = spParent.BaseTemplate;
                            this.NavigationItem.SPNavigationElement.InternalName = spParent.InternalName;

                            INavigationCacheService cacheService = ServiceLocator.Current.GetInstance<INavigationCacheService>();
                            if (cacheService.SaveCommand.CanExecute(null))
                            {
                                cacheService.SaveCommand.Execute(null);
                            }
                        }
                    }
                    catch { }

                    // Add children
                    if (spChildren != null)
                    {
                        // AddChildren drops the result if the node was collapsed while the load
                        // was running.
                        this.NavigationItem.AddChildren(spChildren);
                    }

                    // Set flag
                    this.NavigationItem.IsPopulatedOnDemand = true;

                    // Hide progress
                    if (this.NavigationItem.Navigation.ConfigurationProvider.NavigationShowProgressWhileLoading)
                    {
                        this.HideProgress();
                    }

                    // Reset
                    this.NavigationItem.HasError = false;

                    // CanExpand given number of loaded children
                    this.NavigationItem.CanExpand = (spChildren != null && spChildren.Count > 0);
                }

                // Execute next task in the queue if it's exists
                this.ExecuteNext();
            }

            /// <summary>
            /// The node is marked as failed and not expandable, and the error view is shown.
            /// ExecuteNext still runs so the slot is freed for the next request.
            /// </summary>
            private void OnError(Exception error)
            {
                // Set flag that indicate that's executed
                this.IsExecuted = true;

                // Defer changes notification
                using (this.NavigationItem.DeferChanges())
                {
                    // Hide progress
                    if (this.NavigationItem.Navigation.ConfigurationProvider.NavigationShowProgressWhileLoading)
                    {
                        this.HideProgress();
                    }

                    // Set flag to indicate that there was an error
                    this.NavigationItem.HasError = true;

                    // Set flag to indicate that node does not have any children
                    this.NavigationItem.CanExpand = false;
                }

                // Tell the user that the node could not be expanded
                if (this.NavigationItem.Navigation.ShowDialogCommand.CanExecute(ViewNames.ErrorView))
                {
                    this.NavigationItem.Navigation.ShowDialogCommand.Execute(ViewNames.ErrorView);
                }

                // Execute next task in the queue if it's exists
                this.ExecuteNext();
            }
        }
        #endregion

        #region UpdateChildrenRequest

        private class UpdateChildrenRequest : NavigationAsyncRequest
        {
            /// <summary>
            /// Progress is scheduled in the constructor, so the delay counts from when the request
            /// is created, including any time it waits in pendingRequests.
            /// </summary>
            public UpdateChildrenRequest(NavigationItemViewModel navigationItem, NavigationItemViewModel parentNavigationItem)
            {
                this.NavigationItem = navigationItem;
                this.ParentNavigationItem = parentNavigationItem;

                // Keep in mind that progress bar is showed before get children
                // so if progress text content needs items count then you can't use it
                // unless you cache the number of children per element and next time you will
                // be able to get it.
                if (this.NavigationItem.Navigation.ConfigurationProvider.NavigationShowProgressWhileUpdating)
                {
                    this.ShowProgress(this.NavigationItem.Navigation.ConfigurationProvider.NavigationUpdatingProgressShowDelayTime);
                }
            }

            public NavigationItemViewModel ParentNavigationItem { get; set; }

            public override void Execute(object param)
            {
                base.Execute(param);
            }

            public override bool CanExecutePredicate(object param)
            {
                return true;
            }

            public override void ExecuteAction(object param)
            {
                try
                {
                    ISPNavigationService navigation = ServiceLocator.Current.GetInstance<ISPNavigationService>();
                    CancellationToken ct = this.NavigationItem.CancellationTokenSource.Token;
                    // Release cancels this token. Checking it before and after the service call
                    // stops a released node from being updated.
                    ct.ThrowIfCancellationRequested();

                    bool hasFolders = navigation.ListHasFolders(this.NavigationItem.SPNavigationElement, ct);
                    ct.ThrowIfCancellationRequested();

                    // Dispatch execution resutls
                    DispatcherHelper.Invoke<bool>(this.OnExecuted, hasFolders);
                    ct.ThrowIfCancellationRequested();
                }
                catch (Exception error)
                {
                    // Cancellation ends quietly, with no error state and no dialog, but
                    // ExecuteNext still frees the slot.
                    if (error is OperationCanceledException)
                    {
                        this.ExecuteNext();
                    }
                    else
                    {
                        // Dispatch execution resutls
                        DispatcherHelper.Invoke<Exception>(this.OnError, error);
                    }
                }
            }

            /// <summary>
            /// hasChildren is whether the list has folders, so a list with no folders cannot be
            /// expanded. IsUpdatedOnDemand stops UpdateChildrenExecute from queueing this item
            /// again.
            /// </summary>
            private void OnExecuted(bool hasChildren)
            {
                // Set flag that indicate that's executed
                this.IsExecuted = true;

                // Defer changes notification
                using (this.NavigationItem.DeferChanges())
                {
                    this.NavigationItem.CanExpand = hasChildren;

                    this.NavigationItem.IsUpdatedOnDemand = true;

                    if (this.NavigationItem.Navigation.ConfigurationProvider.NavigationShowProgressWhileUpdating)
                    {
                        this.HideProgress();
                    }

                    this.NavigationItem.HasError = false;
                }

                // Exeecute next task in the queue if it's exists
                this.ExecuteNext();
            }

            /// <summary>
            /// IsUpdatedOnDemand is set on failure too, so a failing list is not queued again for
            /// this item. CanExpand keeps its previous value.
            /// </summary>
            private void OnError(Exception error)
            {
                // Set flag that indicate that's executed
                this.IsExecuted = true;

                // Defer changes notification
                using (this.NavigationItem.DeferChanges())
                {
                    if (this.NavigationItem.Navigation.ConfigurationProvider.NavigationShowProgressWhileUpdating)
                    {
                        this.HideProgress();
                    }

                    this.NavigationItem.IsUpdatedOnDemand = true;
                    this.NavigationItem.HasError = true;
                }

                // Exeecute next task in the queue if it's exists
                this.ExecuteNext();
            }
        }
        #endregion

        #region Properties
        
        /// <summary>
        /// Created once in the constructor and cancelled by Release, which stops in-flight and
        /// later requests for this node.
        /// </summary>
        public CancellationTokenSource CancellationTokenSource { get; private set; }

        #endregion

        #region Constructors

        /// <summary>
        /// spNavigationElement must not be null. DeferChanges batches the property notifications
        /// raised while the node is set up.
        /// </summary>
        public NavigationItemViewModel(NavigationViewModel navigation, NavigationItemViewModelBase parentItem, ISPNavigationElement spNavigationElement)
            : base()
        {
            using (base.DeferChanges())
            {
                this.Navigation = navigation;
                this.ParentItem = parentItem;
                this.SPNavigationElement = spNavigationElement;
                this.SubItems = new List<NavigationItemViewModelBase>();
                this.CancellationTokenSource = new CancellationTokenSource();

                // Apply navigation element dispaly text
                this.Title = this.SPNavigationElement.DisplayName;

                // Level
                if (this.ParentItem != null)
                {
                    // A node without a parent keeps the default level. Each child is one level
                    // deeper, and PopulateChildrenRequest reloads a web only at level 0.
                    this.Level = this.ParentItem.Level + 1;
                }

                // Special cases
                NavigationItemGroupViewModel parentGroupItem = this.ParentItem as NavigationItemGroupViewModel;

                // Sites and Groups for Following content are always shown as root or without children so we have
                // hardcoded them in OnLoadedNavigationRootGroupViewModel -> Final Build
                if (parentGroupItem != null && (this.SPNavigationElement.Type == SPNavigationElementType.Webs || this.SPNavigationElement.Type == SPNavigationElementType.Web))
                {
                    // A followed web directly under a group is a leaf: it cannot expand, update or
                    // populate, and the rest of the setup is skipped.
                    if (this.SPNavigationElement.Type == SPNavigationElementType.Follows || this.SPNavigationElement.ClientType == ClientTypes.Followed)
                    {
                        // We do not want to expand followed sites
                        this.CanExpand = false;
                        this.UpdateOnDemand = false;
                        this.PopulateOnDemand = false;

                        // Stop execution
                        return;
                    }
                }

                // List element without loaded children can be updated on demand
                this.UpdateOnDemand = (this.SPNavigationElement.Type == SPNavigationElementType.List && this.SPNavigationElement.Children == null);

                // Web element can be populated on demand
                // List element can be populated on demand
                // Folder element can be populated on demand
                // Followed sites element can be populated on demand
                this.PopulateOnDemand = (
                    this.SPNavigationElement.Type == SPNavigationElementType.Web ||
                    this.SPNavigationElement.Type == SPNavigationElementType.List ||
                    this.SPNavigationElement.Type == SPNavigationElementType.Folder ||
                    (this.SPNavigationElement.Type == SPNavigationElementType.Follows && this.SPNavigationElement.ClientType == ClientTypes.Followed));

                // When sub-folders load on demand, a folder is only checked for sub-folders once
                // it is shown. Otherwise it starts marked as populated, so expanding it uses the
                // children already on its element and queues no load.
                if (this.SPNavigationElement.Type == SPNavigationElementType.Folder)
                {
                    // Configure additional options
                    if (this.Navigation.ConfigurationProvider.NavigationPopulateSubFoldersOnDemand)
                    {
                        // Update All Sub-folders On Demand
                        this.UpdateOnDemand = true;
                    }
                    else
                    {
                        // Pupulate All Sub-folders On Demand
                        this.IsPopulatedOnDemand = true;
                    }
                }

                // If element has children populated then
                // we don't have to wait to check if it
                // has children when we need to populate them
                this.CanExpand = (this.SPNavigationElement.Type == SPNavigationElementType.Web ||
                    (this.SPNavigationElement.Children != null && this.SPNavigationElement.Children.Count > 0) ||
                    (this.SPNavigationElement.Type == SPNavigationElementType.Follows && this.SPNavigationElement.ClientType == ClientTypes.Followed));
            }
        }
        #endregion

        #region Methods

        /// <summary>
        /// Passing null to NotifyPropertyChanged refreshes every binding on the node, such as the
        /// folder icon. A node loads its children once per expansion; otherwise the children
        /// already on its element are reused.
        /// </summary>
        internal override void OnExpand()
        {
            base.NotifyPropertyChanged(null);

            using (base.DeferChanges())
            {
                if (!this.IsPopulatedOnDemand && this.PopulateOnDemandCanExecute(null))
                {
                    this.PopulateOnDemandExecute(null);
                }
                else if (this.SPNavigationElement.Children != null)
                {
                    this.AddChildren(this.SPNavigationElement.Children);
                }
            }
        }

        /// <summary>
        /// Collapsing releases the child nodes, which cancels their loads, and clears
        /// IsPopulatedOnDemand. The next expand then reloads from the service, even for folders
        /// that started out marked as populated.
        /// </summary>
        internal override void OnCollapse()
        {
            using (base.DeferChanges())
            {
                this.ClearChildren(true);
                this.IsPopulatedOnDemand = false;
            }
        }

        public override void Release()
        {
            // Cancellation comes first so that running requests for this node stop before its
            // children are dropped.
            this.CancellationTokenSource.Cancel();
            this.ClearChildren(true);
        }

        private void AddChildren(ISPNavigationElementCollection spChildren)
        {
            // Ignore population results of no longer expanded items.
            if (!this.IsExpanded)
            {
                return;
            }

            // Add sub items
            foreach (SPNavigationElement spChild in spChildren)
            {
                // The typed foreach casts each child to SPNavigationElement and throws
                // InvalidCastException for any other implementation.
                this.SubItems.Add(new NavigationItemViewModel(this.Navigation, this, spChild));
            }

            // Add child items to the tree
            base.AddSubItemsToView();

            // Update nodes with unknown subitem list
            if (this.UpdateChildrenCanExecute(null))
            {
                // Queues a sub-folder check for each new child that is waiting for one, so the
                // expand arrows are right without loading every child.
                this.UpdateChildrenExecute(null);
            }
        }

        /// <summary>
        /// Goes backwards so removing items does not shift the ones not yet visited. With release
        /// set, each child also cancels its own work and clears its own children.
        /// </summary>
        public void ClearChildren(bool release)
        {
            // Remove from view
            base.RemoveSubItemsFromView();

            // Remove all items
            for (int i = this.SubItems.Count - 1; i > -1; i--)
            {
                NavigationItemViewModelBase item = this.SubItems[i];
                if (release)
                {
                    item.Release();
                }
                this.SubItems.Remove(item);
            }
        }

        internal bool PopulateOnDemandCanExecute(object param)
        {
            // Refuses a second load while one is active or pending for this node, so a fast second
            // expand cannot add the children twice.
            return this.PopulateOnDemand && !NavigationItemViewModel.IsPopulatingOnDemand(this);
        }

        internal void PopulateOnDemandExecute(object param)
        {
            this.HasError = false;
            NavigationItemViewModel.ExecuteNavigationRequest(new PopulateChildrenRequest(this));
        }

        internal bool UpdateChildrenCanExecute(object param)
        {
            return this.SubItems != null && this.SubItems.Count > 0;
        }

        internal void UpdateChildrenExecute(object param)
        {
            try
            {
                for (int i = 0; i < this.SubItems.Count; i++)
                {
                    NavigationItemViewModel item = this.SubItems[i] as NavigationItemViewModel;

                    if (item != null && item.UpdateOnDemand && !item.IsUpdatedOnDemand)
                    {
                        NavigationItemViewModel.ExecuteNavigationRequest(new UpdateChildrenRequest(item, this));
                    }
                }
            }
            catch
            {
                // Exception can occur while enumerating the children items if user has refreshed the tree
                // while we are updating the containing items ...or when user navigates quickly from
                // one node to another and we are updating the containing items.
            }
        }
        #endregion

        #region AsyncRequests

        private static List<NavigationAsyncRequest> GetAllRequests()
        {
            List<NavigationAsyncRequest> result = new List<NavigationAsyncRequest>();
            result.AddRange(NavigationItemViewModel.activeRequests);
            result.AddRange(NavigationItemViewModel.pendingRequests);
            return result;
        }

        /// <summary>
        /// The caller must hold syncLock. Populate requests are high priority and update requests
        /// are not, so expanding a node goes ahead of background sub-folder checks. Within one
        /// priority, requests run in the order they were queued.
        /// </summary>
        private static NavigationAsyncRequest GetNextPendingRequest()
        {
            NavigationAsyncRequest request = null;
            if (NavigationItemViewModel.pendingRequests.Count > 0)
            {
                // Try to get high priority execute in UI thread request
                // very useful when expanding/requesting folders on demand
                // Don't want to wait too long to display them
                foreach (NavigationAsyncRequest asyncRequest in NavigationItemViewModel.pendingRequests)
                {
                    if (asyncRequest.IsHighPriority)
                    {
                        request = asyncRequest;
                        break;
                    }
                }

                // No requests with high priority so just take the first one
                if (request == null)
                {
                    request = NavigationItemViewModel.pendingRequests[0];
                }
            }
            return request;
        }

        private static void ExecuteNavigationRequest(NavigationAsyncRequest request)
        {
            lock (syncLock)
            {
                // Ensure progress timer
                NavigationItemViewModel.EnsureAndStartProgressTimer();

                // A request starts at once while activeRequests.Count is at most MaxRequestLimit.
                // With a limit of 4, five run together and the sixth waits.
                if (NavigationItemViewModel.activeRequests.Count <= NavigationViewModel.MaxRequestLimit)
                {
                    // Ok to execute
                    NavigationItemViewModel.activeRequests.Add(request);
                    // Execute runs inside the lock. With a zero delay, ShowProgress sets the node
                    // busy right here.
                    request.Execute(null);
                }
                else
                {
                    // Queue request for execution
                    NavigationItemViewModel.pendingRequests.Add(request);
                }
            }
        }

        /// <summary>
        /// Called when a request finishes. It removes the request from whichever list holds it and
        /// starts at most one pending request.
        /// </summary>
        private static void ReleaseNavigationRequest(NavigationAsyncRequest request)
        {
            lock (syncLock)
            {
                // Clear Requests
                if (NavigationItemViewModel.activeRequests.Contains(request))
                {
                    NavigationItemViewModel.activeRequests.Remove(request);
                }

                if (NavigationItemViewModel.pendingRequests.Contains(request))
                {
                    NavigationItemViewModel.pendingRequests.Remove(request);
                }

                // Run next task in the queue
                if (NavigationItemViewModel.pendingRequests.Count > 0 && NavigationItemViewModel.activeRequests.Count <= NavigationViewModel.MaxRequestLimit)
                {
                    // High priority requests are executed first
                    NavigationAsyncRequest nextTask = NavigationItemViewModel.GetNextPendingRequest();
                    if (nextTask != null)
                    {
                        // Clear queued requests before executing ...release item could be executed before execute starts
                        if (NavigationItemViewModel.activeRequests.Contains(nextTask))
                        {
                            NavigationItemViewModel.activeRequests.Remove(nextTask);
                        }

                        if (NavigationItemViewModel.pendingRequests.Contains(nextTask))
                        {
                            NavigationItemViewModel.pendingRequests.Remove(nextTask);
                        }

                        // Run next in queue
                        NavigationItemViewModel.activeRequests.Add(nextTask);
                        nextTask.Execute(null);
                    }
                }
            }
        }
        #endregion

        #region Utility Methods

        /// <summary>
        /// Looks in both lists under the lock, so a queued populate counts the same as a running
        /// one.
        /// </summary>
        private static bool IsPopulatingOnDemand(NavigationItemViewModel navigationItem)
        {
            bool result = false;

            lock (syncLock)
            {
                foreach (NavigationAsyncRequest request in NavigationItemViewModel.activeRequests)
                {
                    if (request.NavigationItem == navigationItem && request is PopulateChildrenRequest)
                    {
                        result = true;
                        break;
                    }
                }

                foreach (NavigationAsyncRequest request in NavigationItemViewModel.pendingRequests)
                {
                    if (request.NavigationItem == navigationItem && request is PopulateChildrenRequest)
                    {
                        result = true;
                        break;
                    }
                }
            }

            return result;
        }
        #endregion

        #region Progress Timer

        /// <summary>
        /// One DispatcherTimer serves all nodes. It is created on the dispatcher of the thread that
        /// makes the first request, and its 1-second interval sets how precisely delayed progress
        /// appears.
        /// </summary>
        private static DispatcherTimer progressTimer;

        private static void EnsureAndStartProgressTimer()
        {
            if (NavigationItemViewModel.progressTimer == null)
            {
                NavigationItemViewModel.progressTimer = new DispatcherTimer();
                NavigationItemViewModel.progressTimer.Interval = TimeSpan.FromMilliseconds(1000);
                NavigationItemViewModel.progressTimer.Tick += new EventHandler(ProgressTimerTick);
            }

            // Start timer
            StartProgressTimer();
        }

        private static void StartProgressTimer()
        {
            if (NavigationItemViewModel.progressTimer != null && !NavigationItemViewModel.progressTimer.IsEnabled)
            {
                NavigationItemViewModel.progressTimer.Start();
            }
        }

        private static void StopProgressTimer()
        {
            if (NavigationItemViewModel.progressTimer != null)
            {
                NavigationItemViewModel.progressTimer.Stop();
            }
        }

        /// <summary>
        /// The timer stops first and restarts only while requests remain, so it does not tick when
        /// idle. ExecuteNavigationRequest starts it again.
        /// </summary>
        private static void ProgressTimerTick(object sender, EventArgs e)
        {
            NavigationItemViewModel.StopProgressTimer();

            List<NavigationAsyncRequest> requests = GetAllRequests();

            // Show progress if time is up to do so
            if (requests.Count > 0)
            {
                DateTime now = DateTime.Now;

                foreach (NavigationAsyncRequest request in requests)
                {
                    // Requests with no delayed progress keep MinValue and are skipped.
                    if (request.ProgressShowTime != DateTime.MinValue && now > request.ProgressShowTime)
                    {
                        request.ShowProgressInternal();
                    }
                }

                // Start progress timer
                NavigationItemViewModel.StartProgressTimer();
            }
        }
        #endregion
    }
}
