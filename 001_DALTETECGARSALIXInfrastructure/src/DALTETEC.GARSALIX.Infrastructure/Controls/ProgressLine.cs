/*
 * Draws a progress line whose displayed value eases toward the bound Value instead of jumping. A
 * rise in Value starts an animation of AnimatedValue from wherever it currently is, while a drop
 * sets AnimatedValue at once. Every change of AnimatedValue then drives the control's own Opacity:
 * reaching exactly Maximum fades the control out, and any other value fades it back in. Minimum
 * and Maximum default to 0 and 100.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace DALTETEC.GARSALIX.Infrastructure.Controls
{
    /// <summary>
    /// OnApplyTemplate fills PART_ProgressBar by FindName with this name; the field stays null if
    /// nothing by that name is found.
    /// </summary>
    [TemplatePart(Name = "PART_ProgressBar", Type = typeof(ProgressBar))]
    public class ProgressLine : UserControl
    {
        #region Dependency Properties

        public static readonly DependencyProperty MinimumProperty =
            DependencyProperty.Register("Minimum", typeof(double), typeof(ProgressLine),
                new PropertyMetadata(0.0));

        public static readonly DependencyProperty MaximumProperty =
            DependencyProperty.Register("Maximum", typeof(double), typeof(ProgressLine),
                new PropertyMetadata(100.0));

        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value", typeof(double), typeof(ProgressLine),
                new PropertyMetadata(0.0, OnValueChanged));

        /// <summary>
        /// AnimatedValue trails Value and is the property the animations in UpdateProgressBar run
        /// on; its changes come from animation frames as well as from direct sets.
        /// </summary>
        public static readonly DependencyProperty AnimatedValueProperty =
            DependencyProperty.Register("AnimatedValue", typeof(double), typeof(ProgressLine),
                new PropertyMetadata(0.0, OnAnimatedValueChanged));

        #endregion

        #region Private Fields

        private ProgressBar PART_ProgressBar;

        #endregion

        #region Constructors

        static ProgressLine()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ProgressLine),
                new FrameworkPropertyMetadata(typeof(ProgressLine)));
        }

        public ProgressLine()
        {
        }

        #endregion

        #region Protected Methods
        
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            PART_ProgressBar = FindName("PART_ProgressBar") as ProgressBar;
        }

        #endregion

        #region Public Members
        // dependency properties
        public double Minimum
        {
            get { return (double)GetValue(MinimumProperty); }
            set { SetValue(MinimumProperty, value); }
        }

        public double Maximum
        {
            get { return (double)GetValue(MaximumProperty); }
            set { SetValue(MaximumProperty, value); }
        }

        public double Value
        {
            get { return (double)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public double AnimatedValue
        {
            get { return (double)GetValue(AnimatedValueProperty); }
            set { SetValue(AnimatedValueProperty, value); }
        }

        // animated value change callback
        static void OnValueChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            (sender as ProgressLine)?.UpdateProgressBar((double) e.OldValue, (double) e.NewValue);
        }

        static void OnAnimatedValueChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var progressLine = (sender as ProgressLine);

            if (progressLine != null)
            {
                // The comparison is exact: a rising animation ends on its To value, so a rise to
                // 100 with Maximum 100 hides the line on its final frame, while earlier frames
                // keep it shown.
                if ((double)e.NewValue == progressLine.Maximum)
                {
                    progressLine.HideProgressBar();
                }
                else
                {
                    progressLine.ShowProgressBar();
                }
            }
        }

        /// <summary>
        /// The current animated value is read before the running animation is removed, since
        /// removing it returns AnimatedValue to its base value; starting the new animation from the
        /// captured value keeps the line from jumping back.
        /// </summary>
        public void UpdateProgressBar(double oldValue, double newValue)
        {
            // animated value used by the progress bar
            var animatedValue = this.AnimatedValue;
            // stop the previous animation
            BeginAnimation(AnimatedValueProperty, null);

            // Only a strict increase animates. For an equal or lower value, AnimatedValue is set
            // directly, which takes effect at once because the animation was just removed; for
            // example, a reset from 100 to 0 shows the line again.
            if (newValue > oldValue)
            {
                // animate from animated value to current value
                var valueAnimation = new DoubleAnimation();
                valueAnimation.From = animatedValue;
                valueAnimation.To = newValue;

                // Example with Maximum 100: going from 40 to 100 completes in 250 ms, so the line
                // fills and fades quickly, while going from 40 to 70 takes 1500 ms.
                if (newValue == Maximum)
                {
                    valueAnimation.Duration = new Duration(TimeSpan.FromMilliseconds(250));
                }
                else
                {
                    valueAnimation.Duration = new Duration(TimeSpan.FromMilliseconds(1500));
                }

                valueAnimation.EasingFunction = new SineEase { EasingMode = EasingMode.EaseInOut };

                BeginAnimation(AnimatedValueProperty, valueAnimation);
            }
            else
            {
                // in case of decreasing, don't animate but set animated value directly
                SetValue(AnimatedValueProperty, newValue);
            }
        }

        public void ShowProgressBar()
        {
            // The fade-in starts only from full transparency; at any partial opacity, such as
            // during a fade-out, nothing starts and the current animation continues.
            if (Opacity == 0)
            {
                // stop last animation
                BeginAnimation(OpacityProperty, null);

                // opacity animation
                var opacityAnimation = new DoubleAnimation();
                // This 100 ms fade-in is much faster than the 300 ms fade-out below.
                opacityAnimation.Duration = new Duration(TimeSpan.FromMilliseconds(100));
                opacityAnimation.From = 0;
                opacityAnimation.To = 1;

                BeginAnimation(OpacityProperty, opacityAnimation);
            }
        }

        public void HideProgressBar()
        {
            // The fade-out starts only from full opacity, mirroring the check in ShowProgressBar.
            if (Opacity == 1)
            {
                // stop last animation
                    BeginAnimation(OpacityProperty, null);

                // opacity animation
                var opacityAnimation = new DoubleAnimation();
                opacityAnimation.Duration = new Duration(TimeSpan.FromMilliseconds(300));
                opacityAnimation.From = 1;
                opacityAnimation.To = 0;
                opacityAnimation.EasingFunction = new SineEase() { EasingMode = EasingMode.EaseIn };

                BeginAnimation(OpacityProperty, opacityAnimation);
            }
        }
        #endregion
    }
}
