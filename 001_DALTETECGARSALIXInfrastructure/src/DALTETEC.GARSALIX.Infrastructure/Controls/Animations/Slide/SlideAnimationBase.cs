/*
 * Slides the target element along a translate transform from FromPoint to ToPoint while fading its
 * opacity from FromOpacity to ToOpacity. Play reuses one storyboard: it resets any earlier run,
 * rebuilds three DoubleAnimations (X, Y, opacity) and begins it on TargetElement. Duration,
 * easing, frame rate and whether the render or layout transform is animated come from the
 * Animation base members. When the storyboard completes, the handler unhooks itself and runs the
 * base completion actions. Subclasses only set the property values.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;

using DALTETEC.GARSALIX.Infrastructure.Controls.Animations;

namespace DALTETEC.GARSALIX.Infrastructure.Controls.Animations.Slide
{
    public class SlideAnimationBase : Animation
    {
        /// <summary>
        /// Created on the first Play and reused on every replay.
        /// </summary>
        private Storyboard storyboard = default(Storyboard);

        public SlideAnimationBase()
        {

        }

        /// <summary>
        /// All four properties default to no movement and full opacity, so an unconfigured instance
        /// animates nothing visible.
        /// </summary>
        public static readonly DependencyProperty FromPointProperty =
            DependencyProperty.Register("FromPoint", typeof(Point), typeof(SlideAnimationBase), new UIPropertyMetadata(new Point()));
        public Point FromPoint
        {
            get { return (Point)GetValue(FromPointProperty); }
            set { SetValue(FromPointProperty, value); }
        }

        public static readonly DependencyProperty ToPointProperty =
            DependencyProperty.Register("ToPoint", typeof(Point), typeof(SlideAnimationBase), new UIPropertyMetadata(new Point()));
        public Point ToPoint
        {
            get { return (Point)GetValue(ToPointProperty); }
            set { SetValue(ToPointProperty, value); }
        }

        public static readonly DependencyProperty FromOpacityProperty =
            DependencyProperty.Register("FromOpacity", typeof(double), typeof(SlideAnimationBase), new UIPropertyMetadata(1.0));
        public double FromOpacity
        {
            get { return (double)GetValue(FromOpacityProperty); }
            set { SetValue(FromOpacityProperty, value); }
        }

        public static readonly DependencyProperty ToOpacityProperty =
           DependencyProperty.Register("ToOpacity", typeof(double), typeof(SlideAnimationBase), new UIPropertyMetadata(1.0));
        public double ToOpacity
        {
            get { return (double)GetValue(ToOpacityProperty); }
            set { SetValue(ToOpacityProperty, value); }
        }

        public override void Play()
        {
            EnsureStoryboard();
            CreateAnimations();

            // Detaching before attaching keeps a single Completed handler however many times Play
            // runs.
            storyboard.Completed -= storyboard_Completed;
            storyboard.Completed += new EventHandler(storyboard_Completed);
            // Compose hands off from values already animating, and the controllable flag allows
            // the later SkipToFill and Stop calls on this target.
            storyboard.Begin(this.TargetElement, HandoffBehavior.Compose, true);
        }

        private void storyboard_Completed(object sender, EventArgs e)
        {
            this.storyboard.Completed -= storyboard_Completed;
            ExecuteOnCompletedActions();
        }

        private void EnsureStoryboard(bool resetExisting = true)
        {
            if (storyboard != null)
            {
                if (resetExisting)
                {
                    // A run still in progress is jumped to its end values and stopped, and the
                    // children are cleared so CreateAnimations does not pile up duplicate
                    // animations on replay.
                    storyboard.SkipToFill(this.TargetElement);
                    storyboard.Stop(this.TargetElement);
                    storyboard.Children.Clear();
                }
            }
            else
            {
                storyboard = new Storyboard();
            }
        }

        private void CreateAnimations()
        {
            // Runs before the animations are built, because the property paths below address a
            // TranslateTransform under the transform selected by the same TransformType.
            AnimationHelper.FindOrCreateTranslateTransform(TargetElement, this.TransformType);

            var duration = GetDuration();

            var translateXPath = CreateTranslateXPropertyPath();
            // HoldEnd keeps the final X after the storyboard completes, so the element stays at
            // ToPoint; the Y and opacity animations hold their ends the same way.
            var translateXAnimation = new DoubleAnimation()
            {
                Duration = duration,
                EasingFunction = this.EasingFunction,
                From = this.FromPoint.X,
                To = this.ToPoint.X,
                FillBehavior = FillBehavior.HoldEnd
            };
            Storyboard.SetTarget(translateXAnimation, this.TargetElement);
            Storyboard.SetTargetProperty(translateXAnimation, translateXPath);
            storyboard.Children.Add(translateXAnimation);

            var translateYPath = CreateTranslateYPropertyPath();
            var translateYAnimation = new DoubleAnimation()
            {
                Duration = duration,
                EasingFunction = this.EasingFunction,
                From = this.FromPoint.Y,
                To = this.ToPoint.Y,
                FillBehavior = FillBehavior.HoldEnd
            };
            Storyboard.SetTarget(translateYAnimation, this.TargetElement);
            Storyboard.SetTargetProperty(translateYAnimation, translateYPath);
            storyboard.Children.Add(translateYAnimation);

            var opacityAnimation = new DoubleAnimation()
            {
                Duration = duration,
                EasingFunction = this.EasingFunction,
                From = this.FromOpacity,
                To = this.ToOpacity,
                FillBehavior = FillBehavior.HoldEnd
            };
            Storyboard.SetTarget(opacityAnimation, this.TargetElement);
            Storyboard.SetTargetProperty(opacityAnimation, new PropertyPath(UIElement.OpacityProperty));
            storyboard.Children.Add(opacityAnimation);

            // The frame rate is set on the storyboard as a whole rather than on each child
            // animation.
            Storyboard.SetDesiredFrameRate(storyboard, GetDesiredFramerate());
        }

        private PropertyPath CreateTranslateXPropertyPath()
        {
            // Render and any unlisted transform type both animate RenderTransform; only Layout
            // targets LayoutTransform, which also changes layout.
            switch (this.TransformType)
            {
                case AnimationTransformType.Render:
                    return new PropertyPath("(FrameworkElement.RenderTransform).(TranslateTransform.X)");
                case AnimationTransformType.Layout:
                    return new PropertyPath("(FrameworkElement.LayoutTransform).(TranslateTransform.X)");
                default:
                    return new PropertyPath("(FrameworkElement.RenderTransform).(TranslateTransform.X)");
            }
        }
        private PropertyPath CreateTranslateYPropertyPath()
        {
            switch (this.TransformType)
            {
                case AnimationTransformType.Render:
                    return new PropertyPath("(FrameworkElement.RenderTransform).(TranslateTransform.Y)");
                case AnimationTransformType.Layout:
                    return new PropertyPath("(FrameworkElement.LayoutTransform).(TranslateTransform.Y)");
                default:
                    return new PropertyPath("(FrameworkElement.RenderTransform).(TranslateTransform.Y)");
            }
        }
    }
}
