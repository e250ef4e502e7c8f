/*
 * Stands in for the Windows Phone platform (Silverlight for Windows Phone): VisualTreeHelper, which
 * walks the element tree through each element's children and parent.
 */
using System;
using System.Collections.Generic;
using System.Windows;

namespace System.Windows.Media
{
    public static class VisualTreeHelper
    {
        public static int GetChildrenCount(DependencyObject reference)
        {
            return Children(reference).Count;
        }

        public static DependencyObject GetChild(DependencyObject reference, int childIndex)
        {
            return Children(reference)[childIndex];
        }

        public static DependencyObject GetParent(DependencyObject reference)
        {
            FrameworkElement fe = reference as FrameworkElement;
            return fe == null ? null : fe.Parent;
        }

        static List<UIElement> Children(DependencyObject reference)
        {
            List<UIElement> children = new List<UIElement>();
            FrameworkElement fe = reference as FrameworkElement;
            if (fe != null)
            {
                foreach (UIElement child in fe.VisualChildren)
                {
                    if (child != null)
                    {
                        children.Add(child);
                    }
                }
            }
            return children;
        }
    }
}
