/*
 * Stands in for the Windows Phone platform (Silverlight for Windows Phone): visual states. There are
 * no control templates here, so an element has no state groups.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace System.Windows
{
    public class VisualStateManager : DependencyObject
    {
        public static IList GetVisualStateGroups(FrameworkElement obj)
        {
            return new List<VisualStateGroup>();
        }
    }

    public sealed class VisualStateGroup : DependencyObject
    {
        public string Name { get; internal set; }

        public event EventHandler<VisualStateChangedEventArgs> CurrentStateChanging;
    }

    public sealed class VisualStateChangedEventArgs : EventArgs
    {
    }
}
