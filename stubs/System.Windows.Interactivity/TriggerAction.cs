// Stand-in for System.Windows.Interactivity.TriggerAction (Microsoft Expression Blend SDK for WPF): what a trigger does.
namespace System.Windows.Interactivity
{
    /// <summary>
    /// An action that a trigger invokes.
    /// </summary>
    public abstract class TriggerAction : Freezable
    {
        protected internal abstract void Invoke(object parameter);
    }
}
