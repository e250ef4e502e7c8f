/*
 * Stands in for the Windows Phone platform (Silverlight for Windows Phone): the mouse and
 * manipulation (touch) event arguments and handlers.
 */
using System;
using System.Windows;

namespace System.Windows.Input
{
    public class MouseEventArgs : RoutedEventArgs
    {
        public bool Handled { get; set; }

        // There is no layout and a tap has no place on the screen: every position is (0, 0).
        public Point GetPosition(UIElement relativeTo)
        {
            return new Point();
        }
    }

    public class MouseButtonEventArgs : MouseEventArgs
    {
    }

    public delegate void MouseEventHandler(object sender, MouseEventArgs e);

    public delegate void MouseButtonEventHandler(object sender, MouseButtonEventArgs e);

    // Translation in pixels; Scale (0,0) means no pinch.
    public sealed class ManipulationDelta
    {
        public Point Translation { get; internal set; }
        public Point Scale { get; internal set; }
    }

    public abstract class ManipulationEventArgsBase : RoutedEventArgs
    {
        public bool Handled { get; set; }
        public Point ManipulationOrigin { get; internal set; }
    }

    public sealed class ManipulationStartedEventArgs : ManipulationEventArgsBase
    {
    }

    public sealed class ManipulationDeltaEventArgs : ManipulationEventArgsBase
    {
        public ManipulationDelta DeltaManipulation { get; internal set; }
        public ManipulationDelta CumulativeManipulation { get; internal set; }
    }

    public sealed class ManipulationCompletedEventArgs : ManipulationEventArgsBase
    {
        public ManipulationDelta TotalManipulation { get; internal set; }
    }
}
