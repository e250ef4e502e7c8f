/*
 * Stands in for the Windows Phone platform (Silverlight for Windows Phone): ListBox and
 * ListBoxItem (no selection: the app picks items through their own mouse events).
 */
using System;

namespace System.Windows.Controls
{
    public class ListBox : ItemsControl
    {
    }

    public class ListBoxItem : ContentControl
    {
    }
}
