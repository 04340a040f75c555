using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;

namespace DALTETEC.GARSALIX.Infrastructure.MVVM
{
    /// <summary>
    /// An observable collection of view models (or models) that views bind as their items source.
    /// </summary>
    /// <typeparam name="T">The type of the items.</typeparam>
    public class ItemsSource<T> : ObservableCollection<T>
    {
        private int deferLevel;
        private bool changedWhileDeferred;

        /// <summary>
        /// Holds back change notifications until the returned scope is disposed; then one Reset notification is raised.
        /// </summary>
        public IDisposable DeferChanges()
        {
            deferLevel++;
            return new DeferScope(this);
        }

        /// <summary>Removes the given items.</summary>
        public void RemoveItems(IEnumerable<T> items)
        {
            foreach (T item in new List<T>(items))
            {
                Remove(item);
            }
        }

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            if (deferLevel > 0)
            {
                changedWhileDeferred = true;
                return;
            }

            base.OnCollectionChanged(e);
        }

        private void EndDefer()
        {
            if (--deferLevel == 0 && changedWhileDeferred)
            {
                changedWhileDeferred = false;
                OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
            }
        }

        private sealed class DeferScope : IDisposable
        {
            private ItemsSource<T> owner;

            public DeferScope(ItemsSource<T> owner)
            {
                this.owner = owner;
            }

            public void Dispose()
            {
                if (owner != null)
                {
                    owner.EndDefer();
                    owner = null;
                }
            }
        }
    }
}
