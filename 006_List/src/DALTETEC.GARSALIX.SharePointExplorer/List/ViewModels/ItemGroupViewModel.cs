/*
 * Represents one group header row in a grouped list view. Each group keeps its own child rows in
 * GroupItems and shows them by inserting them into the view's flat Items list right after its own
 * row. Collapsing removes them again, first clearing the children of any expanded subgroup.
 * Setting IsExpanded runs OnIsExpandedChanged, which moves the rows inside a deferred change
 * scope, recomputes column auto-sizing and records the new state in the view's GroupStateCache.
 * AddGroupItem lets callers fill a group in order, copying each new row to the view only while the
 * group is open.
 */
using System;
using System.Collections.Generic;

using DALTETEC.GARSALIX.Infrastructure.Logging;
using DALTETEC.GARSALIX.Infrastructure.MVVM;
using DALTETEC.GARSALIX.SharePoint.Client;

namespace DALTETEC.GARSALIX.SharePointExplorer.List.ViewModels
{
    /// <summary>
    /// Uses the base constructor that takes only the view, so a group row has no SPItem and no
    /// display values.
    /// </summary>
    public class ItemGroupViewModel : ItemViewModel
    {
        #region Public ItemViewModels

        private ISPQueryGroupByField groupByField;
        private String groupName;
        private Object groupValue;
        /// <summary>
        /// Holds "Icon" or "Text", chosen once in the constructor from the grouped field.
        /// </summary>
        private String groupValueType;
        private Int32 groupItemsCount;
        private Boolean isExpanded;
        private Boolean isRootGroup;
        private ItemsSource<ItemViewModel> groupItems;

        /// <summary>
        /// GroupByField and its Field must not be null, because the constructor reads their
        /// DisplayName and InternalName straight away.
        /// </summary>
        public ItemGroupViewModel(ISPQueryGroupByField groupByField, Object groupValue, Object groupDisplayValue, Boolean isRootGroup, Boolean isExpanded, ViewViewModel view)
            : base(view)
        {
            // Header rows can't be selected; item rows get true from their own constructor.
            this.IsSelectable = false;
            this.GroupItems = new ItemsSource<ItemViewModel>();
            this.GroupByField = groupByField;
            this.GroupName = this.GroupByField.Field.DisplayName;
            this.GroupValue = groupValue;
            this.GroupDisplayValue = groupDisplayValue;

            // The DocIcon field gets "Icon", matched ignoring case, so "docicon" also matches.
            // Every other field gets "Text".
            if (this.GroupByField.Field.InternalName.Equals("DocIcon", StringComparison.OrdinalIgnoreCase))
            {
                this.GroupValueType = "Icon";
            }
            else
            {
                this.GroupValueType = "Text";
            }

            this.IsRootGroup = isRootGroup;
            // Skipping the property also skips OnIsExpandedChanged, so building a group neither
            // inserts rows into View.Items nor writes to the group state cache.
            this.isExpanded = isExpanded; // This assignment is deliberatly only assigning to the isExpanded member and not the IsExpanded property
        }

        public override Boolean IsGroup
        {
            get { return true; }
        }

        public ISPQueryGroupByField GroupByField
        {
            get { return this.groupByField; }
            set
            {
                if (this.groupByField != value)
                {
                    this.groupByField = value;
                    this.NotifyPropertyChanged("GroupByField");
                }
            }
        }

        public String GroupName
        {
            get { return this.groupName; }
            set
            {
                if (this.groupName != value)
                {
                    this.groupName = value;
                    this.NotifyPropertyChanged("GroupName");
                }
            }
        }

        public Object GroupValue
        {
            get { return this.groupValue; }
            set
            {
                // The comparison is by reference on Object, so a different boxed copy of an equal
                // value still counts as a change and raises the notification.
                if (this.groupValue != value)
                {
                    this.groupValue = value;
                    this.NotifyPropertyChanged("GroupValue");
                }
            }
        }

        public Object GroupDisplayValue { get; private set; }

        public String GroupValueType
        {
            get { return this.groupValueType; }
            set
            {
                if (this.groupValueType != value)
                {
                    this.groupValueType = value;
                    this.NotifyPropertyChanged("GroupValueType");
                }
            }
        }

