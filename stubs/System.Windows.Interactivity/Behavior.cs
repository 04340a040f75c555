// Stand-in for System.Windows.Interactivity.Behavior (Microsoft Expression Blend SDK for WPF): a piece of reusable
// interaction logic that is attached to one element through Interaction.Behaviors.
using System;
using System.Globalization;

namespace System.Windows.Interactivity
{
    /// <summary>
    /// Base class of the behaviors: attaches to one <see cref="DependencyObject"/> of a given type.
    /// </summary>
    public abstract class Behavior : Freezable
    {
        private readonly Type associatedType;
        private DependencyObject associatedObject;

        internal Behavior(Type associatedType)
        {
            this.associatedType = associatedType;
        }

        /// <summary>
        /// Gets the object the behavior is attached to.
        /// </summary>
        protected DependencyObject AssociatedObject
        {
            get
            {
                ReadPreamble();
                return associatedObject;
            }
        }

        /// <summary>
        /// Attaches the behavior to the given object.
        /// </summary>
        public void Attach(DependencyObject dependencyObject)
        {
            if (ReferenceEquals(dependencyObject, associatedObject))
            {
                return;
            }

            if (associatedObject != null)
            {
                throw new InvalidOperationException("The behavior is already attached to another object.");
            }

            if (dependencyObject != null && !associatedType.IsInstanceOfType(dependencyObject))
            {
                throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture,
                    "{0} cannot be attached to {1}; it needs a {2}.", GetType().Name, dependencyObject.GetType().Name, associatedType.Name));
            }

            WritePreamble();
            associatedObject = dependencyObject;
            WritePostscript();

            if (dependencyObject != null)
            {
                OnAttached();
            }
        }

        /// <summary>
        /// Detaches the behavior from its object.
        /// </summary>
        public void Detach()
        {
            if (associatedObject == null)
            {
                return;
            }

            OnDetaching();

            WritePreamble();
            associatedObject = null;
            WritePostscript();
        }

        /// <summary>
        /// Called after the behavior has been attached.
        /// </summary>
        protected virtual void OnAttached()
        {
        }

        /// <summary>
        /// Called before the behavior is detached.
        /// </summary>
        protected virtual void OnDetaching()
        {
        }

        /// <summary>
        /// A behavior holds event subscriptions and is never frozen.
        /// </summary>
        protected override bool FreezeCore(bool isChecking)
        {
            return false;
        }

        protected override Freezable CreateInstanceCore()
        {
            return (Freezable)Activator.CreateInstance(GetType());
        }
    }

    /// <summary>
    /// A behavior that attaches to an object of type <typeparamref name="T"/>.
    /// </summary>
    public abstract class Behavior<T> : Behavior where T : DependencyObject
    {
        protected Behavior()
            : base(typeof(T))
        {
        }

        /// <summary>
        /// Gets the object the behavior is attached to.
        /// </summary>
        protected new T AssociatedObject
        {
            get { return (T)base.AssociatedObject; }
        }
    }
}
