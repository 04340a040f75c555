using System;
using System.Windows;
using System.Windows.Media.Animation;

namespace DALTETEC.GARSALIX.Infrastructure.Controls.Animations
{
    /// <summary>
    /// Base class of the animations played on one element.
    /// </summary>
    public abstract class Animation : DependencyObject
    {
        /// <summary>
        /// Raised when the animation has completed.
        /// </summary>
        public event EventHandler OnCompleted;

        /// <summary>
        /// Initializes a new instance of the <see cref="Animation"/> class.
        /// </summary>
        protected Animation()
        {
            Speed = AnimationSpeed.Medium;
            TransformType = AnimationTransformType.Render;
        }

        /// <summary>
        /// Gets or sets the element the animation plays on.
        /// </summary>
        public FrameworkElement TargetElement { get; set; }

        /// <summary>
        /// Gets or sets the easing function.
        /// </summary>
        public IEasingFunction EasingFunction { get; set; }

        /// <summary>
        /// Gets or sets the speed.
        /// </summary>
        public AnimationSpeed Speed { get; set; }

        /// <summary>
        /// Gets or sets the transform the animation moves its element with.
        /// </summary>
        public AnimationTransformType TransformType { get; set; }

        /// <summary>
        /// Plays the animation on the <see cref="TargetElement"/>.
        /// </summary>
        public abstract void Play();

        /// <summary>
        /// Gets the duration that belongs to the <see cref="Speed"/>.
        /// </summary>
        public Duration GetDuration()
        {
            switch (Speed)
            {
                case AnimationSpeed.Fastest:
                    return new Duration(TimeSpan.FromMilliseconds(100));
                case AnimationSpeed.Faster:
                    return new Duration(TimeSpan.FromMilliseconds(200));
                default:
                    return new Duration(TimeSpan.FromMilliseconds(300));
            }
        }

        /// <summary>
        /// Gets the frame rate the animation asks for.
        /// </summary>
        public int GetDesiredFramerate()
        {
            return 60;
        }

        /// <summary>
        /// Raises <see cref="OnCompleted"/>; called by the derived classes when the animation has ended.
        /// </summary>
        public void ExecuteOnCompletedActions()
        {
            EventHandler handler = OnCompleted;

            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }
    }
}
