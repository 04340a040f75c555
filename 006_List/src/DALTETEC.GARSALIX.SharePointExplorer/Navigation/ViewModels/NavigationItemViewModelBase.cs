/*
 * Abstract base for the rows of the navigation tree. The tree is kept as a flat ViewItems list on
 * the owning NavigationViewModel. Each item holds its parent, its child list, its SharePoint
 * element and its display and state flags. Changing IsExpanded calls the OnExpand or OnCollapse
 * hooks. Subclasses can use these with AddSubItemsToView and RemoveSubItemsFromView to splice
 * descendants into or out of the flat list. ChangeScope objects count nested deferrals, and
 * CommitChanges runs when the last open scope is disposed.
 */
using DALTETEC.GARSALIX.Infrastructure.Core;
using DALTETEC.GARSALIX.Infrastructure.MVVM;
using DALTETEC.GARSALIX.SharePoint.Client;
using System;
using System.Collections.Generic;

namespace DALTETEC.GARSALIX.SharePointExplorer.Navigation.ViewModels
{
    public abstract class NavigationItemViewModelBase : ViewModel
    {
        #region Variables

        /// <summary>
        /// The owning navigation; its ViewItems list is the flat list that the expand and collapse
        /// helpers edit.
        /// </summary>
        private NavigationViewModel navigation;
        private NavigationItemViewModelBase parentItem;
        /// <summary>
        /// Direct children only. Grandchildren are reached through each child's own SubItems.
        /// </summary>
        private List<NavigationItemViewModelBase> subItems;
        private ISPNavigationElement spNavigationElement;

        private string title;
        private string description;
        private int level;
        private int indent;
        private bool updateOnDemand;
        private bool isUpdatedOnDemand;
        private bool populateOnDemand;
        private bool isPopulatedOnDemand;
        private bool canExpand;
        private bool isExpanded;
        private bool isGlobal;
        private bool canPopulateSubLevels;
        private bool isRootLevel;
        private bool hasError;
        private bool hasDescription;
        private bool hasPendingChanges;
        /// <summary>
        /// Number of open ChangeScope instances; it is changed only through the
        /// DeferredChangesCount property so that reaching zero triggers a commit.
        /// </summary>
        private int deferredChangesCount;
        private Command openCommand;

        #endregion

        #region Properties

        /// <summary>
        /// The setter raises no change notification, so bindings do not see a replaced Navigation.
        /// </summary>
        public virtual NavigationViewModel Navigation
        {
            get { return this.navigation; }
            set
            {
                if (this.navigation != value)
                {
                    this.navigation = value;
                }
            }
        }

        public virtual NavigationItemViewModelBase ParentItem
        {
            get { return this.parentItem; }
            set
            {
                if (this.parentItem != value)
                {
                    this.parentItem = value;
                    NotifyPropertyChangedEx("ParentItem");
                }
            }
        }

        public virtual List<NavigationItemViewModelBase> SubItems
        {
            get { return this.subItems; }
            set
            {
                if (this.subItems != value)
                {
                    this.subItems = value;
                    NotifyPropertyChangedEx("SubItems");
                }
            }
        }

        public ISPNavigationElement SPNavigationElement
        {
            get { return spNavigationElement; }
            set
            {
                if (spNavigationElement != value)
                {
                    spNavigationElement = value;
                    NotifyPropertyChanged("SpNavigationElement");
                }
            }
        }

        public virtual string Title
        {
            get { return this.title; }
            set
            {
                if (this.title != value)
                {
                    this.title = value;
                    NotifyPropertyChangedEx("Title");
                }
            }
        }

        public virtual string Description
        {
            get { return this.description; }
            set
            {
                if (this.description != value)
                {
                    this.description = value;
                    NotifyPropertyChangedEx("Description");
                    // HasDescription is kept in step with Description. Null, empty or whitespace
                    // text gives false.
                    HasDescription = !string.IsNullOrWhiteSpace(this.description);
                }
            }
        }

