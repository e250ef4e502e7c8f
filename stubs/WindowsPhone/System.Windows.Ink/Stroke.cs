/*
 * Stands in for the Windows Phone platform (Silverlight for Windows Phone): the ink namespace, which
 * the app only names in using directives.
 */
using System;

namespace System.Windows.Ink
{
    public sealed class Stroke : DependencyObject
    {
    }
}
