// Stand-in for System.Windows.Interactivity.BehaviorCollection (Microsoft Expression Blend SDK for WPF): the behaviors
// of one element; each behavior added is attached to that element, each removed is detached.
using System.Collections.Generic;
using System.Collections.Specialized;

namespace System.Windows.Interactivity
{
    /// <summary>
    /// The collection of behaviors attached to one element.
    /// </summary>
    public sealed class BehaviorCollection : FreezableCollection<Behavior>
    {
        private readonly List<Behavior> attached = new List<Behavior>();
        private DependencyObject associatedObject;

        internal BehaviorCollection()
        {
            ((INotifyCollectionChanged)this).CollectionChanged += OnCollectionChanged;
        }

        /// <summary>
        /// Attaches every behavior of the collection to the given object.
        /// </summary>
        public void Attach(DependencyObject dependencyObject)
        {
            if (ReferenceEquals(dependencyObject, associatedObject))
            {
                return;
            }

            if (associatedObject != null)
            {
                throw new InvalidOperationException("The behavior collection is already attached to another object.");
            }

            associatedObject = dependencyObject;
            Synchronize();
        }

        /// <summary>
        /// Detaches every behavior of the collection.
        /// </summary>
        public void Detach()
        {
            foreach (Behavior behavior in attached)
            {
                behavior.Detach();
            }

            attached.Clear();
            associatedObject = null;
        }

        private void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            Synchronize();
        }

        private void Synchronize()
        {
            foreach (Behavior behavior in attached.ToArray())
            {
                if (!Contains(behavior))
                {
                    behavior.Detach();
                    attached.Remove(behavior);
                }
            }

            if (associatedObject == null)
            {
                return;
            }

            foreach (Behavior behavior in this)
            {
                if (!attached.Contains(behavior))
                {
                    behavior.Attach(associatedObject);
                    attached.Add(behavior);
                }
            }
        }

        protected override bool FreezeCore(bool isChecking)
        {
            return false;
        }

        protected override Freezable CreateInstanceCore()
        {
            return new BehaviorCollection();
        }
    }
}
