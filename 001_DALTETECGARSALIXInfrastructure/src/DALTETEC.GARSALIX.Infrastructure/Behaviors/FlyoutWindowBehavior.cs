/*
 * Attaches to any FrameworkElement and adds nothing of its own: the attach and detach steps only
 * run the base Behavior's handling.
 */
namespace DALTETEC.GARSALIX.Infrastructure.Behaviors

{
    using System.Windows;
    using System.Windows.Interactivity;
   

    public class FlyoutWindowBehavior : Behavior<FrameworkElement>
    {
        #region Methods

        protected override void OnAttached()
        {
            base.OnAttached();

        }

        protected override void OnDetaching()
        {
            base.OnDetaching();

        }

        #endregion
    }
}
