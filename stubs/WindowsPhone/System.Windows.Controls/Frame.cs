/*
 * Stands in for the Windows Phone platform (Silverlight for Windows Phone): Frame, which shows one
 * page at a time and keeps the pages navigated to. Navigate("/Page.xaml?a=b") reads the embedded
 * XAML "Page.xaml" of the application's assembly, creates the type its x:Class names, then (later,
 * on the UI loop, as the phone navigates asynchronously) shows it and raises Navigated.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Windows.Navigation;
using System.Xml.Linq;

namespace System.Windows.Controls
{
    public class Frame : ContentControl
    {
        // Every page navigated to, the current one last, with its address.
        readonly List<KeyValuePair<Uri, Page>> _journal = new List<KeyValuePair<Uri, Page>>();

        public event NavigatedEventHandler Navigated;
        public event NavigationFailedEventHandler NavigationFailed;

        internal bool CanGoBack
        {
            get { return _journal.Count > 1; }
        }

        public bool Navigate(Uri source)
        {
            string address = source.OriginalString;
            int q = address.IndexOf('?');
            string path = (q < 0 ? address : address.Substring(0, q)).TrimStart('/');
            Dictionary<string, string> query = new Dictionary<string, string>();
            if (q >= 0)
            {
                foreach (string pair in address.Substring(q + 1).Split(new char[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    int eq = pair.IndexOf('=');
                    string key = eq < 0 ? pair : pair.Substring(0, eq);
                    query[Uri.UnescapeDataString(key)] = eq < 0 ? "" : Uri.UnescapeDataString(pair.Substring(eq + 1));
                }
            }
            Page page;
            try
            {
                page = CreatePage(path);
            }
            catch (Exception ex)
            {
                // As on the phone, a failure unhandled here ends the app through UnhandledException.
                NavigationFailedEventArgs failed = new NavigationFailedEventArgs(source, ex);
                if (NavigationFailed != null)
                {
                    NavigationFailed(this, failed);
                }
                if (!failed.Handled)
                {
                    ExceptionDispatchInfo error = ExceptionDispatchInfo.Capture(ex);
                    Deployment.Current.Dispatcher.BeginInvoke(delegate() { error.Throw(); });
                }
                return false;
            }
            _journal.Add(new KeyValuePair<Uri, Page>(source, page));
            Show(source, page, query);
            return true;
        }

        internal void GoBack()
        {
            _journal.RemoveAt(_journal.Count - 1);
            KeyValuePair<Uri, Page> entry = _journal[_journal.Count - 1];
            Show(entry.Key, entry.Value, null);
        }

        void Show(Uri source, Page page, IDictionary<string, string> query)
        {
            Deployment.Current.Dispatcher.BeginInvoke(delegate()
            {
                if (query != null)
                {
                    page.NavigationContext = new NavigationContext(query);
                }
                Content = page;
                NavigationEventArgs e = new NavigationEventArgs(page, source);
                if (Navigated != null)
                {
                    Navigated(this, e);
                }
                page.RaiseNavigatedTo(e);
            });
        }

        static Page CreatePage(string path)
        {
            Assembly assembly = Application.Current.GetType().Assembly;
            string className;
            using (Stream xaml = assembly.GetManifestResourceStream(path))
            {
                if (xaml == null)
                {
                    throw new InvalidOperationException("No page " + path);
                }
                className = (string)XElement.Load(xaml).Attribute(XName.Get("Class", "http://schemas.microsoft.com/winfx/2006/xaml"));
            }
            Type type = assembly.GetType(className, true);
            return (Page)Activator.CreateInstance(type, BindingFlags.Public | BindingFlags.Instance | BindingFlags.DoNotWrapExceptions, null, null, null);
        }
    }
}
