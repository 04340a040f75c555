/*
 * Slides an Expander's content in and out by animating the content's Margin, so expanding and
 * collapsing show motion instead of an instant change. Expanded starts an expand storyboard once
 * the content is loaded. Collapsed is first undone by reopening the expander; then a collapse
 * storyboard plays, and its Completed handler closes the expander for real. The three flags are
 * shared by these handlers and tell a user's toggle apart from the behavior's own IsExpanded
 * changes. One Storyboard is reused for every run, and CreateAnimations rebuilds its children each
 * time.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interactivity;
using System.Windows.Media.Animation;
using DALTETEC.GARSALIX.Infrastructure.Extensions;

namespace DALTETEC.GARSALIX.Infrastructure.Behaviors
{
    public class SlideAnimationBehavior : Behavior<Expander>
    {
        /// <summary>
        /// Length of the slide. A collapse runs 10 ms longer because of its trailing hide and reset
        /// steps, and it needs a Duration that holds a TimeSpan, since collapsing reads
        /// Duration.TimeSpan.
        /// </summary>
        public static readonly DependencyProperty DurationProperty = DependencyProperty.Register("Duration", typeof(Duration), typeof(SlideAnimationBehavior), new PropertyMetadata(new Duration(TimeSpan.FromMilliseconds(300))));
        /// <summary>
        /// When false, CreateAnimations also offsets the opposite margin side for Down, Left and
        /// Right; for Up both settings give the same margin.
        /// </summary>
        public static readonly DependencyProperty AutoSizeProperty = DependencyProperty.Register("AutoSize", typeof(Boolean), typeof(SlideAnimationBehavior), new PropertyMetadata(true));

        Storyboard storyboard;
        Expander expander;

        /// <summary>
        /// animating is set only on the collapse path, before the behavior reopens the expander;
        /// collapsing lasts from the collapse storyboard until the final close; expanding lasts for
        /// the expand storyboard; storyboard_Completed clears all three.
        /// </summary>
        Boolean animating, collapsing, expanding;

        public Duration Duration
        {
            get { return (Duration)GetValue(DurationProperty); }
            set { SetValue(DurationProperty, value); }
        }

        public Boolean AutoSize
        {
            get { return (Boolean)GetValue(AutoSizeProperty); }
            set { SetValue(AutoSizeProperty, value); }
        }

        protected override void OnAttached()
        {
            base.OnAttached();

            this.storyboard = new Storyboard();
            this.storyboard.Completed += new EventHandler(storyboard_Completed);

            this.expander = base.AssociatedObject;
            this.expander.Expanded += new RoutedEventHandler(expander_Expanded);
            this.expander.Collapsed += new RoutedEventHandler(expander_Collapsed);
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();
        }

        void expander_Expanded(object sender, RoutedEventArgs e)
        {
            // Skipped while a run is active, which also swallows the Expanded raised when
            // expander_Collapsed sets IsExpanded back to true; content that is not a
            // FrameworkElement gets no animation.
            if (this.animating || this.collapsing || this.expanding)
            {
                return;
            }

            FrameworkElement contentElement = this.expander.Content as FrameworkElement;

            if (contentElement != null)
            {
                // DesiredSize is only meaningful after layout, so content that is not yet loaded
                // defers the slide to its Loaded event.
                if (!contentElement.IsLoaded)
                {
                    contentElement.Loaded += new RoutedEventHandler(contentElement_Loaded);
                    return;
                }
                else
                {
                    this.StartExpandAnimations();
                }
            }
        }

        void expander_Collapsed(object sender, RoutedEventArgs e)
        {
            // A collapse during an expand, or a repeated collapse while the collapse storyboard
            // plays, is refused by reopening the expander.
            if (this.expanding || (this.animating && this.collapsing))
            {
                this.expander.IsExpanded = true;
                return;
            }
            else if (!this.animating && this.collapsing)
            {
                return;
            }

            FrameworkElement contentElement = base.AssociatedObject.Content as FrameworkElement;

            if (contentElement != null && contentElement.IsLoaded)
            {
                // animating is set before reopening so that expander_Expanded ignores the Expanded
                // this raises; the expander stays open so the content is visible while it slides
                // out. Content that is not loaded gets no animation and the collapse stands.
                this.animating = true;
                this.expander.IsExpanded = true;
                this.StartCollapseAnimations();
            }
        }

        void contentElement_Loaded(object sender, RoutedEventArgs e)
        {
            FrameworkElement contentElement = sender as FrameworkElement;

            if (contentElement != null)
            {
                // Detaches after the first Loaded so that later reloads do not start another
                // slide.
                contentElement.Loaded -= new RoutedEventHandler(contentElement_Loaded);
            }

            this.StartExpandAnimations();
        }

        void storyboard_Completed(object sender, EventArgs e)
        {
            if (this.animating)
            {
                this.animating = false;
            }

            if (this.expanding)
            {
                this.expanding = false;
            }

            // The expander is closed before collapsing is cleared, so the Collapsed this raises
            // takes the pass-through branch in expander_Collapsed instead of being refused.
            if (this.collapsing)
            {
                if (this.expander.IsExpanded)
                {
                    this.expander.IsExpanded = false;
                }

                this.collapsing = false;
            }
        }

        private void StartExpandAnimations()
        {
            // The expander may have been collapsed while the content was loading.
            if (!this.expander.IsExpanded)
            {
                return;
            }

            this.expanding = true;

            // Removes the previous run's timelines so that only the new ones play.
            this.storyboard.Children.Clear();

            List<Timeline> animations = this.CreateAnimations(true);
            foreach (Timeline animation in animations)
            {
                this.storyboard.Children.Add(animation);
            }

            this.storyboard.Begin();
        }

        private void StartCollapseAnimations()
        {
            this.collapsing = true;

            this.storyboard.Children.Clear();

            List<Timeline> animations = this.CreateAnimations(false);
            foreach (Timeline animation in animations)
            {
                this.storyboard.Children.Add(animation);
            }

            this.storyboard.Begin();
        }

        private List<Timeline> CreateAnimations(Boolean expanding)
        {
            List<Timeline> timelines = new List<Timeline>();

            // Both callers have already checked that Content is a FrameworkElement. ClipToBounds
            // on the container from GetParent hides the part of the content pushed past its edge
            // by the offset margin.
            FrameworkElement contentElement = base.AssociatedObject.Content as FrameworkElement;
            UIElement container = contentElement.GetParent<UIElement>();
            container.ClipToBounds = true;

            Size desiredSize = contentElement.DesiredSize;
            Thickness margin = contentElement.Margin;
            Duration duration = this.Duration;
            Thickness from = new Thickness();

            // Builds the hidden-state margin by shifting the content by its measured height or
            // width; the four cases cover every ExpandDirection value.
            switch (this.expander.ExpandDirection)
            {
                case ExpandDirection.Down:
                    if (this.AutoSize)
                    {
                        // Example: height 100 and top margin 5 give a top of -95, so the content
                        // starts a full height above its place.
                        from = new Thickness(margin.Left, -desiredSize.Height + margin.Top, margin.Right, margin.Bottom);
                    }
                    else
                    {
                        // Same top as the AutoSize case, but 100 is added to bottom, so top plus
                        // bottom stays at 5 plus the bottom margin and the slot keeps its size.
                        from = new Thickness(margin.Left, -desiredSize.Height + margin.Top, margin.Right, desiredSize.Height + margin.Bottom);
                    }
                    break;
                case ExpandDirection.Left:
                    if (this.AutoSize)
                    {
                        from = new Thickness(margin.Left, margin.Top, -desiredSize.Width + margin.Right, margin.Bottom);
                    }
                    else
                    {
                        from = new Thickness(margin.Left + desiredSize.Width, margin.Top, -desiredSize.Width + margin.Right, margin.Bottom);
                    }
                    break;
                case ExpandDirection.Right:
                    if (this.AutoSize)
                    {
                        from = new Thickness(desiredSize.Width + margin.Left, margin.Top, margin.Right, margin.Bottom);
                    }
                    else
                    {
                        from = new Thickness(desiredSize.Width + margin.Left, margin.Top, -desiredSize.Width + margin.Right, margin.Bottom);
                    }
                    break;
                case ExpandDirection.Up:
                    if (this.AutoSize)
                    {
                        // Both branches are equal: with height 100, top goes from 5 to 105 and
                        // bottom from 0 to -100.
                        from = new Thickness(margin.Left, desiredSize.Height + margin.Top, margin.Right, margin.Bottom - desiredSize.Height);
                    }
                    else
                    {
                        from = new Thickness(margin.Left, desiredSize.Height + margin.Top, margin.Right, margin.Bottom - desiredSize.Height);
                    }
                    break;
            }

            ThicknessAnimation resizeAnimation = null;
            // Expanding runs from the offset margin to the real one and collapsing runs the
            // reverse; both ease out with CircleEase.
            if (expanding)
            {
                resizeAnimation = new ThicknessAnimation()
                {
                    Duration = duration,
                    From = from,
                    To = margin
                };
                resizeAnimation.EasingFunction = new CircleEase()
                {
                    EasingMode = EasingMode.EaseOut
                };
            }
            else
            {
                resizeAnimation = new ThicknessAnimation()
                {
                    Duration = duration,
                    From = margin,
                    To = from
                };
                resizeAnimation.EasingFunction = new CircleEase()
                {
                    EasingMode = EasingMode.EaseOut
                };
            }
            Storyboard.SetTarget(resizeAnimation, contentElement);
            Storyboard.SetTargetProperty(resizeAnimation, new PropertyPath(FrameworkElement.MarginProperty));
            timelines.Add(resizeAnimation);

            // Opacity goes from 1 to 1 over the whole run, which holds the content visible and, on
            // an expand, replaces the 0 still held from the previous collapse's hide step.
            DoubleAnimation opacityAnimation = null;
            if (expanding)
            {
                opacityAnimation = new DoubleAnimation(1, 1, duration);
            }
            else
            {
                opacityAnimation = new DoubleAnimation(1, 1, duration);
            }
            Storyboard.SetTarget(opacityAnimation, contentElement);
            Storyboard.SetTargetProperty(opacityAnimation, new PropertyPath(FrameworkElement.OpacityProperty));
            timelines.Add(opacityAnimation);

            // Only when closing: hide the content right after the slide and restore its margin.
            if (!expanding)
            {
                TimeSpan immediateDuration = TimeSpan.FromMilliseconds(0);
                // Example: with 300 ms, opacity drops to 0 at 305 ms and the margin snaps back at
                // 310 ms, which is when the storyboard completes and storyboard_Completed closes
                // the expander.
                TimeSpan durationAndASmallMargin = TimeSpan.FromMilliseconds(duration.TimeSpan.TotalMilliseconds + 5);
                TimeSpan durationAndValuableTarget = TimeSpan.FromMilliseconds(duration.TimeSpan.TotalMilliseconds + 10);

                DoubleAnimation opacityHacking = new DoubleAnimation()
                {
                    To = 0,
                    BeginTime = durationAndASmallMargin,
                    Duration = immediateDuration
                };
                Storyboard.SetTarget(opacityHacking, contentElement);
                Storyboard.SetTargetProperty(opacityHacking, new PropertyPath(FrameworkElement.OpacityProperty));
                timelines.Add(opacityHacking);

                // The real margin is restored while the content is invisible, so the next
                // CreateAnimations reads the unshifted Margin as its target.
                ThicknessAnimation resizeHacking = new ThicknessAnimation(margin, immediateDuration)
                {
                    To = margin,
                    BeginTime = durationAndValuableTarget,
                    Duration = immediateDuration
                };
                Storyboard.SetTarget(resizeHacking, contentElement);
                Storyboard.SetTargetProperty(resizeHacking, new PropertyPath(FrameworkElement.MarginProperty));
                timelines.Add(resizeHacking);
            }

            return timelines;
        }
    }
}
