using System.Windows;
using System.Windows.Media;

namespace DALTETEC.GARSALIX.Infrastructure.Extensions
{
    /// <summary>
    /// Searches the visual tree below an element.
    /// </summary>
    public static class VisualTreeExtensions
    {
        /// <summary>
        /// Finds the first descendant of type <typeparamref name="T"/> with the given name (any name when null or empty).
        /// </summary>
        public static T FindChild<T>(this DependencyObject parent, string childName) where T : DependencyObject
        {
            if (parent == null)
            {
                return null;
            }

            int count = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < count; i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(parent, i);
                T typedChild = child as T;
                if (typedChild != null)
                {
                    FrameworkElement element = child as FrameworkElement;
                    if (string.IsNullOrEmpty(childName) || (element != null && element.Name == childName))
                    {
                        return typedChild;
                    }
                }

                T found = FindChild<T>(child, childName);
                if (found != null)
                {
                    return found;
                }
            }

            return null;
        }
    }
}
