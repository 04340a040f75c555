using System;
using System.Windows;
using System.Windows.Media.Animation;

namespace DALTETEC.GARSALIX.Infrastructure.Controls.Animations.Fade
{
    /// <summary>
    /// Base class of the animations that fade an element from one opacity to another.
    /// </summary>
    public class FadeAnimationBase : Animation
    {
        /// <summary>
        /// Identifies the FromOpacity dependency property.
        /// </summary>
        public static readonly DependencyProperty FromOpacityProperty =
            DependencyProperty.Register("FromOpacity", typeof(double), typeof(FadeAnimationBase), new UIPropertyMetadata(0.0));

        /// <summary>
        /// Identifies the ToOpacity dependency property.
        /// </summary>
        public static readonly DependencyProperty ToOpacityProperty =
            DependencyProperty.Register("ToOpacity", typeof(double), typeof(FadeAnimationBase), new UIPropertyMetadata(1.0));

        private Storyboard storyboard;

        /// <summary>
        /// Gets or sets the opacity the animation starts from.
        /// </summary>
        public double FromOpacity
        {
            get { return (double)GetValue(FromOpacityProperty); }
            set { SetValue(FromOpacityProperty, value); }
        }

        /// <summary>
        /// Gets or sets the opacity the animation ends with.
        /// </summary>
        public double ToOpacity
        {
            get { return (double)GetValue(ToOpacityProperty); }
            set { SetValue(ToOpacityProperty, value); }
        }

        /// <summary>
        /// Plays the fade on the <see cref="Animation.TargetElement"/>.
        /// </summary>
        public override void Play()
        {
            // One storyboard is reused. The previous run is stopped and its animation removed so
            // the new fade starts from FromOpacity.
            if (storyboard != null)
            {
                storyboard.Stop(TargetElement);
                storyboard.Children.Clear();
            }
            else
            {
                storyboard = new Storyboard();
            }

            // HoldEnd keeps ToOpacity after the fade ends. The element's own Opacity value stays
            // unchanged underneath.
            var opacityAnimation = new DoubleAnimation()
            {
                Duration = GetDuration(),
                EasingFunction = EasingFunction,
                From = FromOpacity,
                To = ToOpacity,
                FillBehavior = FillBehavior.HoldEnd
            };
            Storyboard.SetTarget(opacityAnimation, TargetElement);
            Storyboard.SetTargetProperty(opacityAnimation, new PropertyPath(UIElement.OpacityProperty));
            storyboard.Children.Add(opacityAnimation);
            Storyboard.SetDesiredFrameRate(storyboard, GetDesiredFramerate());

            // Removing the handler first means repeated Play calls never attach it twice and run
            // the completed actions twice.
            storyboard.Completed -= OnStoryboardCompleted;
            storyboard.Completed += OnStoryboardCompleted;
            // The storyboard is begun as controllable, which lets the next Play stop it on
            // TargetElement.
            storyboard.Begin(TargetElement, HandoffBehavior.Compose, true);
        }

        private void OnStoryboardCompleted(object sender, EventArgs e)
        {
            // The handler detaches itself, so the completed actions run once for each Play.
            storyboard.Completed -= OnStoryboardCompleted;
            ExecuteOnCompletedActions();
        }
    }
}
