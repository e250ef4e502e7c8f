/*
 * The start, standing in for the phone itself: it does the phone's part of running the app and no
 * more. It loads the app, creates its App, raises Launching, navigates the root frame to the
 * manifest's DefaultTask page and runs the UI loop, reading commands a line at a time from the
 * file named on the command line (else from standard input):
 *   notify TEXT   the main page's script calls window.external.notify(TEXT)
 *   tap X         a tap on the element named X, else showing the text X, else a link with the
 *                 text X in rich text, else in a page a WebBrowser shows, else the shown app
 *                 bar's button X
 *   swipe X DX    a horizontal swipe of DX pixels on the element named X
 *   accel X Y Z   every started accelerometer reads (X, Y, Z)
 *   select X      the panorama or pivot moves to its item with header X
 *   back          the hardware Back key
 *   wait MS       MS milliseconds pass on the UI loop, then the app's workers finish and what
 *                 they posted runs
 *   screen        prints the tree under RootVisual (names, texts, Collapsed, backgrounds, Busy,
 *                 a map's centre),
 *                 then the shown application bar's buttons
 *   #...          a comment
 * Options: --fresh starts as a new install; --query 'a=1&b=2' adds a query to the start page's Uri.
 * A tap lands on the innermost element that fills X; the text an image shows is its address, and
 * a rich text box's text is its runs and links in order.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Xml.Linq;
using Microsoft.Devices.Sensors;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Controls.Maps.Core;
using Microsoft.Phone.Shell;

namespace PhoneHost
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            string file = null;
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--query")
                {
                    i++;
                }
                else if (!args[i].StartsWith("--"))
                {
                    file = args[i];
                }
            }
            TextReader input = file != null ? new StreamReader(file) : Console.In;
            return Phone.Run(args, input, Console.Out);
        }
    }

    public static class Phone
    {
        static UILoop _loop;

        /// <summary>
        /// Runs the app as the phone would, driven by the lines of input; writes what the phone
        /// shows to output. Returns the exit code.
        /// </summary>
        public static int Run(string[] args, TextReader input, TextWriter output)
        {
            PhoneLog.Writer = output;
            int query = Array.IndexOf(args, "--query");
            if (args.Contains("--fresh"))
            {
                IsolatedStorageFile.GetUserStoreForApplication().Remove();
            }

            // No sensor of an app run before in this process reads for this one.
            Accelerometer.Started.Clear();
            _loop = UILoop.Start();
            Assembly app = Assembly.Load("CyreZo");
            Activator.CreateInstance(app.GetTypes().First(t => typeof(Application).IsAssignableFrom(t)));
            PhoneApplicationService.Current.RaiseLaunching();

            XElement manifest = XElement.Load(Path.Combine(AppContext.BaseDirectory, "Properties", "WMAppManifest.xml"));
            string page = manifest.Descendants("DefaultTask").First().Attribute("NavigationPage").Value;
            string uri = "/" + page + (query >= 0 ? "?" + args[query + 1] : "");
            PhoneApplicationFrame.Current.Navigate(new Uri(uri, UriKind.Relative));
            _loop.RunPending();

            string line;
            while (!_loop.Ended && (line = input.ReadLine()) != null)
            {
                line = line.Trim();
                if (line.Length == 0 || line.StartsWith("#"))
                {
                    continue;
                }
                int space = line.IndexOf(' ');
                string verb = space < 0 ? line : line.Substring(0, space);
                string arg = space < 0 ? "" : line.Substring(space + 1);
                Execute(verb, arg, output);
                _loop.RunPending();
            }
            Wait(TimeSpan.FromSeconds(2));
            if (_loop.EndedBy != null)
            {
                output.WriteLine("App ended: " + _loop.EndedBy.GetType().Name + ": " + _loop.EndedBy.Message);
            }
            output.Flush();
            return 0;
        }

        static void Execute(string verb, string arg, TextWriter output)
        {
            switch (verb)
            {
                case "notify":
                    Find<WebBrowser>(w => w.Name == "web_appbase").RaiseScriptNotify(arg);
                    break;
                case "tap":
                    Tap(arg, output);
                    break;
                case "swipe":
                    string[] swipe = arg.Split(' ');
                    TouchInput.Swipe(Find<FrameworkElement>(e => e.Name == swipe[0]), double.Parse(swipe[1]), 0);
                    break;
                case "accel":
                    double[] reading = arg.Split(' ').Select(double.Parse).ToArray();
                    foreach (Accelerometer accelerometer in Accelerometer.Started.ToArray())
                    {
                        accelerometer.RaiseReading(reading[0], reading[1], reading[2]);
                    }
                    break;
                case "select":
                    if (!Elements().OfType<Panorama>().Any(p => p.SelectHeader(arg)) && !Elements().OfType<Pivot>().Any(p => p.SelectHeader(arg)))
                    {
                        output.WriteLine("No item " + arg);
                    }
                    break;
                case "back":
                    if (PhoneApplicationFrame.Current.PressBack())
                    {
                        _loop.End(null);
                    }
                    break;
                case "wait":
                    Wait(TimeSpan.FromMilliseconds(int.Parse(arg)));
                    break;
                case "screen":
                    Print(Application.Current.RootVisual, 0, output);
                    ApplicationBar bar = ShownApplicationBar();
                    if (bar != null)
                    {
                        output.WriteLine("ApplicationBar" + string.Concat(bar.Buttons.Cast<ApplicationBarIconButton>().Select(b => " \"" + b.Text + "\"")));
                    }
                    break;
                default:
                    output.WriteLine("Unknown command " + verb);
                    break;
            }
        }

        // The time passes on the UI loop (none once the app has ended); then the workers the app
        // started have finished too, as they would have on the phone, and what they posted runs.
        static void Wait(TimeSpan time)
        {
            _loop.RunFor(time);
            // What a worker posted may start another worker, as a page reads its saved files one
            // after another: those finish too, within the same ten seconds.
            Stopwatch waited = Stopwatch.StartNew();
            do
            {
                _loop.WaitForOperations(TimeSpan.FromSeconds(10) - waited.Elapsed);
                _loop.RunPending();
            }
            while (_loop.Busy && waited.Elapsed < TimeSpan.FromSeconds(10));
        }

        static void Tap(string target, TextWriter output)
        {
            UIElement element = Find<FrameworkElement>(e => e.Name == target) ?? Find<FrameworkElement>(e => Text(e) == target);
            if (element != null)
            {
                // The finger lands on the innermost element that fills the one found: its only child.
                while (VisualTreeHelper.GetChildrenCount(element) == 1)
                {
                    element = (UIElement)VisualTreeHelper.GetChild(element, 0);
                }
                TouchInput.Tap(element);
                return;
            }
            Hyperlink link = Elements().OfType<RichTextBox>().SelectMany(r => r.Blocks.OfType<Paragraph>()).SelectMany(p => Links(p.Inlines)).FirstOrDefault(l => InlinesText(l.Inlines) == target);
            if (link != null)
            {
                link.RaiseClick();
                return;
            }
            if (Elements().OfType<WebBrowser>().Any(w => w.FollowLink(target)))
            {
                return;
            }
            ApplicationBar bar = ShownApplicationBar();
            if (bar != null)
            {
                foreach (ApplicationBarIconButton button in bar.Buttons)
                {
                    if (button.Text == target)
                    {
                        button.PerformClick();
                        return;
                    }
                }
            }
            output.WriteLine("Nothing to tap: " + target);
        }

        static IEnumerable<Hyperlink> Links(InlineCollection inlines)
        {
            foreach (Span span in inlines.OfType<Span>())
            {
                if (span is Hyperlink)
                {
                    yield return (Hyperlink)span;
                }
                foreach (Hyperlink link in Links(span.Inlines))
                {
                    yield return link;
                }
            }
        }

        // The text of runs and links, in order.
        static string InlinesText(InlineCollection inlines)
        {
            return string.Concat(inlines.Select(i => i is Run ? ((Run)i).Text : i is Span ? InlinesText(((Span)i).Inlines) : ""));
        }

        // The current page's application bar while it is shown, else null.
        static ApplicationBar ShownApplicationBar()
        {
            PhoneApplicationPage page = PhoneApplicationFrame.Current.Content as PhoneApplicationPage;
            return page != null && page.ApplicationBar != null && page.ApplicationBar.IsVisible ? page.ApplicationBar : null;
        }

        static T Find<T>(Func<T, bool> match) where T : class
        {
            return Elements().OfType<T>().FirstOrDefault(match);
        }

        static IEnumerable<DependencyObject> Elements()
        {
            List<DependencyObject> all = new List<DependencyObject>();
            if (Application.Current.RootVisual != null)
            {
                Collect(Application.Current.RootVisual, all);
            }
            return all;
        }

        static void Collect(DependencyObject element, List<DependencyObject> all)
        {
            all.Add(element);
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(element); i++)
            {
                Collect(VisualTreeHelper.GetChild(element, i), all);
            }
        }

        // The text an element shows: its Text, or a Content or Header that is not an element, or the
        // address of the image it shows (a Source that is text or a bitmap's address), or the
        // paragraphs of a rich text box.
        static string Text(DependencyObject element)
        {
            if (element is RichTextBox)
            {
                return string.Join("\n", ((RichTextBox)element).Blocks.OfType<Paragraph>().Select(p => InlinesText(p.Inlines)));
            }
            foreach (string name in new[] { "Text", "Content", "Header", "Source" })
            {
                PropertyInfo property = element.GetType().GetProperty(name);
                object value = property != null ? property.GetValue(element, null) : null;
                if (value is BitmapImage && ((BitmapImage)value).UriSource != null)
                {
                    value = ((BitmapImage)value).UriSource.OriginalString;
                }
                if (value != null && !(value is UIElement) && (name != "Source" || value is string))
                {
                    return value.ToString();
                }
            }
            return null;
        }

        static void Print(DependencyObject element, int depth, TextWriter output)
        {
            if (element == null)
            {
                return;
            }
            string line = new string(' ', depth * 2) + element.GetType().Name;
            FrameworkElement fe = element as FrameworkElement;
            if (fe != null && !string.IsNullOrEmpty(fe.Name))
            {
                line += " Name=" + fe.Name;
            }
            string text = Text(element);
            if (text != null)
            {
                line += " \"" + text + "\"";
            }
            UIElement ui = element as UIElement;
            if (ui != null && ui.Visibility == Visibility.Collapsed)
            {
                line += " Collapsed";
            }
            PropertyInfo background = element.GetType().GetProperty("Background");
            object brush = background != null ? background.GetValue(element, null) : null;
            if (brush is SolidColorBrush)
            {
                line += " Background=" + ((SolidColorBrush)brush).Color;
            }
            else if (brush is ImageBrush && ((ImageBrush)brush).ImageSource != null)
            {
                line += " Background=image";
            }
            if (element is ProgressBar && ((ProgressBar)element).IsIndeterminate)
            {
                line += " Busy";
            }
            MapBase map = element as MapBase;
            if (map != null && map.Center != null)
            {
                line += " Center=" + map.Center.Latitude.ToString(CultureInfo.InvariantCulture) + "," + map.Center.Longitude.ToString(CultureInfo.InvariantCulture);
            }
            output.WriteLine(line);
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(element); i++)
            {
                Print(VisualTreeHelper.GetChild(element, i), depth + 1, output);
            }
        }
    }
}
