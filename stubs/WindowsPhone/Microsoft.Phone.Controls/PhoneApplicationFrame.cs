/*
 * Stands in for the Windows Phone platform (the phone SDK): PhoneApplicationFrame, the app's root
 * frame, and the hardware Back key that the host presses through PressBack.
 */
using System;
using System.ComponentModel;
using System.Windows.Controls;

namespace Microsoft.Phone.Controls
{
    public class PhoneApplicationFrame : Frame
    {
        public PhoneApplicationFrame()
        {
            Current = this;
        }

        // The frame created last.
        internal static PhoneApplicationFrame Current { get; private set; }

        // The Back key: the page may cancel it; otherwise the answer is true: the app must end (it
        // only goes to its main page, so there is no page to go back to).
        internal bool PressBack()
        {
            CancelEventArgs e = new CancelEventArgs();
            PhoneApplicationPage page = Content as PhoneApplicationPage;
            if (page != null)
            {
                page.RaiseBackKeyPress(e);
            }
            if (e.Cancel)
            {
                return false;
            }
            return true;
        }
    }
}
