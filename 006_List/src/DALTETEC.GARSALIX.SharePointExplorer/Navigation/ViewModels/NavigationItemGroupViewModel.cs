/*
 * Builds one level of the navigation tree as view models and keeps it in step with an observable
 * collection of navigation elements. A root group wraps the whole collection and puts its items
 * straight into the navigation's flat ViewItems list. A nested group wraps one element, fills a
 * collection of its own with that element's Children, and does not add its items to ViewItems at
 * construction. Construction builds the entire subtree at once, because each child group creates
 * its own children. Afterwards, the CollectionChanged handler turns adds, moves and removes into
 * changes to SubItems and to the matching rows in ViewItems, then writes the collection back to
 * the wrapped element's Children.
 */
using global::System;
using global::System.Collections.Generic;
using global::System.Collections.ObjectModel;
using global::System.Linq;
using global::System.Text;
using global::DALTETEC.GARSALIX.Infrastructure.Logging;
using global::DALTETEC.GARSALIX.Infrastructure.MVVM;
using global::DALTETEC.GARSALIX.SharePoint.Client;
using global::DALTETEC.GARSALIX.SharePoint.Client.Models;
using Logger = global::DALTETEC.GARSALIX.Infrastructure.Logging.Logger;

namespace DALTETEC.GARSALIX.SharePointExplorer.Navigation.ViewModels
{
    public class NavigationItemGroupViewModel : NavigationItemViewModelBase
    {
        #region CTOR
        #region NavigationItemGroupViewModel
        /// <summary>
        /// Root constructor: with no wrapped element, IsCollectionGroup is true, Level is 0, and
        /// every child item is added to ViewItems immediately and in collection order.
        /// </summary>
        public NavigationItemGroupViewModel(NavigationViewModel navigation,
                                            ItemsSource<ISPNavigationElement> observableSPNavigationElements)
        {
            Navigation = navigation;
            SPNavigationElement = null;
            ObservableSPNavigationElements = observableSPNavigationElements;
            Title = null;
            CanExpand = true;
            SubItems = new List<NavigationItemViewModelBase>();
            ParentItem = null;
            Level = 0;

            foreach (ISPNavigationElement spElement in ObservableSPNavigationElements)
            {
                var navigationItem = CreateNavigationItem(spElement);
                if (navigationItem != null)
                {
                    SubItems.Add(navigationItem);
                    Navigation.ViewItems.Add(navigationItem);
                }
            }
            // The handler is subscribed only after the initial items exist, so elements already in
            // the collection are not created a second time.
            ObservableSPNavigationElements.CollectionChanged += ObservableSPNavigationElements_CollectionChanged;
        }
        /// <summary>
        /// Nested constructor: a null Children on the element is first replaced by an empty
        /// collection, so the group always has a collection to copy from and later write back into.
        /// </summary>
        public NavigationItemGroupViewModel(NavigationViewModel navigation,
                                            NavigationItemViewModelBase parentItem,
                                            ISPNavigationElement spNavigationElement)
        {
            if (spNavigationElement != null)
            {
                if (spNavigationElement.Children == null)
                {
                    spNavigationElement.Children = new SPNavigationElementCollection();
                }
            }
            Navigation = navigation;
            ParentItem = parentItem;
            SPNavigationElement = spNavigationElement;
            // This collection holds the same element references as Children but is a separate
            // object; changes reach the element only through RefreshSubItems.
            ObservableSPNavigationElements = new ItemsSource<ISPNavigationElement>();
            Title = SPNavigationElement.DisplayName;
            CanExpand = true;
            SubItems = new List<NavigationItemViewModelBase>();

            // Depth is one more than the parent's, for example 1 for a group directly under the
            // root.
            Level = (ParentItem.Level + 1);

            if (spNavigationElement.Children != null)
            {
                foreach (var element in spNavigationElement.Children)
                {
                    ObservableSPNavigationElements.Add(element);
                }
            }
            // Child items go into SubItems only; unlike the root constructor, nothing is added to
            // ViewItems here.
            foreach (ISPNavigationElement spElement in ObservableSPNavigationElements)
            {
                var navigationItem = CreateNavigationItem(spElement);
                if (navigationItem != null)
                {
                    SubItems.Add(navigationItem);
                }
            }
            // Subscribing after the copy loop keeps those Add notifications from reaching the
            // handler.
            ObservableSPNavigationElements.CollectionChanged += ObservableSPNavigationElements_CollectionChanged;
        }
        #endregion
        #endregion

