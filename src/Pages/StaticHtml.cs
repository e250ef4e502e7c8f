using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO.IsolatedStorage;
using System.Windows;
using System.Windows.Resources;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Tasks;

namespace CyreZo.Pages
{
    public class StaticHtml : PageBase
    {
        WebBrowser _web;
        /// <summary>
        /// Holds the wrapped document, or null after a render whose data had no html. Loaded checks
        /// it before navigating.
        /// </summary>
        string _content;
        string _fileName;

        public StaticHtml(PageItem PageItem, MainPage Owner)
            : base(PageItem, Owner)
        {
            _web = new WebBrowser();
            _web.Navigating += new EventHandler<NavigatingEventArgs>(_web_Navigating);
            _web.Loaded += new RoutedEventHandler(_web_Loaded);
        }


        void _web_Navigating(object sender, NavigatingEventArgs e)
        {
            // Only absolute URIs are intercepted, so the relative local file still loads in the
            // control.
            if (e.Uri != null && e.Uri.IsAbsoluteUri)
            {
                if(!e.Uri.AbsoluteUri.StartsWith("res://ieframe.dll"))
                    _mainPage.ShowURL(e.Uri.AbsoluteUri);
                e.Cancel = true;
            }
        }

        void _web_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!string.IsNullOrEmpty(_content))
                {
                    _web.Navigate(new Uri( _fileName, UriKind.Relative));
                }
            }
            catch
            {

            }
        }

        void renderHTML(string dataStr)
        {
            IDictionary<string, object> data = MainPage.jSer.DeserializeObject(dataStr) as IDictionary<string, object>;

            // Reset first, so data without html also stops Loaded from navigating to the file of
            // an earlier render.
            _content = null;
            if (data.ContainsKey("html"))
                _content = (string)data["html"];
            if (string.IsNullOrEmpty(_content))
                return;

            _content = @"<HTML xmlns=""http://www.w3.org/1999/xhtml""><head><meta http-equiv=Content-Type content=""text/html; charset=UTF-8""><meta name=""viewport"" content=""width=device-width, initial-scale=1.0, maximum-scale=1.0, user-scalable=0;""></head><body style='background:url(""" + MainPage.AppCreator.BackgroundImageURL + @""");'>" + _content + @"</body></HTML>";

            // For page id "p7", the file is _pagesFolder + "p7_staticHtml.html". A later render
            // for the same page overwrites it.
            _fileName = _pagesFolder + _pageItem.PageId + "_staticHtml.html";

            // Runs after the save finishes, so navigation happens only once the file exists.
            // Navigation errors are swallowed.
            RunWorkerCompletedEventHandler cb = (s, e) =>
            {
                try
                {
                    _web.Navigate(new Uri(_fileName, UriKind.Relative));
                }
                catch
                {

                }
            };

            ResourcesManager.SaveStringToFile(_fileName, _content, cb);       
        }

        override public void GetPanoramaContent()
        {
            _pageItem.PanoramaItem.Content = _web;
        }

        public override bool ProcessCommand(string command)
        {
            bool retVal = true;
            // Here we'll receive command from browser. Usually the format of the command is:
            // commandName;argumets...
            // We need to split the command string to commandName and arguments:

            int n = command.IndexOf(';');
            // The command must contain ';'. For "renderHTML;{...}", n is 10, so command becomes
            // "renderHTML" and arguments becomes the JSON after the semicolon.
            string arguments = command.Substring(n + 1);
            command = command.Substring(0, n);

            switch (command)
            {
                case "renderHTML":
                    // The argument "Failure" shows a message box and leaves the current page as it
                    // is.
                    if (arguments == "Failure")
                    {
                        System.Windows.MessageBox.Show("Failed to get data");
                        break;
                    }
                    renderHTML(arguments);
                    break;
                default:
                    // Commands this page does not know return false.
                    retVal = false;
                    break;
            }
            return retVal;
        }
    }
}
