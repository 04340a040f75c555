using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using DALTETEC.GARSALIX.Infrastructure.Composition;
using DALTETEC.GARSALIX.Infrastructure.Controls.Animations;
using DALTETEC.GARSALIX.Infrastructure.Logging;

namespace DALTETEC.GARSALIX.Infrastructure.Controls
{
    /// <summary>
    /// Modern view host control.
    /// </summary>
    public class ModernViewHost : ItemsControl
    {
        /// <summary>
        /// Identifies the CurrentView dependencyProperty.
        /// </summary>
        public static readonly DependencyProperty CurrentViewProperty =
            DependencyProperty.Register("CurrentView", typeof(object), typeof(ModernViewHost), new UIPropertyMetadata(null, OnCurrentViewPropertyChanged));

        /// <summary>
        /// Identifies the EntranceTransition dependencyProperty.
        /// </summary>
        public static readonly DependencyProperty EntranceTransitionProperty =
            DependencyProperty.Register("EntranceTransition", typeof(AnimationType), typeof(ModernViewHost), new UIPropertyMetadata(AnimationType.None));

        /// <summary>
        /// Identifies the ExitTransition dependencyProperty.
        /// </summary>
        public static readonly DependencyProperty ExitTransitionProperty =
            DependencyProperty.Register("ExitTransition", typeof(AnimationType), typeof(ModernViewHost), new UIPropertyMetadata(AnimationType.None));

        /// <summary>
        /// The view to show once every started exit transition has finished. Only the most recent
        /// switch's view is kept.
        /// </summary>
        private FrameworkElement pendingViewElement;

        /// <summary>
        /// Counts exit transitions that have started but not finished. The entrance transition
        /// waits until this reaches 0.
        /// </summary>
        private int pendingExitTransitionCount;

