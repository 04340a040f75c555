// Stand-in for System.Windows.Interactivity.EventTrigger (Microsoft Expression Blend SDK for WPF): used in XAML as
// <i:Interaction.Triggers><i:EventTrigger EventName="Loaded"> with its actions; the add-in also creates one at start
// to have the assembly loaded early.
using System.Reflection;
using System.Windows.Markup;

namespace System.Windows.Interactivity
{
    /// <summary>
    /// A trigger that invokes its actions when the named event of its element is raised.
    /// </summary>
    [ContentProperty("Actions")]
    public class EventTrigger : Behavior<DependencyObject>
    {
        private static readonly DependencyPropertyKey ActionsPropertyKey =
            DependencyProperty.RegisterReadOnly("Actions", typeof(FreezableCollection<TriggerAction>), typeof(EventTrigger), new FrameworkPropertyMetadata(null));

        private Delegate handler;

        public EventTrigger()
        {
            SetValue(ActionsPropertyKey, new FreezableCollection<TriggerAction>());
        }

        /// <summary>
        /// Gets or sets the name of the event that fires the trigger.
        /// </summary>
        public string EventName { get; set; }

        /// <summary>
        /// Gets the actions invoked when the event is raised.
        /// </summary>
        public FreezableCollection<TriggerAction> Actions
        {
            get { return (FreezableCollection<TriggerAction>)GetValue(ActionsPropertyKey.DependencyProperty); }
        }

        protected override void OnAttached()
        {
            EventInfo eventInfo = AssociatedObject.GetType().GetEvent(EventName);
            handler = Delegate.CreateDelegate(eventInfo.EventHandlerType, this, typeof(EventTrigger).GetMethod("OnEvent", BindingFlags.Instance | BindingFlags.NonPublic));
            eventInfo.AddEventHandler(AssociatedObject, handler);
        }

        protected override void OnDetaching()
        {
            AssociatedObject.GetType().GetEvent(EventName).RemoveEventHandler(AssociatedObject, handler);
        }

        private void OnEvent(object sender, EventArgs e)
        {
            foreach (TriggerAction action in Actions)
            {
                action.Invoke(e);
            }
        }

        protected override Freezable CreateInstanceCore()
        {
            return new EventTrigger();
        }
    }
}
