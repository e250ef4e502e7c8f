/*
 * Stands in for the Windows Phone platform (the phone SDK): WebBrowser and its event arguments.
 * Nothing is loaded or run: Navigate logs the address and then, on the UI loop, raises Navigating
 * and LoadCompleted; InvokeScript logs the call and returns null; the host raises ScriptNotify
 * (window.external.notify) through RaiseScriptNotify. FollowLink is a tap on a link (<a href>) of
 * the page shown, read from the string it was given or, for a relative address, from that file in
 * isolated storage: it raises Navigating and the rest for the link's address.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.IO.IsolatedStorage;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using Microsoft.Phone.Tasks;

namespace Microsoft.Phone.Controls
{
    public class WebBrowser : Control
    {
        public static readonly DependencyProperty IsScriptEnabledProperty =
            DependencyProperty.Register("IsScriptEnabled", typeof(bool), typeof(WebBrowser), new PropertyMetadata(false));

        public event EventHandler<NavigatingEventArgs> Navigating;
        public event LoadCompletedEventHandler LoadCompleted;
        public event EventHandler<NotifyEventArgs> ScriptNotify;

        public bool IsScriptEnabled
        {
            get { return (bool)GetValue(IsScriptEnabledProperty); }
            set { SetValue(IsScriptEnabledProperty, value); }
        }

        public Uri Source { get; private set; }

        string _html;

        public void Navigate(Uri uri)
        {
            PhoneLog.WriteLine("Navigate " + Name + " " + PhoneTask.OneLine(uri.OriginalString));
            Go(uri);
        }

        void Go(Uri uri)
        {
            Deployment.Current.Dispatcher.BeginInvoke(delegate()
            {
                NavigatingEventArgs navigating = new NavigatingEventArgs(uri);
                if (Navigating != null)
                {
                    Navigating(this, navigating);
                }
                if (navigating.Cancel)
                {
                    return;
                }
                Source = uri;
                _html = null;
                if (LoadCompleted != null)
                {
                    LoadCompleted(this, new NavigationEventArgs(null));
                }
            });
        }

        public void NavigateToString(string html)
        {
            PhoneLog.WriteLine("NavigateToString " + Name + " " + PhoneTask.OneLine(html.Length > 60 ? html.Substring(0, 60) : html));
            _html = html;
        }

        // A tap on the first link whose text (tags left out) is text; false when the page has none.
        internal bool FollowLink(string text)
        {
            string html = _html;
            if (html == null && Source != null && !Source.IsAbsoluteUri)
            {
                using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    if (store.FileExists(Source.OriginalString))
                    {
                        using (StreamReader reader = new StreamReader(store.OpenFile(Source.OriginalString, FileMode.Open, FileAccess.Read)))
                        {
                            html = reader.ReadToEnd();
                        }
                    }
                }
            }
            if (html == null)
            {
                return false;
            }
            foreach (Match link in Regex.Matches(html, "<a\\s[^>]*href\\s*=\\s*[\"']([^\"']*)[\"'][^>]*>(.*?)</a>", RegexOptions.IgnoreCase | RegexOptions.Singleline))
            {
                if (Regex.Replace(link.Groups[2].Value, "<[^>]*>", "").Trim() == text)
                {
                    Go(new Uri(link.Groups[1].Value, UriKind.RelativeOrAbsolute));
                    return true;
                }
            }
            return false;
        }

        // Logs fn("a", "b"): each argument quoted, with " and \ escaped by \.
        public object InvokeScript(string scriptName, params string[] args)
        {
            StringBuilder line = new StringBuilder("InvokeScript ").Append(Name).Append(' ').Append(scriptName).Append('(');
            for (int i = 0; args != null && i < args.Length; i++)
            {
                line.Append(i > 0 ? ", \"" : "\"").Append((args[i] ?? "").Replace("\\", "\\\\").Replace("\"", "\\\"")).Append('"');
            }
            PhoneLog.WriteLine(PhoneTask.OneLine(line.Append(')').ToString()));
            return null;
        }

        // The page's script called window.external.notify(value).
        internal void RaiseScriptNotify(string value)
        {
            if (ScriptNotify != null)
            {
                ScriptNotify(this, new NotifyEventArgs(value));
            }
        }
    }

    public class NavigatingEventArgs : CancelEventArgs
    {
        internal NavigatingEventArgs(Uri uri)
        {
            Uri = uri;
        }

        public Uri Uri { get; private set; }
    }

    public class NotifyEventArgs : EventArgs
    {
        internal NotifyEventArgs(string value)
        {
            Value = value;
        }

        public string Value { get; private set; }
    }
}