        /// <summary>
        /// Initializes the <see cref="ModernViewHost"/> class.
        /// </summary>
        static ModernViewHost()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ModernViewHost), new FrameworkPropertyMetadata(typeof(ModernViewHost)));
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ModernViewHost"/> class.
        /// </summary>
        public ModernViewHost()
        {
            Loaded += ModernViewHost_Loaded;
        }

        /// <summary>
        /// Gets or sets the current view.
        /// </summary>
        public object CurrentView
        {
            get { return GetValue(CurrentViewProperty); }
            set { SetValue(CurrentViewProperty, value); }
        }

        /// <summary>
        /// Gets or sets the entrance transition.
        /// </summary>
        public AnimationType EntranceTransition
        {
            get { return (AnimationType)GetValue(EntranceTransitionProperty); }
            set { SetValue(EntranceTransitionProperty, value); }
        }

        /// <summary>
        /// Gets or sets the exit transition.
        /// </summary>
        public AnimationType ExitTransition
        {
            get { return (AnimationType)GetValue(ExitTransitionProperty); }
            set { SetValue(ExitTransitionProperty, value); }
        }

        /// <summary>
        /// Called when the current view value has changed.
        /// </summary>
        /// <param name="oldValue">Old value of the <see cref="ModernViewHost.CurrentView"/> property.</param>
        /// <param name="newValue">New value of the <see cref="ModernViewHost.CurrentView"/> property.</param>
        internal void OnCurrentViewChanged(object oldValue, object newValue)
        {
            FrameworkElement oldElement = GetViewElement(oldValue);
            // Only the new view may be created on demand; looking up the old view never
            // instantiates anything.
            FrameworkElement newElement = GetViewElement(newValue, true);

            // Switch the views
            SwitchView(oldElement, newElement);
        }

        /// <summary>
        /// Called when the value of the <see cref="ModernViewHost.CurrentView"/> property has changed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The instance containing the event data.</param>
        private static void OnCurrentViewPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if (sender != null && sender is ModernViewHost)
            {
                ((ModernViewHost)sender).OnCurrentViewChanged(e.OldValue, e.NewValue);
            }
        }

        /// <summary>
        /// Gets the view element that corresponds to the given view object.
        /// </summary>
        /// <param name="view">the view object.</param>
        /// <param name="initializeWhenMissing">When set to <c>true</c> this method creates and returns
        /// a new instance of the view object if no view element was found (yet).</param>
        /// <returns>The view element that corresponds to the given view object.</returns>
        private FrameworkElement GetViewElement(object view, bool initializeWhenMissing = false)
        {
            // If the view is a framework element, then the GetViewElement returns the view as it is.
            FrameworkElement viewElement = view as FrameworkElement;

            // A null view yields null. A view that is not an element is matched by its ToString,
            // first against items in the host and then through the ServiceLocator.
            if (viewElement == null && view != null)
            {
                // the current view is not a framework element. Try to locate the corresponding view element
                // via a view name match
                string viewName = view.ToString();

                // try the view element within the ModernViewHost
                viewElement = GetViewElementFromContainer(viewName);
                if (viewElement == null)
                {
                    if (initializeWhenMissing)
                    {
                        try
                        {
                            // the view element was not found via the view name.
                            // Let's try to create a view instance and return that instance.
                            viewElement = ServiceLocator.Current.GetInstance<object>(viewName) as FrameworkElement;
                        }
                        catch (Exception tex)
                        {
                            // If creation fails, the error is logged and null is returned. The old
                            // view is still hidden and no new view is shown.
                            Logger.Current.Log(tex, Priority.Medium);
                        }
                    }
                }
            }

            return viewElement;
        }

        /// <summary>
        /// Gets the view element with the specified view name.
        /// </summary>
        /// <param name="viewName">the name of the view element.</param>
        /// <returns>the view element with the specified view name.</returns>
        private FrameworkElement GetViewElementFromContainer(string viewName)
        {
            FrameworkElement viewElement = null;

            for (int i = 0; i < Items.Count; i++)
            {
                object item = Items[i];

                if (item != null)
                {
                    // NOTE: Only compares the class name!
                    // We don't want to have and depend on a custom framework interface.
                    if (item.GetType().FullName.Equals(viewName))
                    {
                        viewElement = item as FrameworkElement;
                        break;
                    }
                }
            }

            return viewElement;
        }

        private void RemoveItemsFromContainer()
        {
            // The loop runs backwards because items are removed inside it.
            for (int i = Items.Count - 1; i > -1; i--)
            {
                object item = Items[i];
                // KeepAlive views stay in Items, only hidden, so a later lookup by name finds the
                // same instance again.
                if (item is IModernView && ((IModernView)item).KeepAlive)
                {
                    FrameworkElement element = item as FrameworkElement;
                    if (element != null)
                    {
                        element.Visibility = Visibility.Hidden;
                    }
                }
                else
                {
                    Items.Remove(item);
                }
            }
        }

        #region Transitions

        private void SwitchView(FrameworkElement oldView, FrameworkElement newView)
        {
            // Keep a reference to the new view element so we can use it later
            // once the transition is finished.
            this.pendingViewElement = newView;
            // Example: two switches during one exit animation give a count of 2. The first
            // completion drops it to 1 and returns; the second one shows the latest pending view.
            this.pendingExitTransitionCount++;

            // Hide or remove the old view element
            StartExitTransition(oldView);
        }

        /// <summary>
        /// Starts the entrance transition.
        /// </summary>
        /// <param name="viewElement">the view element.</param>
        private void StartEntranceTransition(FrameworkElement viewElement)
        {
            if (viewElement != null)
            {
                // Add the view as child to the ModernViewHost, when the
                // viewElement does not have a parent.
                if (viewElement.Parent == null)
                {
                    // Make it invisible first. Allows the layout to be updated
                    viewElement.Visibility = Visibility.Collapsed;
                    Items.Add(viewElement);
                    viewElement.UpdateLayout();
                }

                // Make the new view element visible
                viewElement.Visibility = Visibility.Visible;

                // We chose low priority here. The user wants to switch tabs (for instance), we
                // don't want to prevent that just to show animation.
                Animation animation = AnimationManager.Current.CreateAnimation(EntranceTransition, AnimationPriority.Low, viewElement);

                if (animation != null)
                {
                    // Show the new view element with an animation
                    animation.Play();
                }
            }
        }

        /// <summary>
        /// Starts the exit transition.
        /// </summary>
        /// <param name="viewElement">the view element.</param>
        private void StartExitTransition(FrameworkElement viewElement)
        {
            if (viewElement != null)
            {
                // We chose low priority here. The user wants to switch tabs (for instance), we
                // don't want to prevent that just to show animation.
                Animation animation = AnimationManager.Current.CreateAnimation(ExitTransition, AnimationPriority.Low, viewElement);

                if (animation != null)
                {
                    // Hide the old view element with an animation
                    animation.OnCompleted += OnExitTransitionAnimationCompleted;
                    animation.Play();
                }
                else
                {
                    // no exit animation applied, still we need to continue in order
                    // to show the new view.
                    OnExitTransitionCompleted(viewElement);
                }
            }
            else
            {
                // no exit animation applied, still we need to continue in order
                // to show the new view.
                OnExitTransitionCompleted(viewElement);
            }
        }

        /// <summary>
        /// Called when the current exit transition completed.
        /// </summary>
        /// <param name="viewElement">the view element.</param>
        private void OnExitTransitionCompleted(FrameworkElement viewElement)
        {
            if (viewElement != null)
            {
                // Hide the old view element
                viewElement.Visibility = Visibility.Collapsed;
            }

            // Wait until the last exit transition has completed before showing the pending view
            this.pendingExitTransitionCount--;
            if (this.pendingExitTransitionCount > 0)
            {
                return;
            }

            // Views that are not kept alive leave the host, so that a view shown again is loaded again
            RemoveItemsFromContainer();

            // Start the entrance transition for the new view element
            StartEntranceTransition(pendingViewElement);

            // Done with the pending view element
            this.pendingViewElement = null;
        }

        #endregion

        #region UI event handlers

        /// <summary>
        /// Called after the ModernViewHost control has been loaded.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">instance containing the event data.</param>
        private void ModernViewHost_Loaded(object sender, RoutedEventArgs e)
        {
            // Each handler detaches itself, so each runs at most once per instance.
            Loaded -= ModernViewHost_Loaded;

            Unloaded += ModernViewHost_Unloaded;
        }

        /// <summary>
        /// Called after the ModernViewHost control has been unloaded.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">instance containing the event data.</param>
        private void ModernViewHost_Unloaded(object sender, RoutedEventArgs e)
        {
            Unloaded -= ModernViewHost_Unloaded;
        }

        /// <summary>
        /// Called when the exit transition animation has completed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">instance containing the event data.</param>
        private void OnExitTransitionAnimationCompleted(object sender, EventArgs e)
        {
            FrameworkElement oldViewElement = null;

            Animation animation = sender as Animation;
            if (animation != null)
            {
                // TargetElement is the old view to hide. If the sender is not an Animation, null
                // is passed on, but the transition is still counted as finished.
                oldViewElement = animation.TargetElement;

                animation.OnCompleted -= OnExitTransitionAnimationCompleted;
            }

            OnExitTransitionCompleted(oldViewElement);
        }

        #endregion
    }
}
