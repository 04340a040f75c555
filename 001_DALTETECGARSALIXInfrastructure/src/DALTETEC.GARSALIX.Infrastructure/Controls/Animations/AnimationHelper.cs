using System.Windows;
using System.Windows.Media;

namespace DALTETEC.GARSALIX.Infrastructure.Controls.Animations
{
    /// <summary>
    /// Helpers for the animations.
    /// </summary>
    public static class AnimationHelper
    {
        /// <summary>
        /// Makes sure the render or layout transform of the element is an animatable <see cref="TranslateTransform"/>.
        /// </summary>
        /// <param name="element">The element.</param>
        /// <param name="transformType">The transform to use.</param>
        /// <returns>The translate transform of the element.</returns>
        public static TranslateTransform FindOrCreateTranslateTransform(FrameworkElement element, AnimationTransformType transformType)
        {
            Transform transform = transformType == AnimationTransformType.Layout ? element.LayoutTransform : element.RenderTransform;

            TranslateTransform translateTransform = transform as TranslateTransform;

            if (translateTransform == null)
            {
                translateTransform = new TranslateTransform();
            }
            else if (translateTransform.IsFrozen)
            {
                translateTransform = translateTransform.Clone();
            }
            else
            {
                return translateTransform;
            }

            if (transformType == AnimationTransformType.Layout)
            {
                element.LayoutTransform = translateTransform;
            }
            else
            {
                element.RenderTransform = translateTransform;
            }

            return translateTransform;
        }
    }
}
