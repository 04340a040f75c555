/*
 * Configures the slide base to lift the element 20 units upward, since Y grows downward, while
 * fading it from opaque to transparent at the fastest speed with a cubic Bézier ease.
 */
using System.Windows;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;

using DALTETEC.GARSALIX.Infrastructure.Controls.Animations;

namespace DALTETEC.GARSALIX.Infrastructure.Controls.Animations.Slide
{
    public class SlideUpOut20Animation : SlideAnimationBase
    {
        public SlideUpOut20Animation()
        {
            this.Speed = AnimationSpeed.Fastest;
            this.EasingFunction = new CubicBezierEase(0.10, 0.25, 0.75, 0.9);
            
            this.FromPoint = new Point(0, 0);
            this.ToPoint = new Point(0, -20);

            this.FromOpacity = 1;
            this.ToOpacity = 0;
        }
    }
}
