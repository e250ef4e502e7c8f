/*
 * Runs a phone page whose hidden web browser loads the app's HTML and script, and turns the app
 * data it reports into native panorama pages. On load, the page builds the navigator and app
 * creator and then builds the app at once from a bundled data dump when no saved app data exists.
 * Otherwise it shows a loading popup and waits for the browser's "createApp" message. Script
 * messages arrive in browser_ScriptNotify and are split at the first ';' into a command name and
 * its arguments. Native-to-script calls are queued by RunBrowserCommand and sent one per second by
 * a timer, but only after the browser sends "BrowserAcceptsCommands". Each panorama selection
 * starts a 1.5 second timer that loads the pages around the selected one.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Device.Location;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Navigation;
using System.Windows.Threading;
using System.Xml.Linq;
using Conduit.Mobile.JSON;
using CyreZo.Animations;
using Microsoft.Devices.Sensors;
using Microsoft.Phone.Tasks;
using System.Windows.Input;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using Microsoft.Phone.Net.NetworkInformation;
using System.Windows.Resources;
using System.Diagnostics;

namespace CyreZo
{
    public partial class MainPage : PhoneApplicationPage
    {
        /// <summary>
        /// Shared serializer that turns the bundled data dump text into nested dictionaries.
        /// </summary>
        public static readonly JavaScriptSerializer jSer = new JavaScriptSerializer();
        /// <summary>
        /// Stays null until a navigation arrives with query parameters; OnNavigatedTo then fills it
        /// with every query pair.
        /// </summary>
        public static Dictionary<string, string> PushNotificationData = null;

        /// <summary>
        /// Log appends each timestamped line here, separated by CRLF.
        /// </summary>
        static string logStr = "";
        /// <summary>
        /// Cycles through 1..7 and then 0, because Log resets it once it passes 7.
        /// </summary>
        static int logcount = 0;

        public string SocialInfoStr { get; set; }
        public WebBrowser MainBrowser { get { return web_appbase; } }
        public WebBrowser ExternalWebBrowser { get { return externalBrowser; } }
        public bool IsPanoramaManipulating { get { return _isPanoramaManipulating; } }
        /// <summary>
        /// Setting this to true restores the splash background, stops delivery of queued browser
        /// commands and clears the app and its data; setting it to false shows the loading popup.
        /// </summary>
        public bool ExperienceMode
        {
            get { return _experienceMode; }
            set 
            { 
                _experienceMode = value;
                if (_experienceMode)
                {
                    this._SetDefaultBackgroundImage();
                    _browserAcceptCommands = false;
                    _browserCommandsTimer.Stop();
                    
                    AppCreator.ClearApp();
                    AppCreator.ClearAppData();

                    // The field is already true here, so ShowProgress forces popup mode and both
                    // calls remove the loading popup.
                    ShowProgress(false);
                    ShowProgress(false, usePopup: true);
                }
                else
                {
                    ShowProgress(true, usePopup: true);
                }
            }
        }
        /// <summary>
        /// While true, GoBack consumes the back key.
        /// </summary>
        public static bool IsAnimating { get; set; }
        public MediaPlayer MediaPlayer { get { return _mediaPlayer; } }


        /// <summary>
        /// Static so other code can reach the current page's creator and navigator through
        /// MainPage; PhoneApplicationPage_Loaded replaces both each time it runs.
        /// </summary>
        static AppCreator _appCreator;
        static PagesNavigator _pageNavigator;

        public static AppCreator AppCreator { get { return _appCreator; } }
        public static PagesNavigator PagesNavigator { get { return _pageNavigator; } }

        bool _isPanoramaManipulating = false;
        NativeExecution _native;
        /// <summary>
        /// Horizontal drag distance beyond which panorama_ManipulationDelta stops the pending
        /// page-loading timer.
        /// </summary>
        private const double SWIPE_TRESHOLD = 90;
        private const string RECEIVER_ID = "receiverId";
        private const string RECEIVER_MESSAGE = "message";
        /// <summary>
        /// Script function that sendMessage invokes in the receiving browser, with the message and
        /// the sender's page id as arguments.
        /// </summary>
        private const string RECEIVER_FUNCTION = "msgReceiverEventListener";
        /// <summary>
        /// True while the external browser is slid in; GoBack then closes it instead of navigating
        /// between pages.
        /// </summary>
        bool shouldSlideRight;
        MediaPlayer _mediaPlayer;
        /// <summary>
        /// Gate for the command timer; set by the "BrowserAcceptsCommands" message and cleared by
        /// ExperienceMode.
        /// </summary>
        bool _browserAcceptCommands = false;
        DispatcherTimer _browserCommandsTimer;
        /// <summary>
        /// Set by ShowURL and invoked once by the next back key press, which then clears it.
        /// </summary>
        EventHandler _cbExternalBrowserClosed = null;
        bool _experienceMode = false;
        /// <summary>
        /// Set when the app was built from the bundled dump, so a later "createApp" message only
        /// saves the data and does not rebuild the pages.
        /// </summary>
        bool _dumpUsed = false;
        
        /// <summary>
        /// A single instance reused by ShowProgress, which attaches it to LayoutRoot and detaches
        /// it again.
        /// </summary>
        PopupLoadingControl loading = new PopupLoadingControl();

        /// <summary>
        /// On each tick, sends at most one queued command: the first element is the script function
        /// and the rest are its arguments. For example,
        /// {"conduit_fireEventForPage","pageSelected","home"} calls
        /// conduit_fireEventForPage("pageSelected","home"). The item is dequeued before the call,
        /// so a call that throws is not retried.
        /// </summary>
        private void _CreateBrowserCommandsTimer()
        {
            _browserCommandsTimer = new DispatcherTimer();
            _browserCommandsTimer.Interval = TimeSpan.FromSeconds(1);
            _browserCommandsTimer.Tick += (s, e) =>
            {
                try
                {
                    if (_browserAcceptCommands && _browserCommandQueue.Count > 0)
                    {
                        string[] items = _browserCommandQueue.Dequeue();
                        string fName = items[0];
                        // Yields every element after the first; a one-element entry gives an empty
                        // argument array.
                        string[] args = items.Skip(1).Take(items.Count() - 1).ToArray(); ;
                        web_appbase.InvokeScript(fName, args);
                    }
                }
                catch (Exception x)
                {
                }
            };
        }

        /// <summary>
        /// Applies the splash image only if the resource exists; CreateOptions None makes the
        /// bitmap load at once rather than lazily.
        /// </summary>
        private void _SetDefaultBackgroundImage()
        {
            Uri splashUri = new Uri("SplashScreenImage.jpg", UriKind.Relative);
            if (Application.GetResourceStream(splashUri) != null)
            {
                ImageBrush brush = new ImageBrush();
                brush.ImageSource = new BitmapImage(splashUri) { CreateOptions = BitmapCreateOptions.None };
                LayoutRoot.Background = brush;
            }
        }

        /// <summary>
        /// Detaches the brush, clears its source and clears the bitmap's UriSource so the splash
        /// image is no longer referenced once the app pages replace it.
        /// </summary>
        private void _RemoveDefaultBackgroundImage()
        {
            ImageBrush brush = LayoutRoot.Background as ImageBrush;
            if (brush != null)
            {
                BitmapImage image = brush.ImageSource as BitmapImage;
                LayoutRoot.Background = null;
                brush.ImageSource = null;
                image.UriSource = null;
            }
        }

        /// <summary>
        /// The command timer is created before the browser can send "BrowserAcceptsCommands". The
        /// "appbase" tag is the page id that sendMessage reports when the main browser sends a
        /// message.
        /// </summary>
        public MainPage()
        {
            InitializeComponent();
            tbMemTracker.Visibility = Visibility.Collapsed;
            _CreateBrowserCommandsTimer();
            PageItem appBasePageItem = new PageItem() { PageId = "appbase" };
            web_appbase.Tag = appBasePageItem;
            _native = new NativeExecution(ref web_appbase, this);
            
            _mediaPlayer = new MediaPlayer(this, MediaPlayGrid);
            _mediaPlayer.IsVisible = false;
            // Lets the loading popup cover both rows of LayoutRoot when ShowProgress attaches it.
            Grid.SetRowSpan(loading, 2);

            this._SetDefaultBackgroundImage();
        }
        /// <summary>
        /// Each entry is a script function name followed by its arguments; RunBrowserCommand fills
        /// the queue and the command timer drains it.
        /// </summary>
        Queue<string[]> _browserCommandQueue = new Queue<string[]>();
        #region Load web resources
        /// <summary>
        /// Navigates to the start page as soon as loading reports 10 percent, without waiting for
        /// completion.
        /// </summary>
        void isoLoader_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            if (e.ProgressPercentage == 10)
            {
                web_appbase.Navigate(new Uri("www/index.html", UriKind.Relative));
            }
        }

        /// <summary>
        /// Navigates only if the progress handler has not already set a source, so the start page
        /// is normally loaded once.
        /// </summary>
        void isoLoader_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            Log("Web resources loaded. Loading HTML");
            if (web_appbase.Source == null)
            {
                web_appbase.Navigate(new Uri("www/index.html", UriKind.Relative));

            }
        }
        #endregion

        /// <summary>
        /// Reads the bundled www/data_dump.txt and keeps only its "result" object. It then copies
        /// result.layout.meta.header to result["header"] and result.layout.meta.bgImage to
        /// result["background_image_url"]. The returned dictionary has the shape that createApp
        /// takes. If the resource is absent, the result is null.
        /// </summary>
        IDictionary<string, object> GetDataDump()
        {
            IDictionary<string, object> dump = null;

            try
            {
                StreamResourceInfo info = App.GetResourceStream(new Uri("www/data_dump.txt", UriKind.Relative));

                if (info != null)
                {
                    StreamReader reader = new StreamReader(info.Stream);
                    string dumpStr = reader.ReadToEnd();
                    reader.Close();

                    dump = jSer.DeserializeObject(dumpStr) as IDictionary<string, object>;
                    dump = dump["result"] as IDictionary<string, object>;

                    IDictionary<string, object> layout = dump["layout"] as IDictionary<string, object>;
                    layout = layout["meta"] as IDictionary<string, object>;
                    string bg = layout["bgImage"] as string;
                    layout = layout["header"] as IDictionary<string, object>;

                    dump["header"] = layout;
                    dump["background_image_url"] = bg;
                }
            }
            catch
            {
            }
            return dump;
        }

        /// <summary>
        /// The dump is only consulted when no saved app data file exists, so data saved by an
        /// earlier "createApp" message takes precedence. Web resources are loaded in both cases,
        /// because the browser still runs the app's script and receives commands.
        /// </summary>
        void LoadData()
        {
            IDictionary<string, object> dump = null;

            if (!ResourcesManager.FileExist(AppCreator.AppDataFileName)) 
            {
                dump = GetDataDump();
            }

            if (dump != null)
            {
                Log("Loading from data dump");
                _dumpUsed = true;
                web_appbase.Visibility = Visibility.Collapsed;
                panorama.Visibility = Visibility.Visible;
                createApp(dump);
            }
            else
            {
                ShowProgress(true, usePopup: true);
            }


            Log("Loading web resources");
            ResourcesManager.LoadWebResources(isoLoader_ProgressChanged, isoLoader_RunWorkerCompleted);
        }

        

        /// <summary>
        /// The navigator and creator must exist before LoadData, because building from the dump
        /// uses _appCreator. If that build finished synchronously, the first page is selected here;
        /// otherwise the appCreated callback does it.
        /// </summary>
        void PhoneApplicationPage_Loaded(object sender, RoutedEventArgs e)
        {
            Log("MainPage loaded");
            _pageNavigator = new PagesNavigator(PagesRoot, panorama);
            
            _appCreator = new AppCreator(this, browser_ScriptNotify, appCreated);
            Log("Loading Data");
            this.LoadData();

            if (_appCreator.IsAppCreated)
            {
                SelectPanoramaItem(0);
            }
        }

        /// <summary>
        /// Copies each query pair into PushNotificationData and shows them in one message box, one
        /// "key: value" per line; for example, ?a=1&amp;b=2 shows "a: 1" and "b: 2".
        /// </summary>
        protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            if (this.NavigationContext.QueryString.Count > 0)
            {
                string msg = "";
                PushNotificationData = new Dictionary<string, string>();
                foreach (string key in this.NavigationContext.QueryString.Keys)
                {
                    PushNotificationData[key] = this.NavigationContext.QueryString[key];
                    msg += key + ": " + PushNotificationData[key] + "\r\n";
                }
                MessageBox.Show(msg);
            }
        }
        /// <summary>
        /// Completion callback given to AppCreator; it focuses the first page and clears the
        /// progress indicator.
        /// </summary>
        void appCreated(object sender, EventArgs e)
        {
            SelectPanoramaItem(0);
            ShowProgress(false);
        }

        /// <summary>
        /// Builds from the JSON text sent by the browser; exceptions from creation are caught here.
        /// </summary>
        void createApp(string dataStr)
        {
            try
            {
                this._RemoveDefaultBackgroundImage();
                _appCreator.CreateApp(dataStr);
            }
            catch (Exception x)
            {
            }
        }
        /// <summary>
        /// Builds from the dictionary produced by GetDataDump; exceptions from creation are caught
        /// here.
        /// </summary>
        void createApp(IDictionary<string, object> appData)
        {
            try
            {
                this._RemoveDefaultBackgroundImage();
                _appCreator.CreateApp(appData);
            }
            catch (Exception x)
            {
            }
        }

        /// <summary>
        /// Finds the panorama item whose PageItem has the given id and passes the command to its
        /// controller. It then marks the page as loaded in the browser, so _SelectPageInBrowser
        /// stops firing "pageSelected" for it. If no page matches, the lookup leaves pi null and
        /// the exception is caught.
        /// </summary>
        void pageCommand(string pageId, string command)
        {
            // a command sent without parameters still gets the separator each page splits on
            if (command.IndexOf(';') < 0)
                command += ";";
            try
            {
                PageItem pi = null;
                foreach (var item in panorama.Items)
                {
                    PageItem x = (item as PanoramaItem).Tag as PageItem;
                    if (x.PageId == pageId)
                    {
                        pi = x;
                        break;
                    }
                }
                pi.PageController.ProcessCommand(command);
                pi.PageController.IsLoadedInBrowser = true;
            }
            catch
            {
            }
            // Runs whether or not the page was found, stopping the activity notification through
            // the native command path.
            _native.ProcessJavascriptCommand("Notification.Activity;Stop");
        }

        /// <summary>
        /// Expects "target:message" and splits at the first ':', so the message itself may contain
        /// colons. For example, "news:hi" sent from the main browser finds the WebBrowser named
        /// "web_news" and calls msgReceiverEventListener("hi","appbase") in it. If no browser has
        /// that name, nothing happens.
        /// </summary>
        void sendMessage(Microsoft.Phone.Controls.WebBrowser sender, string argsStr)
        {
            string fromPageId = ((PageItem)sender.Tag).PageId;
            int separatorIndex = argsStr.IndexOf(':');
            string receiverId = "web_" + argsStr.Substring(0, separatorIndex);
            WebBrowser receiver = LayoutRoot.FindVisualChild<WebBrowser>((w) => w.Name == receiverId);
            string msg = argsStr.Substring(separatorIndex + 1);

            if (receiver != null)
            {
                string[] args = { msg, fromPageId };
                receiver.InvokeScript(RECEIVER_FUNCTION, args);
            }
        }
        
        /// <summary>
        /// Splits the notification at its first ';'. For example, "PageCommand;home;refresh" gives
        /// the command "PageCommand" and the arguments "home;refresh", which the PageCommand case
        /// splits again into page "home" and command "refresh".
        /// </summary>
        void browser_ScriptNotify(object sender, NotifyEventArgs e)
        {
            WebBrowser wb = sender as WebBrowser;

            string shortValue = e.Value;
            string pageId;

            if (shortValue.Length > 100) shortValue = e.Value.Substring(0, 50) + " ... " + e.Value.Substring(e.Value.Length - 50, 50) + "\r\n";
            try
            {
                string val = e.Value;
                // Appending ';' lets argument-free messages such as "BrowserAcceptsCommands" split
                // into a name and an empty argument string.
                if (val.IndexOf(';') < 0)
                    val += ";";
                int separatorIndex = val.IndexOf(';');
                string argsStr = val.Substring(separatorIndex + 1);
                val = val.Substring(0, separatorIndex);

                switch (val)
                {
                    // The data is always saved, so the next launch's LoadData finds the file and
                    // skips the dump. The pages are only built here when they were not already
                    // built from the dump, and the main browser is then collapsed and shrunk to
                    // zero size.
                    case "createApp":
                        {
                            // save app data to file
                            ResourcesManager.SaveStringToFile(AppCreator.AppDataFileName, argsStr);

                            if (!_dumpUsed)
                            {
                                ShowProgress(true, usePopup: true);

                                web_appbase.Visibility = Visibility.Collapsed;
                                web_appbase.Width = 0;
                                web_appbase.Height = 0;

                                panorama.Visibility = Visibility.Visible;
                            
                                this.createApp(argsStr);
                            }

                            break;
                        }
                    case "sendMessage":
                        {
                            sendMessage(wb, argsStr);
                            break;
                        }
                    case "log":
                        {
                            Log(" Message: " + argsStr);
                            break;
                        }
                    // The arguments must be "pageId;command"; the loading popup is removed before
                    // the page handles the command.
                    case "PageCommand":
                        {
                            int i = argsStr.IndexOf(';');
                            pageId = argsStr.Substring(0, i);
                            argsStr = argsStr.Substring(i + 1);

                            ShowProgress(false, usePopup: true);
                            pageCommand(pageId, argsStr);
                            break;
                        }
                    // Commands queued before this message wait in the queue; from now on the timer
                    // sends one per second.
                    case "BrowserAcceptsCommands":
                        {
                            _browserAcceptCommands = true;
                            _browserCommandsTimer.Start();
                            break;
                        }
                    // Unrecognised commands go to native handling with the full original value,
                    // including the command name.
                    default:
                        {
                            _native.ProcessJavascriptCommand(e.Value);
                            break;
                        }
                }
            }
            catch (Exception ex)
            {
            }
        }


        /// <summary>
        /// Unsubscribes itself, so each subscription triggers "deviceReady" only once, called with
        /// a single empty string argument.
        /// </summary>
        void WebBrowser_LoadCompleted(object sender, NavigationEventArgs e)
        {
            WebBrowser wb = sender as WebBrowser;
            wb.LoadCompleted -= WebBrowser_LoadCompleted;
            try
            {
                Log("Device ready for JS");
                wb.InvokeScript("deviceReady", new[] { "" });
            }
            catch (Exception x)
            {
            }
        }

        /// <summary>
        /// Passes a synthetic event, with the item at the index as the only added item, straight to
        /// the selection handler; panorama.SelectedIndex itself is not changed. An out-of-range
        /// index is caught.
        /// </summary>
        private void SelectPanoramaItem(int index)
        {
            try
            {
                SelectionChangedEventArgs ee = new System.Windows.Controls.SelectionChangedEventArgs(new List<PanoramaItem>(), new List<PanoramaItem>() { panorama.Items[index] as PanoramaItem } );
                this.panorama_SelectionChanged(this.panorama, ee);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Loads a window of count items centred on index, wrapping around the ends, and puts
        /// loading placeholders in the other items. With 5 items, index 0 and count 3, the first
        /// loop visits items 4, 0 and 1. The second loop has first = -1 and last = 1: items 2 and 3
        /// get placeholders, and item 4 is kept because 4 &lt; first + 5 fails.
        /// </summary>
        private void showPanoramaItems(int index, int count)
        {
            PanoramaItem p;
            int i = index - count / 2;
            // Capping at the item count keeps a short panorama from visiting the same item twice;
            // with 2 items and count 3, only items 1 and 0 are visited.
            int n = count < panorama.Items.Count ? count : panorama.Items.Count;
            while (n > 0)
            {
                int j = i;
                if (j < 0) j += panorama.Items.Count;
                if (j >= panorama.Items.Count) j -= panorama.Items.Count;

                p = panorama.Items[j] as PanoramaItem;
                PageItem page = p.Tag as PageItem;

                if (p.Content == null || Utils.IsLoadingContent(p.Content))
                {
                    page.PageController.GetPanoramaContent();
                }

                n--;
                i++;
            }

            int first = index - count / 2;
            int last = index + count / 2;

            for (int j = 0; j < panorama.Items.Count; j++)
            {
                if (j < first || j > last)
                {
                    // Excludes positions that are inside the window once it wraps around, such as
                    // the last item when index is 0.
                    if (j < first + panorama.Items.Count && j > last - panorama.Items.Count)
                    {
                        p = panorama.Items[j] as PanoramaItem;
                        if (!Utils.IsLoadingContent(p.Content))
                        {
                            p.Content = Utils.CreateLoadingContent();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A horizontal drag of more than 90 stops the pending load, which then waits until the
        /// next selection change starts the timer again.
        /// </summary>
        private void panorama_ManipulationDelta(object sender, System.Windows.Input.ManipulationDeltaEventArgs e)
        {
            _isPanoramaManipulating = true;
            if (Math.Abs(e.CumulativeManipulation.Translation.X) > SWIPE_TRESHOLD)
            {
                manipulationTimer.Stop();
            }
        }

        private void panorama_ManipulationCompleted(object sender, System.Windows.Input.ManipulationCompletedEventArgs e)
        {
            _isPanoramaManipulating = false;
        }

        /// <summary>
        /// Makes sure the timer's Tick handler is attached only once.
        /// </summary>
        bool firstTime = true;

        /// <summary>
        /// Delay between a selection change and loading the neighbouring pages and notifying the
        /// browser.
        /// </summary>
        DispatcherTimer manipulationTimer = new DispatcherTimer() { Interval = TimeSpan.FromMilliseconds(1500) };
        List<PageItem> pagesWaiting = new List<PageItem>();

        /// <summary>
        /// Hides the application bar, moves focus from the removed page to the added page and
        /// starts the load timer. The tick uses panorama.SelectedIndex at that moment, not the item
        /// in the event arguments.
        /// </summary>
        private void panorama_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ApplicationBar.IsVisible = false;
            
            if (e.RemovedItems.Count > 0)
            {
                PanoramaItem pitem = e.RemovedItems[0] as PanoramaItem;
                PageItem page = pitem.Tag as PageItem;
                page.PageController.PageLostFocus();
            }
            if (e.AddedItems.Count > 0)
            {
                PanoramaItem pitem = e.AddedItems[0] as PanoramaItem;
                PageItem page = pitem.Tag as PageItem;
                page.PageController.PageGotFocus();
            }

            if (firstTime)
            {
                manipulationTimer.Tick += (s, ea) =>
                {
                    try
                    {
                        // Stops itself, so each Start leads to a single load.
                        manipulationTimer.Stop();

                        int index = panorama.SelectedIndex;
                        showPanoramaItems(index, 3);

                        PanoramaItem p = panorama.SelectedItem as PanoramaItem;
                        PageItem page = p.Tag as PageItem;
                        this._SelectPageInBrowser(page);
                    }
                    catch
                    {
                    }
                };
                firstTime = false;
            }

            manipulationTimer.Start();
        }

        /// <summary>
        /// Queues a "pageSelected" event for the page until a PageCommand for it has marked it as
        /// loaded in the browser.
        /// </summary>
        private void _SelectPageInBrowser(PageItem page)
        {
            if (!page.PageController.IsLoadedInBrowser)
            {
                string[] args = { "conduit_fireEventForPage", "pageSelected", page.PageId };
                RunBrowserCommand(args);
            }
        }


        /// <summary>
        /// If the application bar is visible, the first press only hides it and the share popup.
        /// Otherwise GoBack decides whether to cancel the default back navigation, and the bar is
        /// restored from the current page's PageState. Any callback from ShowURL then runs once.
        /// </summary>
        public void PhoneApplicationPage_BackKeyPress(object sender, CancelEventArgs e)
        {
            if (ApplicationBar.IsVisible)
            {
                LayoutRoot.Children.Remove(SharePopup);
                ApplicationBar.IsVisible = false;
                e.Cancel = true;
                return;
            }   

            e.Cancel = this.GoBack();

            PageState pageState = null;
            
            if (PagesNavigator != null && PagesNavigator.CurrentPage != null && PagesNavigator.CurrentPage.Tag != null) 
                pageState = PagesNavigator.CurrentPage.Tag as PageState;

            this.ShowApplicationBar(pageState != null && pageState.ApplicationBarVisible);

            if (_cbExternalBrowserClosed != null) _cbExternalBrowserClosed(null, null);
           
            _cbExternalBrowserClosed = null;
        }


        /// <summary>
        /// Returns true when the back key is handled inside the app. That happens when the external
        /// browser is closed, when the share page is left, or when an animation is running or the
        /// selected page's controller can go back. The last two checks only happen when the
        /// navigator itself can go back.
        /// </summary>
        private bool GoBack()
        {
            bool ret = false;
            try
            {
                SharePopup.Visibility = Visibility.Collapsed;
                if (shouldSlideRight)
                {
                    ret = true;
                    CloseExternalBrowser();
                }
                else if (PagesNavigator.CanGoBack())
                {
                    PanoramaItem p = panorama.SelectedItem as PanoramaItem;
                    PageItem page = p.Tag as PageItem;
                
                    if (PagesNavigator.CurrentPage.Name == "SharePage")
                    {
                        ret = true;
                        PagesNavigator.GoBack();
                        LayoutRoot.Children.Remove(SharePopup);
                    }
                    else if (MainPage.IsAnimating || page.PageController.CanGoBack())
                    {
                        ret = true;
                    }
                }
            }
            catch
            {  
            }
            return ret;
        }

        #region Share

        /// <summary>
        /// The selected page must accept a "share;" command before "socialShare" is queued with the
        /// service number and SocialInfoStr; the click handlers below pass "0", "1" and "2".
        /// </summary>
        void Share(string serviceNumber)
        {
            try
            {
                SharePopup.Visibility = Visibility.Collapsed;
                PanoramaItem p = panorama.SelectedItem as PanoramaItem;
                PageItem page = p.Tag as PageItem;

                bool can = page.PageController.ProcessCommand("share;");
                if (can)
                {
                    string[] args = { "socialShare", serviceNumber, SocialInfoStr };
                    RunBrowserCommand(args);
                }
            }
            catch
            {
            }
        }

        void FacebookShare_Click(object sender, EventArgs e)
        {
            Share("0");
        }

        void TwitterShare_Click(object sender, EventArgs e)
        {
            Share("1");
        }

        void EMailShare_Click(object sender, EventArgs e)
        {
            Share("2");
        }

        /// <summary>
        /// Toggles the share popup; when it is shown, its background is the theme colour at alpha
        /// 180 of 255, so it is translucent white on a white theme and translucent black otherwise.
        /// </summary>
        void ApplicationBarIconButton_Click(object sender, EventArgs e)
        {
            if (SharePopup.Visibility == System.Windows.Visibility.Visible)
            {
                SharePopup.Visibility = Visibility.Collapsed;
            }
            else
            {
                SolidColorBrush brush = Application.Current.Resources["PhoneBackgroundBrush"] as SolidColorBrush;
                
                if (brush.Color == System.Windows.Media.Color.FromArgb(255, 255, 255, 255)) // white
                    SharePopup.Background = new SolidColorBrush(System.Windows.Media.Color.FromArgb(180, 255, 255, 255));
                else // black
                    SharePopup.Background = new SolidColorBrush(System.Windows.Media.Color.FromArgb(180, 0, 0, 0));
                    
                SharePopup.Visibility = System.Windows.Visibility.Visible;
                
            }
        }

        #endregion

        /// <summary>
        /// ExperienceMode forces popup mode. In popup mode, the shared loading control is added to
        /// LayoutRoot when show is true and it has no parent, and any other call removes it.
        /// Otherwise the indeterminate activity indicator is used, but it is kept off while the
        /// media player is shown full size.
        /// </summary>
        public void ShowProgress(bool show, string message = null, bool usePopup = false)
        {
            if (ExperienceMode)
            {
                usePopup = true;
            }
            if (usePopup)
            {
                ActivityIndicator.IsIndeterminate = false;
                // An empty or null message falls back to "Loading ...".
                if (string.IsNullOrEmpty(message)) message = "Loading ...";
                loading.Message = message;
                if (show && loading.Parent == null)
                {
                    LayoutRoot.Children.Add(loading);
                }
                else
                {
                    LayoutRoot.Children.Remove(loading);
                }
            }
            else
            {
                if (_mediaPlayer.IsVisible && !_mediaPlayer.IsMinimized)
                {
                    ActivityIndicator.IsIndeterminate = false;
                    return;
                }
                ActivityIndicator.IsIndeterminate = show;
            }
        }

        /// <summary>
        /// Notified by CloseExternalBrowser when the external browser slides back out.
        /// </summary>
        ISlideRightWatcher slideRightWatcher;

        /// <summary>
        /// Slides the current page out and the external browser in, and sets shouldSlideRight so
        /// the next back press closes the external browser.
        /// </summary>
        public void SlideLeft(ISlideRightWatcher watcher)
        {
            FrameworkElement curr = _pageNavigator.CurrentPage;
            SlideAnimation.SlideLeft(curr, externalBrowser, null);
            slideRightWatcher = watcher;
            shouldSlideRight = true;
            this.ShowApplicationBar(false);
        }

        /// <summary>
        /// The URL must be absolute, because the single-argument Uri constructor rejects relative
        /// strings; the Uri is built before sliding, so a bad URL leaves the view unchanged.
        /// </summary>
        public void ShowURL(string url, EventHandler cbExternalBrowserClosed = null)
        {
            try
            {
                Uri uriAddress = new Uri(url);
                SlideLeft(null);
                externalBrowser.Navigate(uriAddress);
                _cbExternalBrowserClosed = cbExternalBrowserClosed;
            }
            catch 
            {
            }
        }

        /// <summary>
        /// Slides the external browser out, notifies the watcher and navigates the browser to an
        /// empty string so the previous page is unloaded.
        /// </summary>
        public void CloseExternalBrowser(EventHandler cbBrowserClosed = null)
        {
            shouldSlideRight = false;
            FrameworkElement curr = _pageNavigator.CurrentPage;
            SlideAnimation.SlideRight(externalBrowser, curr, cbBrowserClosed);
            if (slideRightWatcher != null) slideRightWatcher.PageSlidRight();
            externalBrowser.NavigateToString("");
        }

        /// <summary>
        /// Restores the main browser to the page size after createApp shrank it to zero.
        /// </summary>
        public void ShowMainBrowser()
        {
            web_appbase.Height = this.ActualHeight;
            web_appbase.Width = this.ActualWidth;
            web_appbase.Visibility = Visibility.Visible;
        }
        /// <summary>
        /// Showing adds the share button only if the bar has no buttons and attaches the popup only
        /// once. Hiding clears the buttons, so the next show creates the button again.
        /// </summary>
        public void ShowApplicationBar(bool Show)
        {
            ApplicationBar.IsVisible = Show;

            if (Show)
            {
                if (ApplicationBar.Buttons.Count == 0)
                    this.AddShareButtonToApplicationBar();

                if (SharePopup.Parent == null)
                    LayoutRoot.Children.Add(SharePopup);
            }
            else
            {
                LayoutRoot.Children.Remove(SharePopup);
                ApplicationBar.Buttons.Clear();
            }
        }

        public void AddShareButtonToApplicationBar()
        {
                ApplicationBarIconButton shareButton = new ApplicationBarIconButton();
                shareButton.Text = "share";
                shareButton.IconUri = new Uri("/Images/Share.png", UriKind.Relative);
                shareButton.Click += ApplicationBarIconButton_Click;
                ApplicationBar.Buttons.Add(shareButton);
        }

        /// <summary>
        /// Only enqueues the command; delivery happens on the timer, at most one per second, once
        /// the browser accepts commands.
        /// </summary>
        public void RunBrowserCommand(params string[] commandWithArgs)
        {
            string commandStr = "";
            foreach (string arg in commandWithArgs)
            {
                commandStr += arg + ", ";
            }
            _browserCommandQueue.Enqueue(commandWithArgs);
        }

        /// <summary>
        /// The top row is 60 high while the media player is visible and 6 otherwise.
        /// </summary>
        public void UpdateSize()
        {
            double h = 6;
            if (_mediaPlayer.IsVisible) h = 60;
            LayoutRoot.RowDefinitions[0].Height = new GridLength(h);
        }

        /// <summary>
        /// The hour has no leading zero, giving for example "9:05:09.37".
        /// </summary>
        static string getTime() 
        {
            string sDate = string.Format("{0:H:mm:ss.ff}", DateTime.Now);
            return sDate;
        }

        public static void Log(string msg)
        {
            string time = getTime() + ": " + msg;
            logStr += time + "\r\n";
            logcount++;
            if (logcount > 7)
            {
                logcount = 0;
            }
        }

        /// <summary>
        /// A tap outside the share popup's bounds collapses it. A tap outside the media grid
        /// minimises the player when it is shown full size and can be minimised. Positions are
        /// relative to each element, so "outside" means negative or beyond its actual size.
        /// </summary>
        private void PhoneApplicationPage_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (SharePopup.Visibility == System.Windows.Visibility.Visible)
            {
                Point p = e.GetPosition(SharePopup);
                if (p.X < 0 || p.Y < 0 || p.X > SharePopup.ActualWidth || p.Y > SharePopup.ActualHeight)
                {
                    SharePopup.Visibility = Visibility.Collapsed;
                }
            }

            if (_mediaPlayer.IsVisible && !_mediaPlayer.IsMinimized && _mediaPlayer.CanMinimize)
            {
                Point p = e.GetPosition(MediaPlayGrid);
                if (p.X < 0 || p.Y < 0 || p.X > MediaPlayGrid.ActualWidth || p.Y > MediaPlayGrid.ActualHeight)
                {
                    _mediaPlayer.IsMinimized = true;
                }
            }
        }

        /// <summary>
        /// Removes the loading popup before adding the dialog to PagesRoot.
        /// </summary>
        public void ShowDialog(FrameworkElement dialog)
        {
            this.ShowProgress(false, null, true);

            this.PagesRoot.Children.Add(dialog);
        }

        public void RemoveDialog(FrameworkElement dialog)
        {
            this.PagesRoot.Children.Remove(dialog);
        }

        /// <summary>
        /// Page-level drags set the same flag as the panorama's own handlers.
        /// </summary>
        private void PhoneApplicationPage_ManipulationDelta(object sender, ManipulationDeltaEventArgs e)
        {
            _isPanoramaManipulating = true;
        }

        private void PhoneApplicationPage_ManipulationCompleted(object sender, ManipulationCompletedEventArgs e)
        {
            _isPanoramaManipulating = false;
        }
    }
}
