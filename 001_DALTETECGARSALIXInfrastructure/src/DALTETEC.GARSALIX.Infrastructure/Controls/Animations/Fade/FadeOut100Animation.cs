using System.Windows;
using System.Windows.Media.Animation;

namespace DALTETEC.GARSALIX.Infrastructure.Controls.Animations.Fade
{
    /// <summary>
    /// Fastest fade from fully opaque to transparent, using the same cubic curve as
    /// FadeIn200Animation.
    /// </summary>
    public class FadeOut100Animation : FadeAnimationBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="FadeOut100Animation"/> class.
        /// </summary>
        public FadeOut100Animation()
        {
            Speed = AnimationSpeed.Fastest;
            EasingFunction = new CubicBezierEase(0.10, 0.25, 0.75, 0.90);
            FromOpacity = 1.0;
            ToOpacity = 0.0;
        }
    }
}