        public virtual int Level
        {
            get { return this.level; }
            set
            {
                if (this.level != value)
                {
                    this.level = value;
                    NotifyPropertyChangedEx("Level");
                }
            }
        }

        public virtual bool UpdateOnDemand
        {
            get { return this.updateOnDemand; }
            set
            {
                if (this.updateOnDemand != value)
                {
                    this.updateOnDemand = value;
                    NotifyPropertyChangedEx("UpdateOnDemand");
                }
            }
        }

        public virtual bool IsUpdatedOnDemand
        {
            get { return this.isUpdatedOnDemand; }
            set
            {
                if (this.isUpdatedOnDemand != value)
                {
                    this.isUpdatedOnDemand = value;
                    NotifyPropertyChangedEx("IsUpdatedOnDemand");
                }
            }
        }

        public virtual bool PopulateOnDemand
        {
            get { return this.populateOnDemand; }
            set
            {
                if (this.populateOnDemand != value)
                {
                    this.populateOnDemand = value;
                    NotifyPropertyChangedEx("PopulateOnDemand");
                }
            }
        }

        public virtual bool IsPopulatedOnDemand
        {
            get { return this.isPopulatedOnDemand; }
            set
            {
                if (this.isPopulatedOnDemand != value)
                {
                    this.isPopulatedOnDemand = value;
                    NotifyPropertyChangedEx("IsPopulatedOnDemand");
                }
            }
        }

        public virtual bool CanExpand
        {
            get { return this.canExpand; }
            set
            {
                if (this.canExpand != value)
                {
                    this.canExpand = value;
                    NotifyPropertyChangedEx("CanExpand");
                }
            }
        }

        /// <summary>
        /// The old value is read before assignment so the correct hook runs: false to true calls
        /// OnExpand, true to false calls OnCollapse. Both run after listeners have seen the new
        /// value, and setting the same value again calls neither.
        /// </summary>
        public virtual bool IsExpanded
        {
            get { return this.isExpanded; }
            set
            {
                if (this.isExpanded != value)
                {
                    bool isExpandedOld = this.isExpanded;
                    this.isExpanded = value;
                    NotifyPropertyChangedEx("IsExpanded");
                    if (!isExpandedOld)
                    {
                        this.OnExpand();
                    }
                    else
                    {
                        this.OnCollapse();
                    }
                }
            }
        }

        public virtual bool IsGlobal
        {
            get { return this.isGlobal; }
            set
            {
                if (this.isGlobal != value)
                {
                    this.isGlobal = value;
                    NotifyPropertyChanged("IsGlobal");
                }
            }
        }

        public virtual bool CanPopulateSubLevels
        {
            get { return this.canPopulateSubLevels; }
            set
            {
                if (this.canPopulateSubLevels != value)
                {
                    this.canPopulateSubLevels = value;
                    NotifyPropertyChangedEx("CanPopulateSubLevels");
                }
            }
        }

        public virtual bool IsRootLevel
        {
            get { return this.isRootLevel; }
            set
            {
                if (this.isRootLevel != value)
                {
                    this.isRootLevel = value;
                    NotifyPropertyChangedEx("IsRootLevel");
                }
            }
        }

        public virtual bool HasError
        {
            get { return this.hasError; }
            set
            {
                if (this.hasError != value)
                {
                    this.hasError = value;
                    NotifyPropertyChangedEx("HasError");
                }
            }
        }

        public virtual bool HasDescription
        {
            get { return this.hasDescription; }
            set
            {
                if (this.hasDescription != value)
                {
                    this.hasDescription = value;
                    NotifyPropertyChangedEx("HasDescription");
                }
            }
        }

        #endregion

        #region Constructor

        protected NavigationItemViewModelBase()
        {
        }

        #endregion

        #region Logic

        /// <summary>
        /// Hook called when the item becomes expanded; empty here, so subclasses decide whether to
        /// load or show children.
        /// </summary>
        internal virtual void OnExpand()
        {
        }

        internal virtual void OnCollapse()
        {
        }

        /// <summary>
        /// Empty by default; subclasses can override it to release what they hold.
        /// </summary>
        public virtual void Release()
        {
        }

