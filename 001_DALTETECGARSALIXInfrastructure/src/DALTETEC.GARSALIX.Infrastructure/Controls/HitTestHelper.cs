using System.Windows;
using System.Windows.Media;

namespace DALTETEC.GARSALIX.Infrastructure.Controls
{
    /// <summary>
    /// Visual hit testing that skips elements which are not visible.
    /// </summary>
    public static class HitTestHelper
    {
        /// <summary>
        /// Hit-tests <paramref name="reference"/> and its descendants, ignoring collapsed, hidden or not hit-testable elements.
        /// </summary>
        public static void HitTestVisibleElements(Visual reference, HitTestResultCallback resultCallback, HitTestParameters parameters)
        {
            VisualTreeHelper.HitTest(reference, ExcludeNonVisualElements, resultCallback, parameters);
        }

        private static HitTestFilterBehavior ExcludeNonVisualElements(DependencyObject potentialHitTestTarget)
        {
            if (!(potentialHitTestTarget is Visual))
            {
                return HitTestFilterBehavior.ContinueSkipSelfAndChildren;
            }

            UIElement element = potentialHitTestTarget as UIElement;
            if (element != null && (!element.IsVisible || !element.IsHitTestVisible))
            {
                return HitTestFilterBehavior.ContinueSkipSelfAndChildren;
            }

            return HitTestFilterBehavior.Continue;
        }
    }
}
