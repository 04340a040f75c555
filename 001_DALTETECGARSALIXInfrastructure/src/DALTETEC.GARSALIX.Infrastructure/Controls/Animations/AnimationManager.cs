using System.Windows;
using System.Windows.Media;
using DALTETEC.GARSALIX.Infrastructure.Controls.Animations.Fade;
using DALTETEC.GARSALIX.Infrastructure.Controls.Animations.Slide;

namespace DALTETEC.GARSALIX.Infrastructure.Controls.Animations
{
    /// <summary>
    /// Creates the animations by type, leaving them out where they would not help.
    /// </summary>
    public sealed class AnimationManager
    {
        private static readonly AnimationManager current = new AnimationManager();

        private AnimationManager()
        {
        }

        /// <summary>
        /// Gets the animation manager.
        /// </summary>
        public static AnimationManager Current
        {
            get { return current; }
        }

        /// <summary>
        /// Creates an animation for the given element.
        /// </summary>
        /// <param name="type">The animation type.</param>
        /// <param name="priority">The priority: low priority animations need hardware rendering.</param>
        /// <param name="targetElement">The element to animate.</param>
        /// <returns>The animation, or <c>null</c> when no animation is to be played.</returns>
        public Animation CreateAnimation(AnimationType type, AnimationPriority priority, FrameworkElement targetElement)
        {
            if (type == AnimationType.None || targetElement == null)
            {
                return null;
            }

            // The user turned the animations of Windows off.
            if (!SystemParameters.ClientAreaAnimation)
            {
                return null;
            }

            // Rendering tier 2: full hardware acceleration.
            if (priority == AnimationPriority.Low && (RenderCapability.Tier >> 16) < 2)
            {
                return null;
            }

            Animation animation;

            switch (type)
            {
                case AnimationType.FadeIn200:
                    animation = new FadeIn200Animation();
                    break;
                case AnimationType.FadeOut100:
                    animation = new FadeOut100Animation();
                    break;
                case AnimationType.SlideRightIn20:
                    animation = new SlideRightIn20Animation();
                    break;
                case AnimationType.SlideUpOut20:
                    animation = new SlideUpOut20Animation();
                    break;
                default:
                    return null;
            }

            animation.TargetElement = targetElement;

            return animation;
        }
    }
}
