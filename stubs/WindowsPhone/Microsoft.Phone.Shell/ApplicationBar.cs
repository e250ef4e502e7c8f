/*
 * Stands in for the Windows Phone platform (the phone SDK): the page's application bar and its
 * icon buttons. They are kept, not drawn; the host taps a button through PerformClick.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Microsoft.Phone.Shell
{
    public class ApplicationBar
    {
        readonly IList _buttons = new List<object>();

        public ApplicationBar()
        {
            IsVisible = true;
            IsMenuEnabled = true;
        }

        public bool IsVisible { get; set; }

        public bool IsMenuEnabled { get; set; }

        public IList Buttons
        {
            get { return _buttons; }
        }
    }

    public class ApplicationBarIconButton
    {
        public event EventHandler Click;

        public string Text { get; set; }

        public Uri IconUri { get; set; }

        internal void PerformClick()
        {
            if (Click != null)
            {
                Click(this, EventArgs.Empty);
            }
        }
    }
}
