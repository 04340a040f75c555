// Stand-in for System.Windows.Interactivity.Interaction (Microsoft Expression Blend SDK for WPF): the attached
// Behaviors and Triggers collections used in XAML as <i:Interaction.Behaviors> and <i:Interaction.Triggers>.
namespace System.Windows.Interactivity
{
    /// <summary>
    /// Holds the attached behavior and trigger collections of an element.
    /// </summary>
    public static class Interaction
    {
        // Registered under another name so that XAML always goes through GetBehaviors, which creates the collection.
        private static readonly DependencyProperty BehaviorsProperty =
            DependencyProperty.RegisterAttached("ShadowBehaviors", typeof(BehaviorCollection), typeof(Interaction), new FrameworkPropertyMetadata(null, OnBehaviorsChanged));

        private static readonly DependencyProperty TriggersProperty =
            DependencyProperty.RegisterAttached("ShadowTriggers", typeof(BehaviorCollection), typeof(Interaction), new FrameworkPropertyMetadata(null, OnBehaviorsChanged));

        /// <summary>
        /// Gets the behaviors of the given element, creating the collection on first use.
        /// </summary>
        public static BehaviorCollection GetBehaviors(DependencyObject obj)
        {
            return GetCollection(obj, BehaviorsProperty);
        }

        /// <summary>
        /// Gets the triggers of the given element, creating the collection on first use.
        /// </summary>
        public static BehaviorCollection GetTriggers(DependencyObject obj)
        {
            return GetCollection(obj, TriggersProperty);
        }

        private static BehaviorCollection GetCollection(DependencyObject obj, DependencyProperty property)
        {
            BehaviorCollection behaviors = (BehaviorCollection)obj.GetValue(property);

            if (behaviors == null)
            {
                behaviors = new BehaviorCollection();
                obj.SetValue(property, behaviors);
            }

            return behaviors;
        }

        private static void OnBehaviorsChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            BehaviorCollection oldBehaviors = (BehaviorCollection)args.OldValue;
            BehaviorCollection newBehaviors = (BehaviorCollection)args.NewValue;

            if (oldBehaviors != null)
            {
                oldBehaviors.Detach();
            }

            if (newBehaviors != null)
            {
                newBehaviors.Attach(obj);
            }
        }
    }
}
