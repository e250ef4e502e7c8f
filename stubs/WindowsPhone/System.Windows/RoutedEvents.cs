/*
 * Stands in for the Windows Phone platform (Silverlight for Windows Phone): routed event arguments
 * and the handler delegate, and the arguments of a media failure.
 */
using System;

namespace System.Windows
{
    public class RoutedEventArgs : EventArgs
    {
        public object OriginalSource { get; internal set; }
    }

    public delegate void RoutedEventHandler(object sender, RoutedEventArgs e);

    public sealed class ExceptionRoutedEventArgs : RoutedEventArgs
    {
    }
}