        #region PROPERTIES
        #region ObservableSPNavigationElements
        private ItemsSource<ISPNavigationElement> observableSPNavigationElements;
        public ItemsSource<ISPNavigationElement> ObservableSPNavigationElements
        {
            get
            {
                return observableSPNavigationElements;
            }
            set
            {
                if (observableSPNavigationElements != value)
                {
                    observableSPNavigationElements = value;
                    this.NotifyPropertyChanged("SPNavigationElements");
                }
            }
        }
        #endregion
        #region IsCollectionGroup
        /// <summary>
        /// Exactly one of IsCollectionGroup and IsNavigationGroup is true, decided only by whether
        /// an element is wrapped.
        /// </summary>
        public bool IsCollectionGroup
        {
            get
            {
                return (SPNavigationElement == null);
            }
        }
        #endregion
        #region IsNavigationGroup
        public bool IsNavigationGroup
        {
            get
            {
                return !(SPNavigationElement == null);
            }
        }
        #endregion
        #endregion

        #region IDisposable
        /// <summary>
        /// Detaches the collection handler; otherwise the collection keeps a reference to this item
        /// and keeps calling the handler after the item is discarded.
        /// </summary>
        public override void Release()
        {
            ObservableSPNavigationElements.CollectionChanged -= ObservableSPNavigationElements_CollectionChanged;
        }
        #endregion

        #region METHODs
        #region OnExpand
        /// <summary>
        /// Exceptions from expanding are logged and swallowed, so a failure does not reach the
        /// caller.
        /// </summary>
        internal override void OnExpand()
        {
            try
            {
                base.OnExpand();
                AddSubItemsToView();
            }
            catch (Exception oException)
            {
                Logger.Current.Log(oException);
            }
        }
        #endregion
        #region OnCollapse
        internal override void OnCollapse()
        {
            try
            {
                base.OnCollapse();
                RemoveSubItemsFromView();
            }
            catch (Exception oException)
            {
                Logger.Current.Log(oException);
            }
        }
        #endregion

