/*
 * Stands in for the Windows Phone platform (Silverlight for Windows Phone): ButtonBase, the base of
 * clickable controls. A press takes the mouse-down; the release over an enabled button raises Click.
 */
using System;
using System.Windows.Input;

namespace System.Windows.Controls.Primitives
{
    public abstract class ButtonBase : ContentControl
    {
        public event RoutedEventHandler Click;

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            if (!e.Handled && IsEnabled)
            {
                e.Handled = true;
            }
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
            if (!e.Handled && IsEnabled)
            {
                e.Handled = true;
                if (Click != null)
                {
                    RoutedEventArgs args = new RoutedEventArgs();
                    args.OriginalSource = this;
                    Click(this, args);
                }
            }
        }
    }
}