        public Int32 GroupItemsCount
        {
            get { return this.groupItemsCount; }
            set
            {
                if (this.groupItemsCount != value)
                {
                    this.groupItemsCount = value;
                    this.NotifyPropertyChanged("GroupItemsCount");
                }
            }
        }

        public Boolean IsExpanded
        {
            get { return this.isExpanded; }
            set
            {
                if (this.isExpanded != value)
                {
                    this.isExpanded = value;

                    // The rows are moved before the notification is raised, so listeners already
                    // see the updated View.Items.
                    this.OnIsExpandedChanged();

                    this.NotifyPropertyChanged("IsExpanded");
                }
            }
        }

        public Boolean IsRootGroup
        {
            get { return this.isRootGroup; }
            set
            {
                if (this.isRootGroup != value)
                {
                    this.isRootGroup = value;
                    this.NotifyPropertyChanged("IsRootGroup");
                }
            }
        }

        public ItemsSource<ItemViewModel> GroupItems
        {
            get { return this.groupItems; }
            set
            {
                if (this.groupItems != value)
                {
                    this.groupItems = value;
                    this.NotifyPropertyChanged("GroupItems");
                }
            }
        }

        #endregion

        #region Public ItemViewModels Methods

        public void AddGroupItemsToViewItems()
        {
            // Insertion starts just below the group's own row. For example, with the group at
            // index 4 and three children, they land at 5, 6 and 7 in GroupItems order. If the
            // group isn't in Items, IndexOf gives -1 and they go to the top.
            var index = this.View.Items.IndexOf(this) + 1;

            for (var i = 0; i < this.GroupItems.Count; i++)
            {
                var item = this.GroupItems[i];

                this.View.Items.Insert(index + i, item);
            }
        }

        public void RemoveGroupItemsFromViewItems()
        {
            // Writes the field, not the property, so a nested group collapsed through the
            // recursion below raises no IsExpanded notification and gets no cache update.
            this.isExpanded = false;

            try
            {
                foreach (var item in this.GroupItems)
                {
                    if (item.IsGroup)
                    {
                        var itemGroup = item as ItemGroupViewModel;

                        // An expanded subgroup removes its own children first, so a nested tree
                        // leaves View.Items depth first.
                        if (itemGroup.IsExpanded)
                        {
                            itemGroup.RemoveGroupItemsFromViewItems();
                        }
                    }

                    // Deselecting before removal also takes the row out of the view's Selection,
                    // through the IsSelected setter.
                    item.IsSelected = false;
                    this.View.Items.Remove(item);
                }
            }
            catch (Exception error)
            {
                // An exception ends the loop, so the rows after the failing one stay in
                // View.Items; the error is only logged.
                Logger.Current.Log(error.ToString(), Category.General, Priority.High);
            }
        }

        /// <summary>
        /// Always adds to GroupItems. An open group also appends the row to the end of View.Items,
        /// not below its header row.
        /// </summary>
        public void AddGroupItem(ItemViewModel item)
        {
            this.GroupItems.Add(item);

            if (this.IsExpanded)
            {
                this.View.Items.Add(item);
            }
        }

        #endregion

        #region Private ItemViewModels Methods

        private void OnIsExpandedChanged()
        {
            try
            {
                if (this.View.Items != null)
                {
                    // Batches all inserts or removes so the whole change is applied as one
                    // deferred update.
                    using (this.View.Items.DeferChanges())
                    {
                        if (this.IsExpanded)
                        {
                            this.AddGroupItemsToViewItems();
                        }
                        else
                        {
                            this.RemoveGroupItemsFromViewItems();
                        }
                    }
                }

                this.View.UpdateColumnAutoSizing();

                // Runs even when Items is null, so the expanded state is cached per GroupValue and
                // root flag. Failures here are logged under the Debug category.
                this.View.GroupStateCache.SetExpandedState(this.GroupValue, this.IsExpanded, this.IsRootGroup);
            }
            catch (Exception error)
            {
                Logger.Current.Log(error.ToString(), Category.Debug, Priority.Highest);
            }
        }

        #endregion
    }
}
