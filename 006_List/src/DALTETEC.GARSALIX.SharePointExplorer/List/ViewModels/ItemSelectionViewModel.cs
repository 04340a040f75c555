using System;
using System.Collections;
using System.Collections.Generic;
using DALTETEC.GARSALIX.Infrastructure.Core;
using DALTETEC.GARSALIX.Infrastructure.MVVM;

namespace DALTETEC.GARSALIX.SharePointExplorer.List.ViewModels
{
    /// <summary>
    /// Selected items of a view. Each change raises CollectionChanged and a property notification.
    /// While a DeferChanges scope is open, these are coalesced into one notification when the last
    /// scope ends.
    /// </summary>
    public class ItemSelectionViewModel : ViewModel, ICollection<ItemViewModel>
    {
        /// <summary>
        /// Token for one deferral. Nested scopes stack, and disposing a scope twice decrements only
        /// once because Source is cleared.
        /// </summary>
        public class ChangeScope : Disposable
        {
            public ChangeScope(ItemSelectionViewModel source)
            {
                if (source == null)
                {
                    throw new ArgumentNullException("source");
                }

                Source = source;
                // Goes through the property setter. Nested scopes raise the count to 2, 3 and so
                // on, and notifications resume only when it is back at 0.
                Source.DeferredChangesCount += 1;
            }

            private ItemSelectionViewModel Source { get; set; }

            protected override void DisposeManagedResouces()
            {
                if (Source != null)
                {
                    Source.DeferredChangesCount -= 1;
                    Source = null;
                }
            }
        }

        #region Events
        public event EventHandler CollectionChanged;
        #endregion
        #region Fields
        private List<ItemViewModel> items;
        private int deferredChangesCount;
        private bool hasPendingChanges;
        #endregion
        #region Constructors
        public ItemSelectionViewModel(ViewViewModel view)
        {
            View = view;
            items = new List<ItemViewModel>();
        }
        #endregion
        #region Properties
        /// <summary>
        /// Gets the view which the selected items belong to.
        /// </summary>
        public ViewViewModel View { get; private set; }
        /// <summary>
        /// Gets or sets the item at the specified index.
        /// </summary>
        public ItemViewModel this[int index]
        {
            get { return items[index]; }
            set
            {
                // Unlike Add and Remove, replacing an item leaves View.SelectionCache unchanged.
                items[index] = value;

                OnCollectionChanged();
            }
        }
        /// <summary>
        /// Gets a value indicating whether the collection is deferring changes through the DeferChanges method.
        /// </summary>
        public bool IsDeferringChanges
        {
            get { return deferredChangesCount > 0; }
        }
        private int DeferredChangesCount
        {
            get { return deferredChangesCount; }
            set
            {
                if (deferredChangesCount != value)
                {
                    deferredChangesCount = value;
                    OnDeferredChangesCountPropertyChanged();
                }
            }
        }
        // ICollection implementation

        /// <summary>
        /// Gets the number of elements contained within the collection.
        /// </summary>
        public int Count
        {
            get { return items.Count; }
        }
        /// <summary>
        /// Gets a value indicating wheter the collection is read-only.
        /// </summary>
        public bool IsReadOnly
        {
            get { return false; }
        }
        #endregion
        #region Public methods
        /// <summary>
        /// Defers change notifications (CollectionChanged and INotifyPropertyChanged) for items added/removed until the scope is disposed.
        /// </summary>
        public ChangeScope DeferChanges()
        {
            return new ChangeScope(this);
        }
        // ICollection implementation

        /// <summary>
        /// Adds an item to the collection
        /// </summary>
        public void Add(ItemViewModel item)
        {
            items.Add(item);
            // A null item throws here after it has already been added to the list.
            View.SelectionCache.SetSelectedState(item.Id);
            OnCollectionChanged();
        }
        /// <summary>
        /// Removes all items from the collection.
        /// </summary>
        public void Clear()
        {
            // Leaves View.SelectionCache unchanged, and notifies even when the collection was
            // already empty.
            items.Clear();
            OnCollectionChanged();
        }
        /// <summary>
        /// Returns a value indicating whether a specific item is present in the collection.
        /// </summary>
        public bool Contains(ItemViewModel item)
        {
            return items.Contains(item);
        }
        /// <summary>
        /// Copies the items within the collection to an array.
        /// </summary>
        public void CopyTo(ItemViewModel[] array, int arrayIndex)
        {
            items.CopyTo(array, arrayIndex);
        }
        /// <summary>
        /// Removes the specified item from the collection.
        /// </summary>
        public bool Remove(ItemViewModel item)
        {
            var result = items.Remove(item);
            // The id is removed from the cache even when the item was not in the list.
            // Notification happens only for an actual removal.
            View.SelectionCache.Remove(item.Id);

            if (result)
            {
                OnCollectionChanged();
            }

            return result;
        }
        // IEnumerable implementation

        /// <summary>
        /// Gets an enumerator that can enumerate the items in the collection.
        /// </summary>
        public IEnumerator<ItemViewModel> GetEnumerator()
        {
            return items.GetEnumerator();
        }
        IEnumerator IEnumerable.GetEnumerator()
        {
            return items.GetEnumerator();
        }
        #endregion
        #region Private methods
        private void OnCollectionChanged()
        {
            // The flag is set even while deferring, so the change is reported once the deferral
            // ends.
            hasPendingChanges = true;

            if (!IsDeferringChanges)
            {
                NotifyChanges();
            }
        }
        private void OnDeferredChangesCountPropertyChanged()
        {
            // Example: two open scopes with three Adds between them. Disposing one scope brings
            // the count to 1 and nothing is raised. Disposing the second brings it to 0 and raises
            // one notification.
            if (!IsDeferringChanges)
            {
                NotifyChanges();
            }
        }
        private void NotifyChanges()
        {
            if (hasPendingChanges)
            {
                // Cleared before raising, so a handler that changes the collection schedules a new
                // notification instead of having it swallowed.
                hasPendingChanges = false;
                // A null property name asks bindings to refresh every property, including Count.
                NotifyPropertyChanged(null);
                NotifyCollectionChanged();
            }
        }
        private void NotifyCollectionChanged()
        {
            // Copying the delegate keeps an unsubscribe between the check and the call from
            // invoking null.
            var handler = CollectionChanged;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }
        #endregion
    }
}