        /// <summary>
        /// Inserts the direct children just below this item in ViewItems, in SubItems order.
        /// Example: an item at index 3 with two children puts them at 4 and 5, and the old item at
        /// 4 moves to 6. If this item is not in ViewItems, nothing is inserted. Grandchildren are
        /// not added.
        /// </summary>
        internal virtual void AddSubItemsToView()
        {
            int itemIndex = this.Navigation.ViewItems.IndexOf(this);
            if (itemIndex > -1)
            {
                itemIndex++;

                // SubItems must not be null here, and Navigation must be set before this method
                // runs.
                for (int i = 0; i < this.SubItems.Count; i++)
                {
                    NavigationItemViewModelBase childItem = this.SubItems[i];
                    int childIndex = itemIndex + i;
                    this.Navigation.ViewItems.Insert(childIndex, childItem);
                }
            }
        }

        /// <summary>
        /// Removes every descendant depth first. Each child clears its own subtree before it is
        /// removed, so a collapse leaves no grandchildren in the flat list, even if they were
        /// expanded.
        /// </summary>
        internal virtual void RemoveSubItemsFromView()
        {
            foreach (NavigationItemViewModelBase childItem in this.SubItems)
            {
                childItem.RemoveSubItemsFromView();
                this.Navigation.ViewItems.Remove(childItem);
            }
        }

        #endregion

        #region Commands

        public virtual Command OpenCommand
        {
            get { return this.openCommand; }
            set
            {
                if (this.openCommand != value)
                {
                    this.openCommand = value;
                    NotifyPropertyChangedEx("OpenCommand");
                }
            }
        }

        #endregion

        #region PropertyChanged updates

        void NotifyPropertyChangedEx(string propertyName)
        {
            NotifyPropertyChanged(propertyName);
        }

        /// <summary>
        /// Changes of the count go through this setter, so the commit check runs on each change.
        /// Incrementing from zero never commits because the count is then positive.
        /// </summary>
        private int DeferredChangesCount
        {
            get
            {
                return this.deferredChangesCount;
            }

            set
            {
                if (this.deferredChangesCount != value)
                {
                    this.deferredChangesCount = value;
                    this.OnDeferredChangesCountPropertyChanged();
                }
            }
        }

        public bool IsDeferringChanges
        {
            get
            {
                // True while at least one ChangeScope is still undisposed.
                return this.deferredChangesCount > 0;
            }
        }

        private void OnDeferredChangesCountPropertyChanged()
        {
            // A commit happens only when the count drops to zero. Example: two nested scopes move
            // the count 1, 2, 1, 0, and only the last step commits.
            if (!this.IsDeferringChanges)
            {
                this.CommitChanges();
            }
        }

        /// <summary>
        /// Callers are expected to dispose the returned scope, typically with a using block. Until
        /// they do, the item stays in deferring mode.
        /// </summary>
        internal ChangeScope DeferChanges()
        {
            return new ChangeScope(this);
        }

        /// <summary>
        /// Empty in this class, so closing the last scope currently has no effect beyond the count.
        /// </summary>
        private void CommitChanges()
        {
        }

        #endregion

        /// <summary>
        /// Disposable token that holds one deferral on an item. It increments the count when
        /// created and decrements it once when disposed.
        /// </summary>
        public class ChangeScope : Disposable
        {
            public ChangeScope(NavigationItemViewModelBase navigationItem)
            {
                if (navigationItem == null)
                {
                    throw new ArgumentNullException("navigationItem");
                }

                this.NavigationItem = navigationItem;
                this.NavigationItem.DeferredChangesCount++;
            }

            private NavigationItemViewModelBase NavigationItem { get; set; }

            protected override void DisposeManagedResouces()
            {
                if (this.NavigationItem != null)
                {
                    this.NavigationItem.DeferredChangesCount--;
                    // Clearing the reference makes any later dispose call skip the decrement, so
                    // one scope can never lower the count twice.
                    this.NavigationItem = null;
                }
            }
        }
    }
}
