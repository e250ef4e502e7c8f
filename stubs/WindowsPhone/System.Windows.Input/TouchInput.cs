/*
 * Stands in for the Windows Phone platform: the touch screen. The host uses it to tap or swipe an
 * element; the events go up from the element through its parents, as on the phone.
 */
using System;
using System.Collections.Generic;
using System.Windows;

namespace System.Windows.Input
{
    internal static class TouchInput
    {
        // A tap: MouseLeftButtonDown, then MouseLeftButtonUp, routed from target up.
        internal static void Tap(UIElement target)
        {
            MouseButtonEventArgs down = new MouseButtonEventArgs();
            down.OriginalSource = target;
            foreach (UIElement e in Route(target))
            {
                e.OnMouseLeftButtonDownCore(down);
            }
            MouseButtonEventArgs up = new MouseButtonEventArgs();
            up.OriginalSource = target;
            foreach (UIElement e in Route(target))
            {
                e.OnMouseLeftButtonUpCore(up);
            }
        }

        // A swipe by (x, y) pixels: ManipulationStarted, one ManipulationDelta, ManipulationCompleted.
        internal static void Swipe(UIElement target, double x, double y)
        {
            ManipulationDelta move = new ManipulationDelta();
            move.Translation = new Point(x, y);
            ManipulationStartedEventArgs started = new ManipulationStartedEventArgs();
            started.OriginalSource = target;
            foreach (UIElement e in Route(target))
            {
                e.OnManipulationStartedCore(started);
            }
            ManipulationDeltaEventArgs delta = new ManipulationDeltaEventArgs();
            delta.OriginalSource = target;
            delta.DeltaManipulation = move;
            delta.CumulativeManipulation = move;
            foreach (UIElement e in Route(target))
            {
                e.OnManipulationDeltaCore(delta);
            }
            ManipulationCompletedEventArgs completed = new ManipulationCompletedEventArgs();
            completed.OriginalSource = target;
            completed.TotalManipulation = move;
            foreach (UIElement e in Route(target))
            {
                e.OnManipulationCompletedCore(completed);
            }
        }

        // The target and its parents, taken before any handler changes the tree.
        static List<UIElement> Route(UIElement target)
        {
            List<UIElement> route = new List<UIElement>();
            for (DependencyObject e = target; e is UIElement; e = e.InheritanceParent)
            {
                route.Add((UIElement)e);
            }
            return route;
        }
    }
}
