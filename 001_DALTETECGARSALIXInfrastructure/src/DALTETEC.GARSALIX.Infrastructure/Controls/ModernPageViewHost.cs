/*
 * Hosts page views in an items control, shows one at a time and animates each switch. CurrentView
 * may be an element itself, or any object whose ToString gives a type's full name. Such a name is
 * resolved to an element already in Items with that type name; failing that, the element is
 * created through the service locator and added hidden. Each change of CurrentView runs an exit
 * animation on the old element, and once every pending exit has finished, an entrance animation on
 * the newest target. ShowPageViewCommand compares the page indexes of the current and target views
 * to choose forward, backward or no transitions, then sets CurrentView.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DALTETEC.GARSALIX.Infrastructure.Composition;
using DALTETEC.GARSALIX.Infrastructure.Controls.Animations;
using DALTETEC.GARSALIX.Infrastructure.Logging;
using DALTETEC.GARSALIX.Infrastructure.MVVM;

namespace DALTETEC.GARSALIX.Infrastructure.Controls
{
    /// <summary>
    /// Items is the container of resolved view elements: new ones enter Hidden, the entrance step
    /// makes the target Visible, and the exit step hides the old one and removes it unless it is a
    /// page view marked KeepAlive.
    /// </summary>
    public class ModernPageViewHost : ItemsControl
    {
        #region Dependency Properties

        public static readonly DependencyProperty NavigationBarProperty =
            DependencyProperty.Register("NavigationBar", typeof(object), typeof(ModernPageViewHost),
            new UIPropertyMetadata(null));

        // Using a DependencyProperty as the backing store for CurrentView.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty CurrentViewProperty =
            DependencyProperty.Register("CurrentView", typeof(object), typeof(ModernPageViewHost),
            new UIPropertyMetadata(null, OnCurrentViewPropertyChanged));

        // Using a DependencyProperty as the backing store for CurrentViewTitle.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty CurrentPageViewTitleProperty =
            DependencyProperty.Register("CurrentPageViewTitle", typeof(string), typeof(ModernPageViewHost),
            new UIPropertyMetadata(null));

        // Using a DependencyProperty as the backing store for NextPageEntranceTransition.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty NextPageViewEntranceTransitionProperty =
            DependencyProperty.Register("NextPageViewEntranceTransition", typeof(AnimationType), typeof(ModernPageViewHost),
            new UIPropertyMetadata(AnimationType.None));

        // Using a DependencyProperty as the backing store for NextPageExitTransition.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty NextPageViewExitTransitionProperty =
            DependencyProperty.Register("NextPageViewExitTransition", typeof(AnimationType), typeof(ModernPageViewHost),
            new UIPropertyMetadata(AnimationType.None));

        /// <summary>
        /// Backward navigation (target index below current) pairs this entrance with
        /// NextPageViewExitTransition, while forward navigation pairs
        /// NextPageViewEntranceTransition with PreviousPageViewExitTransition; all four default to
        /// AnimationType.None.
        /// </summary>
        public static readonly DependencyProperty PreviousPageViewEntranceTransitionProperty =
            DependencyProperty.Register("PreviousPageViewEntranceTransition", typeof(AnimationType), typeof(ModernPageViewHost),
            new UIPropertyMetadata(AnimationType.None));

        public static readonly DependencyProperty PreviousPageViewExitTransitionProperty =
            DependencyProperty.Register("PreviousPageViewExitTransition", typeof(AnimationType), typeof(ModernPageViewHost),
            new UIPropertyMetadata(AnimationType.None));

        public static readonly DependencyProperty ShowPageViewCommandProperty =
            DependencyProperty.Register("ShowPageViewCommand", typeof(ICommand), typeof(ModernPageViewHost),
            new UIPropertyMetadata(null));

        #endregion

        #region Private fields

        /// <summary>
        /// Transitions picked by the last run of ShowPageViewCommand and used by the next switch;
        /// setting CurrentView directly reuses whatever was stored last.
        /// </summary>
        private AnimationType currentEntranceTansition;

        private AnimationType currentExitTransition;

        /// <summary>
        /// Element to show once the exits finish; every switch overwrites it, so after several
        /// quick switches only the latest target is shown.
        /// </summary>
        private FrameworkElement pendingViewElement;

        /// <summary>
        /// Number of exit transitions started but not yet completed; the entrance waits until this
        /// drops back to zero.
        /// </summary>
        private int pendingExitTransitionCount;

        #endregion 

        #region Constructors

        static ModernPageViewHost()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ModernPageViewHost), new FrameworkPropertyMetadata(typeof(ModernPageViewHost)));
        }

        public ModernPageViewHost()
        {
            ShowPageViewCommand = new Command(ShowPageViewCommandExecute, ShowPageViewCommandCanExecute);
        }

        #endregion

        #region Public Properties

        public object NavigationBar
        {
            get { return GetValue(NavigationBarProperty); }
            set { SetValue(NavigationBarProperty, value); }
        }

        public object CurrentView
        {
            get { return GetValue(CurrentViewProperty); }
            set { SetValue(CurrentViewProperty, value); }
        }

        /// <summary>
        /// Set only when an entrance transition starts: the entering page view's Title, or null for
        /// any other element.
        /// </summary>
        public object CurrentPageViewTitle
        {
            get { return GetValue(CurrentPageViewTitleProperty); }
            private set { SetValue(CurrentPageViewTitleProperty, value); }
        }

        public AnimationType NextPageViewEntranceTransition
        {
            get { return (AnimationType)GetValue(NextPageViewEntranceTransitionProperty); }
            set { SetValue(NextPageViewEntranceTransitionProperty, value); }
        }

        public AnimationType NextPageViewExitTransition
        {
            get { return (AnimationType)GetValue(NextPageViewExitTransitionProperty); }
            set { SetValue(NextPageViewExitTransitionProperty, value); }
        }

        public AnimationType PreviousPageViewEntranceTransition
        {
            get { return (AnimationType)GetValue(PreviousPageViewEntranceTransitionProperty); }
            set { SetValue(PreviousPageViewEntranceTransitionProperty, value); }
        }

        public AnimationType PreviousPageViewExitTransition
        {
            get { return (AnimationType)GetValue(PreviousPageViewExitTransitionProperty); }
            set { SetValue(PreviousPageViewExitTransitionProperty, value); }
        }

        public ICommand ShowPageViewCommand
        {
            get { return GetValue(ShowPageViewCommandProperty) as ICommand; }
            private set { SetValue(ShowPageViewCommandProperty, value); }
        }

        #endregion

        #region Protected Methods

        /// <summary>
        /// The old value is only looked up, never created, while the new one is created through the
        /// service locator if no matching element is in Items yet.
        /// </summary>
        internal void OnCurrentViewChanged(object oldValue, object newValue)
        {
            var oldView = GetViewElement(oldValue);
            var newView = GetViewElement(newValue, true);

            SwitchView(oldView, newView);

            return;
        }

        #endregion

        #region Private Methods

        private static void OnCurrentViewPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if (sender != null && sender is ModernPageViewHost)
            {
                (sender as ModernPageViewHost).OnCurrentViewChanged(e.OldValue, e.NewValue);
            }
        }

        /// <summary>
        /// Resolves a view value to an element: an element is returned as is, null stays null, and
        /// anything else is treated by its ToString text as a type full name. Example: the string
        /// "A.B.HomeView" first matches an item in Items whose type is A.B.HomeView; if none exists
        /// and initializeWhenMissing is true, the locator is asked for an instance keyed
        /// "A.B.HomeView".
        /// </summary>
        private FrameworkElement GetViewElement(object view, bool initializeWhenMissing = false)
        {
            FrameworkElement viewElement = view as FrameworkElement;

            // look the view up in the container by its name
            if (viewElement == null && view != null)
            {
                var viewName = view.ToString();

                viewElement = GetViewElementFromContainer(viewName);

                // if not in the container, create it through the service locator
                if (viewElement == null)
                {
                    if (initializeWhenMissing)
                    {
                        try
                        {
                            // A located instance that is not a FrameworkElement becomes null here,
                            // and AddViewElementToContainer then ignores it.
                            viewElement = ServiceLocator.Current.GetInstance<object>(viewName) as FrameworkElement;
                            AddViewElementToContainer(viewElement);
                        }
                        catch (Exception exp)
                        {                 
                            // A locator failure is logged, not rethrown; viewElement then stays
                            // null, so the switch proceeds with no entering view.
                            Logger.Current.Log(exp, Priority.Medium);
                        }
                    }
                }
            }

            return viewElement;
        }

        private FrameworkElement GetViewElementFromContainer(string viewName)
        {
            FrameworkElement viewElement = null;
            int index;

            // Linear scan in which the first item whose runtime type full name equals the name
            // wins, so a second item of the same type is never returned here.
            for (index = 0; index < Items.Count; ++index)
            {
                object current = Items[index];
                if (((current != null) && current.GetType().FullName.Equals(viewName)))
                {
                    viewElement = current as FrameworkElement;
                    break;
                }
            }

            return viewElement;
        }

        private void AddViewElementToContainer(FrameworkElement viewElement)
        {
            if (viewElement != null && !Items.Contains(viewElement))
            {
                // New elements start Hidden so they don't appear before their entrance transition
                // makes them Visible.
                viewElement.Visibility = Visibility.Hidden;
                Items.Add(viewElement);
            }
        }

        private void RemoveViewElementFromContainer(FrameworkElement viewElement)
        {
            if (viewElement != null && Items.Contains(viewElement))
            {
                Items.Remove(viewElement);
            }
        }

        /// <summary>
        /// Walks Items from the end so that removing an item never shifts the indexes still to be
        /// visited; IModernView items with KeepAlive stay but are Collapsed, and all others are
        /// removed.
        /// </summary>
        private void RemoveItemsFromContainer()
        {
            for (int i = Items.Count - 1; i > -1; i--)
            {
                var item = Items[i];

                if (item is IModernView && (item as IModernView).KeepAlive)
                {
                    FrameworkElement viewElement = item as FrameworkElement;

                    if (viewElement != null)
                        viewElement.Visibility = Visibility.Collapsed;
                }
                else
                {
                    Items.Remove(item);
                }
            }
        }

        /// <summary>
        /// The counter is raised before the exit starts because the exit may complete synchronously
        /// (no old view or no animation), in which case the entrance runs inside this call.
        /// Example: switching A to B, then B to C while A is still animating out, raises the count
        /// to 2 with C pending; when both exits have completed the count is back at 0 and only C
        /// enters.
        /// </summary>
        private void SwitchView(FrameworkElement oldView, FrameworkElement newView)
        {
            pendingViewElement = newView;
            pendingExitTransitionCount++;
            StartExitTransition(oldView);
        }

        private void StartEntranceTransition(FrameworkElement viewElement)
        {
            if (viewElement != null)
            {
                // CreateAnimation may return null, in which case the element just becomes Visible
                // without animation.
                Animation entranceAnimation = AnimationManager.Current.CreateAnimation(currentEntranceTansition, AnimationPriority.Medium, viewElement);

                if (entranceAnimation != null)
                {
                    entranceAnimation.Play();
                }

                viewElement.Visibility = Visibility.Visible;
            }

            // A null element falls into the else branch, clearing the title.
            if (viewElement is IModernPageView)
            {
                CurrentPageViewTitle = (viewElement as IModernPageView).Title;
            }
            else
            {
                CurrentPageViewTitle = null;
            }
        }

        private void StartExitTransition(FrameworkElement viewElement)
        {
            if (viewElement != null)
            {
                Animation exitAnimation = AnimationManager.Current.CreateAnimation(currentExitTransition, AnimationPriority.Medium, viewElement);

                if (exitAnimation != null)
                {
                    // Subscribing before Play ensures the completion is caught; the handler
                    // unsubscribes itself.
                    exitAnimation.OnCompleted += OnExitTransitionAnimationCompleted;
                    exitAnimation.Play();
                }
                else
                {
                    // Without an exit animation the exit completes synchronously, so the pending
                    // counter still goes down.
                    this.OnExitTransitionCompleted(viewElement);
                }
            }
            else
            {
                this.OnExitTransitionCompleted(viewElement);
            }
        }

        private void OnExitTransitionCompleted(FrameworkElement viewElement)
        {
            if (viewElement != null)
            {
                viewElement.Visibility = Visibility.Hidden;
                // Page views marked KeepAlive stay in Items, hidden, so a later request by type
                // name finds them again instead of creating a new instance.
                if (!(viewElement is IModernPageView && (viewElement as IModernPageView).KeepAlive == true))
                {
                    RemoveViewElementFromContainer(viewElement);
                }
            }

            // Wait until the last exit transition has completed before showing the pending view
            pendingExitTransitionCount--;
            // An older exit finished while a newer one is still running; that newer completion
            // will show the pending view.
            if (pendingExitTransitionCount > 0)
            {
                return;
            }

            StartEntranceTransition(pendingViewElement);
            pendingViewElement = null;
        }

        #endregion

        #region Command Handler

        /// <summary>
        /// Only a null parameter disables the command.
        /// </summary>
        bool ShowPageViewCommandCanExecute(object param)
        {
            return param != null;
        }

        void ShowPageViewCommandExecute(object param)
        {
            // A value of -1 marks an unknown index, used when the current or target view is
            // missing or is not a page view.
            int currentIndex = -1;
            int targetIndex = -1;

            if (CurrentView != null)
            {
                var currentViewElement = GetViewElement(CurrentView) as IModernPageView;

                if (currentViewElement != null)
                {
                    currentIndex = currentViewElement.Index;
                }
            }

            // Resolving the target here, with creation, puts it in Items, so the later CurrentView
            // change finds it without another locator call.
            var targetViewElement = this.GetViewElement(param, true);

            if (targetViewElement != null)
            {
                var targetPageView = targetViewElement as IModernPageView;

                if (targetPageView != null)
                {
                    targetIndex = targetPageView.Index;
                }
            }

            // Example: current index 2 with target 0 is backward and uses the previous-entrance
            // and next-exit transitions; 1 to 3 is forward and uses next-entrance and
            // previous-exit; equal indexes or any -1 give no animation.
            if (currentIndex == targetIndex || currentIndex < 0 || targetIndex < 0)
            {
                currentEntranceTansition = AnimationType.None;
                currentExitTransition = AnimationType.None;
            }
            else if (currentIndex > targetIndex)
            {
                currentEntranceTansition = PreviousPageViewEntranceTransition;
                currentExitTransition = NextPageViewExitTransition;
            }
            else if (currentIndex < targetIndex)
            {
                currentEntranceTansition = NextPageViewEntranceTransition;
                currentExitTransition = PreviousPageViewExitTransition;
            }

            // Assigning CurrentView fires OnCurrentViewPropertyChanged, which performs the switch
            // with the transitions just stored; assigning a value equal to the current one raises
            // no change, so nothing switches.
            CurrentView = param;
        }
        #endregion

        #region Event Handlers

        /// <summary>
        /// Removes itself from Loaded and attaches the Unloaded handler, which in turn removes
        /// itself; neither handler touches views or transitions.
        /// </summary>
        void ModernPageViewHost_Loaded(object sender, RoutedEventArgs e)
        {
            Loaded -= new RoutedEventHandler(ModernPageViewHost_Loaded);
            Unloaded += new RoutedEventHandler(ModernPageViewHost_Unloaded);
        }

        void ModernPageViewHost_Unloaded(object sender, RoutedEventArgs e)
        {
            Unloaded -= new RoutedEventHandler(ModernPageViewHost_Unloaded);
        }

        #endregion

        #region Animation Event Handlers

        /// <summary>
        /// The sender is the exit Animation, and its TargetElement is the exiting view; if the
        /// sender is not an Animation, null is forwarded, which still counts down the pending
        /// exits.
        /// </summary>
        void OnExitTransitionAnimationCompleted(object sender, EventArgs e)
        {
            FrameworkElement currentViewElement = null;
            Animation exiTransitionAnimation = sender as Animation;

            if (exiTransitionAnimation != null)
            {
                currentViewElement = exiTransitionAnimation.TargetElement;
                exiTransitionAnimation.OnCompleted -= OnExitTransitionAnimationCompleted;
            }

            OnExitTransitionCompleted(currentViewElement);
        }

        #endregion
    }
}
