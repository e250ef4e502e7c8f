/*
 * Stands in for the Windows Phone platform (Silverlight for Windows Phone): Frame, which shows one
 * page at a time. Navigate("/Page.xaml?a=b") reads the embedded XAML "Page.xaml" of the
 * application's assembly, creates the type its x:Class names, then (later, on the UI loop, as the
 * phone navigates asynchronously) shows it and raises Navigated.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows.Navigation;
using System.Xml.Linq;

namespace System.Windows.Controls
{
    public class Frame : ContentControl
    {
        public event NavigatedEventHandler Navigated;
        /// <summary>
        /// Never raised in this stub, unlike Silverlight's Frame, which raises it when a navigation
        /// fails.
        /// </summary>
        public event NavigationFailedEventHandler NavigationFailed;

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
            Page page = CreatePage(path);
            Show(page, query);
            return true;
        }

        void Show(Page page, IDictionary<string, string> query)
        {
            Deployment.Current.Dispatcher.BeginInvoke(delegate()
            {
                page.NavigationContext = new NavigationContext(query);
                Content = page;
                NavigationEventArgs e = new NavigationEventArgs(page);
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
                    // Silverlight would report a missing page through NavigationFailed; this stub
                    // throws here, out of Navigate itself.
                    throw new InvalidOperationException("No page " + path);
                }
                className = (string)XElement.Load(xaml).Attribute(XName.Get("Class", "http://schemas.microsoft.com/winfx/2006/xaml"));
            }
            Type type = assembly.GetType(className, true);
            return (Page)Activator.CreateInstance(type, BindingFlags.Public | BindingFlags.Instance | BindingFlags.DoNotWrapExceptions, null, null, null);
        }
    }
}
