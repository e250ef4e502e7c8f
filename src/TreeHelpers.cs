/*
 * Extension methods that walk up the visual tree from an element.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace CyreZo
{
    internal static class TreeHelpers
    {
        /// <summary>
        /// Yields the parent first, then each ancestor up to the root, stopping at the first parent
        /// that is not a FrameworkElement.
        /// </summary>
        public static IEnumerable<FrameworkElement> GetVisualAncestors(
            this FrameworkElement node)
        {
            FrameworkElement parent = GetVisualParent(node);
            while (parent != null)
            {
                yield return parent;
                parent = GetVisualParent(parent);
            }
        }

        public static FrameworkElement GetVisualParent(
            this FrameworkElement node)
        {
            return VisualTreeHelper.GetParent(node) as
                FrameworkElement;
        }
    }
}
