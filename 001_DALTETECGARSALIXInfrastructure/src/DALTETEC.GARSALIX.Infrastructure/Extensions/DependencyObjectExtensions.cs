using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace DALTETEC.GARSALIX.Infrastructure.Extensions
{
    /// <summary>
    /// Tree helpers for dependency objects.
    /// </summary>
    public static class DependencyObjectExtensions
    {
        /// <summary>
        /// Gets the nearest ancestor of type <typeparamref name="T"/>: the visual parent is followed, and the logical
        /// parent where there is no visual one (content elements, popups).
        /// </summary>
        /// <typeparam name="T">The type of the ancestor.</typeparam>
        /// <param name="element">The element to start from (not itself a candidate).</param>
        /// <returns>The ancestor, or <c>null</c>.</returns>
        public static T GetParent<T>(this DependencyObject element) where T : DependencyObject
        {
            DependencyObject parent = GetParentObject(element);

            while (parent != null)
            {
                T match = parent as T;
                if (match != null)
                {
                    return match;
                }

                parent = GetParentObject(parent);
            }

            return null;
        }

        /// <summary>
        /// Gets the parent of the element: the visual parent, or the logical one where there is no visual one.
        /// </summary>
        /// <param name="element">The element to start from.</param>
        /// <returns>The parent, or <c>null</c>.</returns>
        public static DependencyObject GetParent(this DependencyObject element)
        {
            return GetParentObject(element);
        }

        private static DependencyObject GetParentObject(DependencyObject element)
        {
            if (element == null)
            {
                return null;
            }

            DependencyObject parent = null;

            if (element is Visual || element is Visual3D)
            {
                parent = VisualTreeHelper.GetParent(element);
            }

            if (parent == null)
            {
                parent = LogicalTreeHelper.GetParent(element);
            }

            return parent;
        }
    }
}
