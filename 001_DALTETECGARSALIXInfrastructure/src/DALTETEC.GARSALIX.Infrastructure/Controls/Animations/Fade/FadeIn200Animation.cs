using System.Windows.Media.Animation;

namespace DALTETEC.GARSALIX.Infrastructure.Controls.Animations.Fade
{
    /// <summary>
    /// Fast fade in animation.
    /// </summary>
    public class FadeIn200Animation : FadeAnimationBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="FadeIn200Animation"/> class.
        /// </summary>
        public FadeIn200Animation()
        {
            // Speed of the animation.
            Speed = AnimationSpeed.Faster;

            // An easing function that creates cubic curve like CSS's aniamtion:cubic-bezier(.1,.25,.75,.9).
            EasingFunction = new CubicBezierEase(0.10, 0.25, 0.75, 0.90);

            // Opacity goes from 0 to 1, the reverse of FadeOut100Animation.
            FromOpacity = 0.0;
            ToOpacity = 1.0;
        }
    }
}
