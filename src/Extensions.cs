/*
 * Extension and helper methods over the visual tree, animations and sequences, used across the app
 * without an extra using.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace CyreZo
{
    public static class Extensions
    {
        /// <summary>
        /// Runs action on each item at once and hands the items back.
        /// </summary>
        public static IEnumerable<T> Do<T>(this IEnumerable<T> items, Action<T> action)
        {
            foreach (T item in items)
            {
                action(item);
            }
            return items;
        }

        /// <summary>
        /// Every visual descendant of element, depth first.
        /// </summary>
        public static IEnumerable<DependencyObject> GetVisualChildren(this FrameworkElement element)
        {
            List<DependencyObject> found = new List<DependencyObject>();
            AddDescendants(element, found);
            return found;
        }

        public static IEnumerable<DependencyObject> GetVisualDescendents(FrameworkElement element)
        {
            return GetVisualChildren(element);
        }

        private static void AddDescendants(DependencyObject element, List<DependencyObject> found)
        {
            int count = VisualTreeHelper.GetChildrenCount(element);
            for (int i = 0; i < count; i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(element, i);
                found.Add(child);
                AddDescendants(child, found);
            }
        }

        /// <summary>
        /// The first visual descendant of element of type T that matches, or null.
        /// </summary>
        public static T FindVisualChild<T>(this FrameworkElement element, Func<T, bool> match) where T : FrameworkElement
        {
            foreach (DependencyObject child in GetVisualChildren(element))
            {
                T item = child as T;
                if (item != null && match(item))
                {
                    return item;
                }
            }
            return null;
        }

        /// <summary>
        /// The index-th direct visual child of element, or null when there is none.
        /// </summary>
        public static FrameworkElement GetVisualChild(FrameworkElement element, int index)
        {
            if (index >= VisualTreeHelper.GetChildrenCount(element))
            {
                return null;
            }
            return VisualTreeHelper.GetChild(element, index) as FrameworkElement;
        }

        public static VisualStateGroup GetVisualStateGroup(FrameworkElement element, string name)
        {
            foreach (VisualStateGroup group in VisualStateManager.GetVisualStateGroups(element))
            {
                if (group.Name == name)
                {
                    return group;
                }
            }
            return null;
        }

        /// <summary>
        /// Whether item lies inside viewport along orientation: wholly when wholly is true, else in part.
        /// </summary>
        public static bool TestVisibility(FrameworkElement item, FrameworkElement viewport, Orientation orientation, bool wholly)
        {
            GeneralTransform transform = item.TransformToVisual(viewport);
            Point topLeft = transform.Transform(new Point(0, 0));
            Point bottomRight = transform.Transform(new Point(item.ActualWidth, item.ActualHeight));
            double start = orientation == Orientation.Vertical ? topLeft.Y : topLeft.X;
            double end = orientation == Orientation.Vertical ? bottomRight.Y : bottomRight.X;
            double size = orientation == Orientation.Vertical ? viewport.ActualHeight : viewport.ActualWidth;
            if (wholly)
            {
                return start >= 0 && end <= size;
            }
            return end >= 0 && start <= size;
        }

        public static TimeSpan Multiply(this TimeSpan span, double factor)
        {
            return TimeSpan.FromTicks((long)(span.Ticks * factor));
        }

        public static void SetTargetAndProperty(this Timeline timeline, DependencyObject target, DependencyProperty property)
        {
            Storyboard.SetTarget(timeline, target);
            Storyboard.SetTargetProperty(timeline, new PropertyPath(property));
        }

        /// <summary>
        /// Animates property of target with timeline in a storyboard of its own; completed is called
        /// when it ends.
        /// </summary>
        public static void BeginAnimation(this Timeline timeline, DependencyObject target, DependencyProperty property, EventHandler completed = null)
        {
            Storyboard storyboard = new Storyboard();
            timeline.SetTargetAndProperty(target, property);
            storyboard.Children.Add(timeline);
            if (completed != null)
            {
                storyboard.Completed += completed;
            }
            storyboard.Begin();
        }
    }
}
