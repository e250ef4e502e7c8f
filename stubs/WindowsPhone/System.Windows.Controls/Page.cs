/*
 * Stands in for the Windows Phone platform (Silverlight for Windows Phone): Page, the content a
 * Frame navigates to. The frame sets its NavigationContext and calls OnNavigatedTo.
 */
using System;
using System.Windows.Navigation;

namespace System.Windows.Controls
{
    public class Page : UserControl
    {
        public NavigationContext NavigationContext { get; internal set; }

        protected virtual void OnNavigatedTo(NavigationEventArgs e)
        {
        }

        internal void RaiseNavigatedTo(NavigationEventArgs e)
        {
            OnNavigatedTo(e);
        }
    }
}
