using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace DALTETEC.GARSALIX.Infrastructure.Controls.Extensions
{
    /// <summary>
    /// Element tree helpers.
    /// </summary>
    public static class DependencyObjectExtensions
    {
        /// <summary>
        /// Returns true when the visual is shown in a presentation source (e.g. an HWND), so that screen conversions work.
        /// </summary>
        public static bool IsConnectedToPresentationSource(this Visual visual)
        {
            return PresentationSource.FromVisual(visual) != null;
        }

        /// <summary>
        /// Returns the visual parent of the element, or its logical parent when it has none (e.g. content elements, popups).
        /// </summary>
        public static DependencyObject GetVisualOrLogicalParent(this DependencyObject sourceElement)
        {
            if (sourceElement == null)
            {
                return null;
            }

            if (sourceElement is Visual || sourceElement is Visual3D)
            {
                DependencyObject visualParent = VisualTreeHelper.GetParent(sourceElement);
                if (visualParent != null)
                {
                    return visualParent;
                }
            }

            return LogicalTreeHelper.GetParent(sourceElement);
        }
    }
}
