/*
 * Preset slide at medium speed with a cubic Bézier ease. It moves content from 20 units left of
 * its place to its place while fading it from transparent to opaque.
 */
namespace DALTETEC.GARSALIX.Infrastructure.Controls.Animations.Slide
{
    using System.Windows;

    public class SlideRightIn20Animation : SlideAnimationBase
    {
        #region Constructors

        public SlideRightIn20Animation()
        {
            Speed = AnimationSpeed.Medium;
            EasingFunction = new CubicBezierEase(0.1, 0.9, 0.2, 1);
            FromPoint = new Point(-20, 0);
            ToPoint = new Point(0, 0);
            FromOpacity = 0;
            ToOpacity = 1;
        }

        #endregion
    }
}
