/*
 * Stands in for the Windows Phone platform (the phone SDK): HttpNotificationChannel, a push
 * notification channel. There is no push service: Open logs a line and gives the channel a local
 * address, http://localhost/<name>, announced through ChannelUriUpdated on the UI loop; no
 * notification or error ever arrives. No channel is left from an earlier run: Find returns null.
 */
using System;
using System.Collections.Generic;
using System.Windows;

namespace Microsoft.Phone.Notification
{
    public class HttpNotificationChannel
    {
        readonly string _name;

        public HttpNotificationChannel(string channelName)
        {
            _name = channelName;
        }

        public event EventHandler<NotificationChannelUriEventArgs> ChannelUriUpdated;
        public event EventHandler<NotificationEventArgs> ShellToastNotificationReceived;
        public event EventHandler<HttpNotificationEventArgs> HttpNotificationReceived;
        public event EventHandler<NotificationChannelErrorEventArgs> ErrorOccurred;

        public Uri ChannelUri { get; private set; }

        public bool IsShellToastBound { get; private set; }

        public static HttpNotificationChannel Find(string channelName)
        {
            return null;
        }

        public void Open()
        {
            PhoneLog.WriteLine("HttpNotificationChannel.Open " + _name);
            ChannelUri = new Uri("http://localhost/" + Uri.EscapeDataString(_name));
            Deployment.Current.Dispatcher.BeginInvoke(delegate()
            {
                if (ChannelUriUpdated != null)
                {
                    ChannelUriUpdated(this, new NotificationChannelUriEventArgs(ChannelUri));
                }
            });
        }

        public void Close()
        {
        }

        public void BindToShellToast()
        {
            IsShellToastBound = true;
        }
    }

    public enum ChannelErrorType
    {
        ChannelOpenFailed,
        PayloadFormatError
    }

    public class NotificationChannelUriEventArgs : EventArgs
    {
        internal NotificationChannelUriEventArgs(Uri channelUri)
        {
            ChannelUri = channelUri;
        }

        public Uri ChannelUri { get; private set; }
    }

    public class NotificationEventArgs : EventArgs
    {
        public IDictionary<string, string> Collection { get; private set; }
    }

    public class HttpNotificationEventArgs : EventArgs
    {
    }

    public class NotificationChannelErrorEventArgs : EventArgs
    {
        public ChannelErrorType ErrorType { get; private set; }
    }
}