        #region CreateNavigationItem
        /// <summary>
        /// A group view model is created only when Type is GROUP and ClientType is the
        /// navigation-group type; anything else becomes a leaf NavigationItemViewModel, and null
        /// input returns null. Creating a group also builds its whole subtree.
        /// </summary>
        private NavigationItemViewModelBase CreateNavigationItem(ISPNavigationElement spNavigationElement)
        {
            NavigationItemViewModelBase oResult = null;
            if (spNavigationElement != null)
            {
                if ((spNavigationElement.Type == SPNavigationElementType.GROUP) && (spNavigationElement.ClientType == SharePoint.Client.Models.SPNavigationElement.ClientTypes.NavigationGroup))
                {                   
                    oResult = new NavigationItemGroupViewModel(Navigation, (NavigationItemViewModelBase)this, spNavigationElement);
                }
                else
                {
                    oResult = new NavigationItemViewModel(Navigation, this, spNavigationElement);
                }
            }
            return oResult;
        }
        #endregion
        #region GetSubItem
        /// <summary>
        /// Linear search by reference: returns the first sub item that wraps exactly this element
        /// object, or null. An equal but distinct element object does not match.
        /// </summary>
        private NavigationItemViewModelBase GetSubItem(ISPNavigationElement spNavigation)
        {
            NavigationItemViewModelBase oResult = null;
            for (int i = 0; i < SubItems.Count; i++)
            {
                var oSubItem = SubItems[i];
                if ((oSubItem != null) && (oSubItem.SPNavigationElement == spNavigation))
                {
                    oResult = oSubItem;
                    break;
                }
            }
            return oResult;
        }
        #endregion
        #region GetAllSubItems
        /// <summary>
        /// Collects every descendant, visible or not, depth-first in pre-order, appending to the
        /// caller's list.
        /// </summary>
        private void GetAllSubItems(NavigationItemViewModelBase sourceItem,
                                    ref List<NavigationItemViewModelBase> subItems)
        {
            if ((sourceItem != null) && (sourceItem.SubItems != null))
            {
                foreach (NavigationItemViewModelBase oItem in sourceItem.SubItems)
                {
                    subItems.Add(oItem);
                    GetAllSubItems(oItem, ref subItems);
                }
            }
        }
        #endregion
        #region RemoveSubItem
        /// <summary>
        /// Removes the item for a removed element from SubItems, collapses it if it was expanded,
        /// then takes its own row out of ViewItems.
        /// </summary>
        private void RemoveSubItem(ISPNavigationElement spNavigation)
        {
            var oSubItem = GetSubItem(spNavigation);
            if (SubItems.Contains(oSubItem))
            {
                SubItems.Remove(oSubItem);
            }

            if (oSubItem.IsExpanded)
            {
                oSubItem.IsExpanded = false;
            }
            if (Navigation.ViewItems.Contains(oSubItem))
            {
                Navigation.ViewItems.Remove(oSubItem);
            }
        }
        #endregion
        #region GetItemAndAllVisibleSubItems
        /// <summary>
        /// Returns the item followed by those descendants currently in ViewItems, in depth-first
        /// order, which is the run of rows the item occupies when shown. For example, a group with
        /// visible child X, whose own child Y is also visible, gives [group, X, Y].
        /// </summary>
        private List<NavigationItemViewModelBase> GetItemAndAllVisibleSubItems(NavigationItemViewModelBase sourceItem)
        {
            var oResult = new List<NavigationItemViewModelBase>();
            if (sourceItem != null)
            {
                oResult.Add(sourceItem);
                GetAllVisibleSubItems(sourceItem, ref oResult);
            }
            return oResult;
        }
        #endregion
        #region GetAllVisibleSubItems
        private void GetAllVisibleSubItems(NavigationItemViewModelBase sourceItem,
                                           ref List<NavigationItemViewModelBase> subItems)
        {
            if ((sourceItem != null) && (sourceItem.SubItems != null))
            {
                foreach (NavigationItemViewModelBase oItem in sourceItem.SubItems)
                {
                    // Recursion continues into hidden items too, so a visible grandchild under a
                    // hidden child is still collected.
                    if (Navigation.ViewItems.Contains(oItem))
                    {
                        subItems.Add(oItem);
                    }
                    GetAllVisibleSubItems(oItem, ref subItems);
                }
            }
        }
        #endregion
        #region MoveObservableItem
        /// <summary>
        /// Handles a Move after the collection has already changed: the element that was passed
        /// over now sits next to the new index, and the moved rows are placed against that
        /// neighbour's rows.
        /// </summary>
        private void MoveObservableElementInView(int oldIndex, int newIndex)
        {
            try
            {
                // The neighbour is at newIndex - 1 when moving down and at newIndex + 1 when
                // moving up. For example, [A,B,C] with A moved from 0 to 2 becomes [B,C,A] and the
                // neighbour is C; moving C from 2 to 0 gives [C,A,B] and the neighbour is A.
                var spOldNavigationElement = ObservableSPNavigationElements[(newIndex > oldIndex) ? (newIndex - 1) : (newIndex + 1)];
                var oOldItem = SubItems[oldIndex];
                oOldItem = GetSubItem(spOldNavigationElement);
                var oOldSubItems = GetItemAndAllVisibleSubItems(oOldItem);

                var spNewNavigationElement = ObservableSPNavigationElements[newIndex];
                var oNewItem = SubItems[newIndex];
                oNewItem = GetSubItem(spNewNavigationElement);
                // SubItems is reordered to match: the moved item is taken out and reinserted at
                // newIndex.
                SubItems.Remove(oNewItem);
                SubItems.Insert(newIndex, oNewItem);
                var oNewSubItems = GetItemAndAllVisibleSubItems(oNewItem);
                var iNewitemIndex = Navigation.ViewItems.IndexOf(oNewItem);

                // The moved item's visible rows are removed from ViewItems before the insertion
                // point is computed, so the neighbour's row indices already reflect the removal.
                Navigation.ViewItems.RemoveItems(oNewSubItems);

                var iInsertItemIndex = -1;
                // Moving down inserts right after the neighbour's last visible row, and moving up
                // inserts before its first row. In the example, A's rows go after C's last row,
                // and C's rows go before A's row.
                if (newIndex > oldIndex)
                {
                    iInsertItemIndex = Navigation.ViewItems.IndexOf(oOldSubItems[oOldSubItems.Count - 1]) + 1;
                }
                else
                {
                    iInsertItemIndex = Navigation.ViewItems.IndexOf(oOldSubItems[0]);
                }
                // Rows are reinserted only when the neighbour's row was found in ViewItems.
                if (iInsertItemIndex > -1)
                {
                    if (iInsertItemIndex >= Navigation.ViewItems.Count)
                    {
                        for (int i = 0; i < oNewSubItems.Count; i++)
                        {
                            Navigation.ViewItems.Add(oNewSubItems[i]);
                        }
                    }
                    else
                    {
                        // Inserting from the last row backwards at one fixed index keeps the rows
                        // in their original order; for example, [A, A1] inserted at 4 puts A at 4
                        // and A1 at 5.
                        for (int i = (oNewSubItems.Count - 1); i > -1; i--)
                        {
                            Navigation.ViewItems.Insert(iInsertItemIndex, oNewSubItems[i]);
                        }
                    }
                }
            }
            catch(Exception oException)
            {
                Logger.Current.Log(oException);
            }
        }
        #endregion
        #region RefreshSubItems
        /// <summary>
        /// Only nested groups have an element to update: its Children is replaced by a new
        /// collection listing the observable collection's elements in their current order.
        /// </summary>
        private void RefreshSubItems()
        {
            if (IsNavigationGroup)
            {
                SPNavigationElementCollection oSPNavigationElements = new SPNavigationElementCollection();
                foreach (ISPNavigationElement oElement in ObservableSPNavigationElements)
                {
                    oSPNavigationElements.Add((SPNavigationElement)oElement);
                }
                SPNavigationElement.Children = oSPNavigationElements;
            }
        }
        #endregion
        #endregion

