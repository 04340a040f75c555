using System;
using System.Windows;
using System.Windows.Interactivity;
using System.Windows.Media.Animation;

namespace DALTETEC.GARSALIX.Infrastructure.Behaviors
{
    /// <summary>
    /// Shows a progress window gently: the window body fades in once the window is loaded.
    /// </summary>
    public class ShowProgressWindowBehavior : Behavior<Window>
    {
        public static readonly DependencyProperty WindowBodyProperty = DependencyProperty.Register("WindowBody", typeof(UIElement), typeof(ShowProgressWindowBehavior), new PropertyMetadata(null));

        /// <summary>Gets or sets the element that holds the window's content.</summary>
        public UIElement WindowBody
        {
            get { return (UIElement)GetValue(WindowBodyProperty); }
            set { SetValue(WindowBodyProperty, value); }
        }

        protected override void OnAttached()
        {
            base.OnAttached();
            this.AssociatedObject.Loaded += this.Window_Loaded;
        }

        protected override void OnDetaching()
        {
            this.AssociatedObject.Loaded -= this.Window_Loaded;
            base.OnDetaching();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (this.WindowBody != null)
            {
                this.WindowBody.BeginAnimation(UIElement.OpacityProperty, new DoubleAnimation(0, 1, new Duration(TimeSpan.FromMilliseconds(300))));
            }
        }
    }
}
