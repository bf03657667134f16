using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace Lanteno.Rummage.UI
{
    /// <summary>
    /// Walks the visual tree.
    /// </summary>
    public static class VisualTreeExtensions
    {
        /// <summary>
        /// The element's visual parents, nearest first, up to the root.
        /// </summary>
        public static IEnumerable<DependencyObject> GetVisualAncestors(this FrameworkElement element)
        {
            DependencyObject parent = VisualTreeHelper.GetParent(element);
            while (parent != null)
            {
                yield return parent;
                parent = VisualTreeHelper.GetParent(parent);
            }
        }
    }
}
