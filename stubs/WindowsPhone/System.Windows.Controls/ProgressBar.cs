/*
 * Stands in for the Windows Phone platform (Silverlight for Windows Phone): ProgressBar (only its
 * busy flag; nothing is drawn).
 */
using System;

namespace System.Windows.Controls
{
    public class ProgressBar : Control
    {
        public static readonly DependencyProperty IsIndeterminateProperty = DependencyProperty.Register("IsIndeterminate", typeof(bool), typeof(ProgressBar), null);

        public bool IsIndeterminate
        {
            get { return (bool)GetValue(IsIndeterminateProperty); }
            set { SetValue(IsIndeterminateProperty, value); }
        }
    }
}
