/*
 * Stands in for the Windows Phone platform (the phone SDK): PhoneApplicationPage, a page with the
 * hardware Back key, an application bar and orientations (kept, never acted on: no layout).
 */
using System;
using System.ComponentModel;
using System.Windows.Controls;
using Microsoft.Phone.Shell;

namespace Microsoft.Phone.Controls
{
    public enum SupportedPageOrientation
    {
        Portrait,
        PortraitOrLandscape
    }

    public enum PageOrientation
    {
        Portrait
    }

    public class PhoneApplicationPage : Page
    {
        public event EventHandler<CancelEventArgs> BackKeyPress;

        public ApplicationBar ApplicationBar { get; set; }

        public SupportedPageOrientation SupportedOrientations { get; set; }

        public PageOrientation Orientation { get; set; }

        protected virtual void OnBackKeyPress(CancelEventArgs e)
        {
            if (BackKeyPress != null)
            {
                BackKeyPress(this, e);
            }
        }

        internal void RaiseBackKeyPress(CancelEventArgs e)
        {
            OnBackKeyPress(e);
        }
    }
}