        #region EVENT HANDLERS
        #region ObservableSPNavigationElements_CollectionChanged
        /// <summary>
        /// Handles Add, Move and Remove; other actions such as Replace or Reset change no rows, but
        /// Children is still rewritten at the end.
        /// </summary>
        private void ObservableSPNavigationElements_CollectionChanged(Object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            try
            {
                switch (e.Action)
                {
                    case System.Collections.Specialized.NotifyCollectionChangedAction.Add:
                        foreach (var oAddedItem in e.NewItems)
                        {
                            var oSPElement = oAddedItem as ISPNavigationElement;
                            if (oSPElement != null)
                            {
                                var oNavigationItem = CreateNavigationItem(oSPElement);
                                // New items are always appended to SubItems, even when
                                // NewStartingIndex points elsewhere in the collection.
                                SubItems.Add(oNavigationItem);

                                if (IsCollectionGroup)
                                {
                                    // At root level, an insert at index 0 goes to the top of
                                    // ViewItems, and any other index goes to the end.
                                    if (e.NewStartingIndex == 0)
                                    {
                                        Navigation.ViewItems.Insert(0, oNavigationItem);
                                    }
                                    else
                                    {
                                        Navigation.ViewItems.Add(oNavigationItem);
                                    }
                                }
                                else if (IsNavigationGroup && IsExpanded)
                                {
                                    // A nested group shows the new row only while it is expanded
                                    // and its own row is in ViewItems; otherwise the item exists
                                    // only in SubItems.
                                    int parentItemIndex = Navigation.ViewItems.IndexOf(this);
                                    if (parentItemIndex != -1)
                                    {
                                        var allSubItems = GetItemAndAllVisibleSubItems(this);
                                        // The new item is already in SubItems but not yet in
                                        // ViewItems, so it is left out of the rows used to find
                                        // the position. For example, a group at row 3 with visible
                                        // children at rows 4 and 5 gives insert index 6, and the
                                        // row is appended when 6 equals the row count.
                                        var iInsertItemIndex = (Navigation.ViewItems.IndexOf(allSubItems[allSubItems.Count - 1]) + 1);
                                        if (iInsertItemIndex >= Navigation.ViewItems.Count)
                                        {
                                            Navigation.ViewItems.Add(oNavigationItem);
                                        }
                                        else
                                        {
                                            Navigation.ViewItems.Insert(iInsertItemIndex, oNavigationItem);
                                        }
                                    }
                                }
                            }
                        }
                        break;
                    case System.Collections.Specialized.NotifyCollectionChangedAction.Move:
                        MoveObservableElementInView(e.OldStartingIndex, e.NewStartingIndex); 
                        break;
                    case System.Collections.Specialized.NotifyCollectionChangedAction.Remove:
                        // Each removed element's item is found by reference and removed from both
                        // SubItems and ViewItems.
                        foreach (var oRemovedItem in e.OldItems)
                        {
                            var oRemovedSPElement = oRemovedItem as ISPNavigationElement;
                            if (oRemovedSPElement != null)
                            {
                                RemoveSubItem(oRemovedSPElement);
                            }
                        }
                        break;
                }
            }
            catch (Exception oException)
            {
                Logger.Current.Log(oException);
            }           
            // Runs after every change, even one that threw and was logged, so the wrapped
            // element's Children matches the collection whether or not the rows were updated.
            RefreshSubItems();
        }
        #endregion
        #endregion
    }
}
