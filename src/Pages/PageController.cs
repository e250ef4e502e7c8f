/*
 * Shows a page's content in a panorama item: either a list of tab titles or, for a page with no
 * tabs, a short feed list that ends in a "more" entry. Data comes in as JSON strings through
 * commands of the form "name;data". Each string is written to a per-page or per-tab file and read
 * back from those files when content is needed before fresh data arrives. Tapping a tab, or the
 * "more" entry, turns to the "IFramePage" page. Its pivot is filled only when that page turn
 * completes, and each tab loads its saved feeds lazily after a debounced selection change. Tapping
 * a feed stores it in _selectedFeed, and the details page is filled from it when that turn
 * completes. The shared state is _tabsArray, _pivot, _pivotLoaded and the inherited _hasFocus, and
 * the order of these calls matters.
 */
using System;
using System.Collections.Generic;
using System.Device.Location;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using System.Collections.ObjectModel;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using Microsoft.Phone.Controls.Maps;
using Microsoft.Phone.Controls.Maps.Core;
using CyreZo.Controls;
using System.Windows.Media.Imaging;
using System.Windows.Media.Animation;
using System.ComponentModel;

namespace CyreZo.Pages
{
    public class PageController : PageBase
    {
        /// <summary>
        /// Number of feeds shown in the panorama before the "more" entry;
        /// PanoramaItem_Content_Loaded also uses it as the child index of that entry.
        /// </summary>
        protected const int MAX_ITEM_IN_PANORAMA = 4;
        /// <summary>
        /// The "more" entry is added only when at least this many feeds lie beyond the requested
        /// count.
        /// </summary>
        protected const int MAX_ITEM_IN_PANORAMA_TRESHOLD = 2;

        /// <summary>
        /// Tab titles from the last tab JSON, or a single title built by RenderFeeds for a page
        /// without tabs; null means the page has no tabs.
        /// </summary>
        protected Array _tabsArray;
        protected Pivot _pivot;
        protected bool _pivotLoaded;

        /// <summary>
        /// Tab to open in the pivot; set on tap and kept in sync by the debounced selection
        /// handler.
        /// </summary>
        protected int _selectedTab;

        protected bool _tabsRenderedFromJS; // indicates if tabs are rendered to js data
        /// <summary>
        /// Stays -1 until a feed is tapped; set together with _selectedFeed just before the details
        /// page opens.
        /// </summary>
        protected int _selectedFeedIndex = -1;
        protected FeedItem _selectedFeed;
        protected bool _showShareOnDetailsPage = true;

        /// <summary>
        /// Cached panorama content, so GetPanoramaContent can reuse it instead of reloading from
        /// files.
        /// </summary>
        protected object _contentPanorama;
        private const string MORE_ITEM_TITLE = "more";

        /// <summary>
        /// Remembers the requested progress state so PageGotFocus can show it again after the page
        /// regains focus.
        /// </summary>
        protected bool _showProgess;

        /// <summary>
        /// Raw feeds JSON of the no-tab page, rendered in full in the pivot when the "more" entry
        /// is tapped.
        /// </summary>
        protected string _showMoreData;

        public PageController(PageItem PageItem, MainPage Owner)
            : base(PageItem, Owner)
        {
        }

        #region protected methods

        /// <summary>
        /// Fills the details page from feedItem, looking up each named element. Any element the
        /// template lacks is skipped.
        /// </summary>
        protected virtual void _UpdateDetailsPage(FrameworkElement detailsPage, FeedItem feedItem, int feedIndex)
        {
            if (feedItem == null)
                return;

            var detailsImage = (Image)detailsPage.FindName("DetailsImage");
            detailsPage.DataContext = feedItem;

            string urlStr = feedItem.ItemImage;
            VideoItem videoItem;

            // Video items use their large image when it is non-empty; otherwise the normal item
            // image is used.
            if (feedItem as VideoItem != null) {
                videoItem = (VideoItem)feedItem;
                if (videoItem.ItemLargeImage != null && videoItem.ItemLargeImage != "")
                    urlStr = videoItem.ItemLargeImage;
            }

            if (detailsImage != null)
            {
                // An empty URL clears the image, so the previous item's picture does not stay on
                // screen.
                if (urlStr == null || urlStr == "")
                    detailsImage.Source = null;
                else
                    detailsImage.Source = new BitmapImage(new Uri(urlStr, UriKind.Absolute));
            }

            var detailsTitle = detailsPage.FindName("DetailsTitle") as TextBlock;
            if (detailsTitle != null) {
                detailsTitle.Text = feedItem.ItemTitle;
            }

            var detailsDescription = detailsPage.FindName("DetailsDescription") as TextBlock;
            if (detailsDescription != null) {
                detailsDescription.Text = feedItem.ItemDescription;
            }

            var detailsTime = detailsPage.FindName("DetailsTime") as TextBlock;
            if (detailsTime != null) {
                detailsTime.Text = feedItem.ItemTime;
            }

            var readMoreButton = detailsPage.FindName("ReadMoreButton") as Button;
            if (readMoreButton != null)
            {
                if (feedItem.ItemURL != null && feedItem.ItemURL != "")
                {
                    readMoreButton.Visibility = Visibility.Visible;
                    readMoreButton.Tag = feedItem.ItemURL;
                    // Removing before adding keeps exactly one handler, however often the same
                    // page is filled again; animatePagesGoBack removes it when leaving the page.
                    readMoreButton.Click -= ReadMoreButton_Click;
                    readMoreButton.Click += ReadMoreButton_Click;
                }
                else
                    readMoreButton.Visibility = Visibility.Collapsed;
            }

            // Scrolls the page, or its first ScrollViewer descendant, back to the top so a newly
            // opened item starts at its beginning.
            var scrollViewer = detailsPage as ScrollViewer;
            if (scrollViewer == null) {
                scrollViewer = detailsPage.FindVisualChild<ScrollViewer>(p =>
                {
                    return true;
                });
            }
            if (scrollViewer != null)
                scrollViewer.ScrollToVerticalOffset(0);
        }

        /// <summary>
        /// The name is compared with page names in both animation callbacks to detect the details
        /// page.
        /// </summary>
        protected virtual string _GetDetailsPageName()
        {
            return "FeedDetailsPage";
        }

        protected virtual string _GetItemType()
        {
            // Resolved by Type.GetType in getFeeds. A name without an assembly is looked up only
            // in the calling assembly and mscorlib.
            return "CyreZo.FeedItem";
        }

        /// <summary>
        /// Builds one FeedItem per dictionary in feedsArray and may append a "more" entry. Returns
        /// null when ClassType does not resolve to a type.
        /// </summary>
        protected virtual ObservableCollection<FeedItem> getFeeds(Dictionary<string, object> tabData, Array feedsArray, string ClassType = null, int count = 999)
        {
            if (ClassType == null)
                ClassType = _GetItemType();

            Type typeFromClassType = Type.GetType(ClassType);
            if (typeFromClassType == null)
                return null;

            bool bAddMoreItem = false;
            // Example: 10 feeds and count 4 gives 4 <= 8, so 4 items plus "more". 5 feeds and
            // count 4 gives 4 <= 3 false, so all 5 and no "more". With the default 999, count
            // becomes length + 1, which never reaches zero in the loop.
            if (count <= feedsArray.Length - MAX_ITEM_IN_PANORAMA_TRESHOLD)
                bAddMoreItem = true;
            else
                count = feedsArray.Length + 1;

            var ret = new ObservableCollection<FeedItem>();
            foreach (IDictionary<string, object> dic in feedsArray) {
                // Each item is built through a constructor taking the feed's dictionary as its
                // single argument.
                var feed = (FeedItem)Activator.CreateInstance(typeFromClassType, new Object[] { dic });
                feed.TabData = tabData;
                ret.Add(feed);
                // Stops once count items have been added.
                if (--count == 0)
                    break;

            }

            if (bAddMoreItem)
            {
                var moreItemData = new Dictionary<string, object>();
                // Title "more" and id -1 are the markers that _ShowItem and
                // PanoramaItem_Content_Loaded check to recognise this entry.
                moreItemData["title"] = MORE_ITEM_TITLE;
                moreItemData["id"] = -1;
                var moreItem = (FeedItem)Activator.CreateInstance(typeFromClassType, new Object[] { moreItemData });
                ret.Add(moreItem);
            }

            return ret;
        }

        /// <summary>
        /// Loads the DataTemplate whose resource key joins layoutType and layoutNumber, for example
        /// "list" and "2" give "list_2". Missing keys give "_0". Returns null unless the template's
        /// root is a ScrollItemContentViewer.
        /// </summary>
        protected virtual UIElement _CreateItemsContent(IDictionary<string, object> data, int count = 999)
        {
            string layoutType = "";
            string layoutNumber = "0";
            if (data.ContainsKey("layoutType"))
                layoutType = data["layoutType"] as string;
            if (data.ContainsKey("layoutNumber"))
                layoutNumber = data["layoutNumber"] as string;

            string layoutKey = layoutType + "_" + layoutNumber;

            var feedsArray = data["feedsList"] as Array;

            var dataTemplate = _mainPage.Resources[layoutKey] as DataTemplate;
            FrameworkElement content = dataTemplate.LoadContent() as FrameworkElement;

            ScrollItemContentViewer itemsControl = null;
            if (content is ScrollItemContentViewer) {
                itemsControl = (ScrollItemContentViewer)content;

                // No tab data is attached to these items, and count limits the list as traced in
                // getFeeds.
                itemsControl.ItemsSource = getFeeds(null, feedsArray, _GetItemType(), count);
                itemsControl.SelectionChanged += new SelectionChangedEventHandler(Item_SelectionChanged);
                return itemsControl;
            }

            return itemsControl;
        }

        /// <summary>
        /// Opens the tapped feed, or turns a tap on the "more" entry into opening the pivot with
        /// the full list.
        /// </summary>
        protected virtual void _ShowItem(object sender, SelectionChangedEventArgs e)
        {
            ScrollItemContentViewer scrollItemsControl = sender as ScrollItemContentViewer;

            if (scrollItemsControl != null)
            {
                // A negative index occurs when the selection is cleared, and it is ignored.
                if (scrollItemsControl.SelectedIndex < 0)
                    return;

                FeedItem feedItem = scrollItemsControl.SelectedItem as FeedItem;
                if (feedItem.ItemID == -1) {
                    if (feedItem.ItemTitle == MORE_ITEM_TITLE || feedItem.ItemDescription == MORE_ITEM_TITLE) // this check is replication due to some bugs...
                    {
                        // Tab 0 with the stored full JSON: the pivot opens, and RenderFeeds then
                        // renders all feeds rather than the panorama subset.
                        showTabData(0, _showMoreData);
                        return;
                    }
                }

                selectFeedItemInListBox(feedItem, scrollItemsControl.SelectedIndex);

            }
        }
        /// <summary>
        /// Loads saved feeds only while the tab is empty or still shows the loading placeholder.
        /// </summary>
        protected virtual void _LoadContent(PivotItem pivotItem, int itemIndex)
        {

            var pageContent = pivotItem.Content;
            if (pageContent == null || Utils.IsLoadingContent(pageContent))
                RenderSavedFeedsForTab(itemIndex);

        }

        /// <summary>
        /// Detaches the selection handler and drops the template and items of the first list
        /// control found. A new delegate for the same method and target matches the attached one,
        /// so the removal works.
        /// </summary>
        protected virtual void _ClearItemsLayout(FrameworkElement container)
        {
            var itemsControl = container.FindVisualChild<ScrollItemContentViewer>(p =>
            {
                return true;
            });

            if (itemsControl != null)
            {
                itemsControl.SelectionChanged -= new SelectionChangedEventHandler(Item_SelectionChanged);
                itemsControl.ItemTemplate = null;
                if (itemsControl.ItemsSource != null)
                    itemsControl.ItemsSource = null;
            }
        }
        /// <summary>
        /// The state is always stored, but it is shown only while the page has focus.
        /// </summary>
        protected virtual void _ShowProgress(bool Show)
        {
            _showProgess = Show;
            if (_hasFocus)
                _mainPage.ShowProgress(Show);
        }

        /// <summary>
        /// Runs _pivot_Unloaded first, so _pivotLoaded is false and the events are detached before
        /// the items are torn down.
        /// </summary>
        protected virtual void clearPivot()
        {
            if (_pivot == null)
                return;

            _pivot_Unloaded(_pivot, null);

            foreach (PivotItem pivotItem in _pivot.Items)
            {
                _ClearItemsLayout(pivotItem);
                pivotItem.Content = null;
                pivotItem.ContentTemplate = null;
                pivotItem.DataContext = null;
            }

            // An ItemsControl whose ItemsSource is set cannot have its Items changed, so the
            // source is detached instead.
            if (_pivot.ItemsSource == null)
                _pivot.Items.Clear();
            else
                _pivot.ItemsSource = null;

            _pivot = null;

            // Forces a collection and waits for finalizers, so the discarded pivot content is
            // released right away.
            System.GC.Collect();
            System.GC.WaitForPendingFinalizers();
        }

        /// <summary>
        /// Writes to "&lt;PageId&gt;_tabs.dat" in the page folder, the path RenderSavedTabs reads.
        /// </summary>
        protected virtual void _SaveTabsData(string tabsData)
        {
            string savedFilePath = _pagesFolder + _pageItem.PageId + "_tabs.dat";
            ResourcesManager.SaveStringToFile(savedFilePath, tabsData);
        }

        /// <summary>
        /// The name "&lt;PageId&gt;_tab_&lt;index&gt;_feeds.dat" must match the paths built in
        /// RenderSavedFeeds and RenderSavedFeedsForTab.
        /// </summary>
        protected virtual void _SaveTabFeedsData(int tabIndex, string feedsData)
        {
            string fileName = String.Format("{0}_tab_{1}_feeds.dat", _pageItem.PageId, tabIndex);
            ResourcesManager.SaveStringToFile(_pagesFolder + fileName, feedsData);
        }

        #endregion

        #region private methods

        /// <summary>
        /// Stores the feed first, because the details page is filled from _selectedFeed only when
        /// the page turn completes in animatePagesGoTo. It then passes the feed's social data and a
        /// "native_feed_tap" event with the feed id to the browser.
        /// </summary>
        protected void selectFeedItemInListBox(FeedItem feed, int feedIndex)
        {
            try
            {
                _selectedFeedIndex = feedIndex;
                _selectedFeed = feed;

                PageState state = new PageState()
                {
                    ApplicationBarVisible = true,
                    Projection = new PlaneProjection() { CenterOfRotationX = 0, RotationY = -180 }
                };

                MainPage.PagesNavigator.GoTo(_GetDetailsPageName(), this.animatePagesGoTo, state);

                _mainPage.SocialInfoStr = MainPage.jSer.Serialize(feed.ItemSocial);

                string[] data = new string[]{
                    "conduit_fireEventForPage",
                    _pageItem.PageId,
                    "native_feed_tap",
                    feed.ItemID.ToString()
                };
                _mainPage.RunBrowserCommand(data);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Each tab is a ListBoxItem, and tabSelected derives the tab index from that item's
        /// position in the list.
        /// </summary>
        private void createTab(string tab, ListBox lb)
        {

            TextBlock tabText = new TextBlock();
            tabText.Text = tab;
            
            ListBoxItem tabItem = new ListBoxItem();
            tabItem.Margin = new Thickness(15, 0, 0, 20);
            tabItem.Content = tabText;
            
            tabItem.FontSize = 30;
            Utils.BindForegroundAppColors("TabTextColor", tabItem);
            
            tabItem.MouseLeftButtonUp += new MouseButtonEventHandler(tabSelected);
            lb.Items.Add(tabItem);
        }

        /// <summary>
        /// Unbinding first prevents a second copy of each handler when this runs again, as it does
        /// from PageGotFocus.
        /// </summary>
        private void bindPivotEvents()
        {
            if (_pivot == null)
                return;
            unbindPivotEvents();
            _pivot.SelectionChanged += new SelectionChangedEventHandler(_pivot_SelectionChanged);
            _pivot.Unloaded += new RoutedEventHandler(_pivot_Unloaded);
        }

        private void unbindPivotEvents()
        {
            if (_pivot == null)
                return;
            _pivot.SelectionChanged -= new SelectionChangedEventHandler(_pivot_SelectionChanged);
            _pivot.Unloaded -= new RoutedEventHandler(_pivot_Unloaded);
        }
        #region render

        /// <summary>
        /// Saves the raw string before parsing, then builds the tab list from the
        /// "TabsListTemplate" resource and caches it as the panorama content. The call does nothing
        /// if the page has no panorama item.
        /// </summary>
        protected virtual void RenderTabs(string tabsDataStr, bool bNotifyJS = true)
        {
            try
            {
                if (_pageItem.PanoramaItem == null)
                    return;

                _SaveTabsData(tabsDataStr);

                IDictionary<string, object> tabsData = MainPage.jSer.DeserializeObject(tabsDataStr) as IDictionary<string, object>;

                //create the tabs
                var tabListTemplate = _mainPage.Resources["TabsListTemplate"] as DataTemplate;
                FrameworkElement tabListContent = (FrameworkElement)tabListTemplate.LoadContent();
                var tabList = tabListContent.FindName("TabsList") as ListBox;

                _tabsArray = tabsData["tabsList"] as Array;
                tabsData = null;
               
                foreach (string tabString in _tabsArray){
                    createTab(tabString, tabList);
                }

                tabList.HorizontalAlignment = HorizontalAlignment.Left;
                _contentPanorama = _pageItem.PanoramaItem.Content = tabList;
                _ShowProgress(false);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Reads the saved tabs asynchronously. If no tabs file result comes back, it falls back to
        /// the saved tab 0 feeds, as for a page without tabs.
        /// </summary>
        void RenderSavedTabs()
        {
            _ShowProgress(true);

            RunWorkerCompletedEventHandler completedEvent = (s, e) =>
            {
                if (e.Result != null)
                    RenderTabs((string)e.Result, false);
                else
                    RenderSavedFeeds();
            };

            var filePath = _pagesFolder + _pageItem.PageId + "_tabs.dat";
            CyreZo.ResourcesManager.LoadStringFile(filePath, completedEvent);

        }

        /// <summary>
        /// With tabs, it renders into the pivot item at "tabIndex" from the JSON (default 0), but
        /// only while the pivot exists and the page has focus. Without tabs, it fills the panorama
        /// with a limited list.
        /// </summary>
        protected virtual void RenderFeeds(string feedsData, bool saveData = true)
        {
            IDictionary<string, object> feedsDict = MainPage.jSer.DeserializeObject(feedsData) as IDictionary<string, object>;
            int tabIndex = 0;

            if (_tabsArray != null && _tabsArray.Length > 0)
            {
                if (feedsDict.ContainsKey("tabIndex"))
                    tabIndex = Convert.ToInt32(feedsDict["tabIndex"]);

                if (_pivot != null && _pivot.Items.Count > 0 && _hasFocus)
                {
                    PivotItem tabItem = _pivot.Items[tabIndex] as PivotItem;
                    tabItem.Content = _CreateItemsContent(feedsDict);
                }
            }
            else {
                if (_hasFocus)
                {
                    _contentPanorama = _pageItem.PanoramaItem.Content = _CreateItemsContent(feedsDict, MAX_ITEM_IN_PANORAMA);
                    // Capitalises the page type as the default title, for example "news" becomes
                    // "News". A "name" value in the data takes its place.
                    var pageStr = _pageItem.PageType.Substring(0, 1).ToUpper() + _pageItem.PageType.Substring(1);
                    pageStr = Utils.GetStringFromData(feedsDict, "name", pageStr);
                    // The single title lets _loadPivot set the pivot title when "more" opens the
                    // pivot.
                    _tabsArray = new List<String>() { pageStr }.ToArray();
                    (_pageItem.PanoramaItem.Content as FrameworkElement).Loaded += new RoutedEventHandler(PanoramaItem_Content_Loaded);
                }
                // Kept even without focus, so a later "more" tap can still show the full list.
                _showMoreData = feedsData;
            }

            // Data that has just been read back from a file is passed with saveData false, so it
            // is not written again.
            if (saveData)
                _SaveTabFeedsData(tabIndex, feedsData);

            feedsDict = null;


            _ShowProgress(false);
            // Re-runs the focus steps, which restores progress and rebinds the pivot events.
            if (_hasFocus)
                PageGotFocus();
        }

        void RenderSavedFeeds()
        {
            _ShowProgress(true);

            RunWorkerCompletedEventHandler completedEvent = (s, e) =>
            {

                // An empty or missing file leaves the current content untouched.
                if (!String.IsNullOrEmpty((string)e.Result))
                    RenderFeeds((string)e.Result, false);

            };

            var filePath = _pagesFolder + _pageItem.PageId + "_tab_0_feeds.dat";
            CyreZo.ResourcesManager.LoadStringFile(filePath, completedEvent);

        }

        /// <summary>
        /// Renders the tab only if it still shows the placeholder or nothing, so newer content that
        /// arrived during the read is not overwritten. RenderFeeds picks the target tab from the
        /// JSON's "tabIndex", not from this argument.
        /// </summary>
        protected void RenderSavedFeedsForTab(int tabIndex)
        {

            RunWorkerCompletedEventHandler completedEvent = (s, e) =>
            {
                if (e.Result != null && _pivot != null)
                {
                    PivotItem tabItem = _pivot.Items[tabIndex] as PivotItem;
                    if (Utils.IsLoadingContent(tabItem.Content) || tabItem.Content == null)
                        RenderFeeds(((string)e.Result), false);
                }
            };

            var filePath = string.Format("{0}{1}_tab_{2}_feeds.dat", _pagesFolder, _pageItem.PageId, tabIndex);
            CyreZo.ResourcesManager.LoadStringFile(filePath, completedEvent);

        }

       /// <summary>
       /// Reuses the cached content when there is any. Otherwise, and only with focus, it shows a
       /// loading placeholder and starts the file chain in RenderSavedTabs.
       /// </summary>
       public override void GetPanoramaContent()
        {
            if (_pageItem.PanoramaItem == null)
                return;

            if (_contentPanorama != null)
            {
                _pageItem.PanoramaItem.Content = _contentPanorama;
            }
            else if (_hasFocus)
            {

                _pageItem.PanoramaItem.Content = Utils.CreateLoadingContent();
                RenderSavedTabs();
            }
        }

        /// <summary>
        /// Empties the panorama item and forces a collection, as clearPivot does for the pivot.
        /// _contentPanorama is left unchanged.
        /// </summary>
        public void  ClearContent()
        {
            _ClearItemsLayout(_pageItem.PanoramaItem);

            _pageItem.PanoramaItem.Content = null;
            //clear previous layout
            System.GC.Collect();
            System.GC.WaitForPendingFinalizers();
        } 
        #endregion render

        #endregion

        #region public methods
        public override void PageGotFocus()
        {
            _hasFocus = true;
            // Shows the stored progress state again now that _hasFocus is true.
            _ShowProgress(_showProgess);
            bindPivotEvents();

        }

        public override void PageLostFocus()
        {
            _hasFocus = false;
            // Hides the progress indicator but keeps _showProgess, so PageGotFocus can restore it.
            _mainPage.ShowProgress(false);
            unbindPivotEvents();
        }

        #endregion

        #region event listeners
        /// <summary>
        /// Swaps the template of the entry after the first MAX_ITEM_IN_PANORAMA children, provided
        /// it carries the "more" markers, to the "MoreItem" resource.
        /// </summary>
        void PanoramaItem_Content_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            ScrollItemContentViewer content = null;
            if (sender is ScrollItemContentViewer)
                content = sender as ScrollItemContentViewer;
            else
                content = (sender as FrameworkElement).FindVisualChild<ScrollItemContentViewer>(p =>
                {
                    return true;
                });

            if (content != null && content.ScrollerItems.Children.Count > MAX_ITEM_IN_PANORAMA)
            {
                var moreItemPanoramaItem = content.ScrollerItems.Children[MAX_ITEM_IN_PANORAMA] as ListBoxItem;
                if (moreItemPanoramaItem != null)
                {
                    var moreItem = moreItemPanoramaItem.Content as FeedItem;
                    if (moreItem != null && moreItem.ItemTitle == MORE_ITEM_TITLE && moreItem.ItemID == -1) {
                        moreItemPanoramaItem.ContentTemplate = _mainPage.Resources["MoreItem"] as DataTemplate;

                    }
                }
            }
        }

        /// <summary>
        /// Navigates to the pivot page. Its items appear only after the page turn, while
        /// RenderFeeds, when data is given, can run before then.
        /// </summary>
        protected void showTabData(int tabIndex, string tabFeedsData = null)
        {
            _selectedTab = tabIndex;
            //load pivot
            _loadPivot();

            //create last tab
            if (tabFeedsData != null)
                RenderFeeds(tabFeedsData);
        }

        void tabSelected(object sender, MouseButtonEventArgs e)
        {
            // Ignores taps that end a panorama swipe.
            if (_mainPage.IsPanoramaManipulating)
                return;

            var tabItem = sender as ContentControl;
            int tabIndex = 0;
            if (tabItem != null) {
                // If the sender is not a ContentControl, tab 0 is used.
                tabIndex = (tabItem.Parent as ItemsControl).Items.IndexOf(tabItem);
            }

            showTabData(tabIndex);
        }

        /// <summary>
        /// Turns to "IFramePage" and takes its pivot. Items are added later, by _pivot_LoadItems in
        /// the animatePagesGoTo completion.
        /// </summary>
        protected virtual void _loadPivot()
        {
            PageState state = new PageState()
            {
                Projection = new PlaneProjection() { CenterOfRotationX = 0, RotationY = -180 }
            };

            var pageElement = MainPage.PagesNavigator.GoTo("IFramePage", this.animatePagesGoTo, state);

            _pivot = (Pivot)pageElement.FindName("tabsPivot");
            _pivot.Foreground = new SolidColorBrush(Colors.White);
            // The first tab title serves as the pivot title. _pivot_LoadItems replaces it with the
            // page title when there are several tabs.
            _pivot.Title = _tabsArray.GetValue(0);

            var appHeader = (StackPanel)pageElement.FindName("AppHeader");
            if (appHeader != null)
            {
                appHeader.Children.Clear();

                // A UI element can have only one parent, so the shared header is added only while
                // it is not attached elsewhere.
                if (MainPage.AppCreator.HeaderElement != null && MainPage.AppCreator.HeaderElement.Parent == null)
                    appHeader.Children.Add(MainPage.AppCreator.HeaderElement);

                Utils.CreateBinding(MainPage.AppCreator.AppColors, "HeaderBackgroundColor", Panel.BackgroundProperty, appHeader);
            }
        }

        /// <summary>
        /// Opens the pivot at _selectedTab. Setting SelectedIndex to the value it already has
        /// raises no SelectionChanged, so in that case an event from -1 is raised by hand to load
        /// the tab.
        /// </summary>
        void _pivot_Loaded(object sender, RoutedEventArgs e)
        {
            _pivot.Loaded -= _pivot_Loaded;
            // Removing the handler before adding it again keeps a single subscription.
            _pivot.SelectionChanged -= _pivot_SelectionChanged;
            _pivot.SelectionChanged += new SelectionChangedEventHandler(_pivot_SelectionChanged);

            if (_pivot.SelectedIndex == _selectedTab)
            {
                var oldIndexes = new List<int>() { -1 };
                var newIndexes = new List<int>() { _selectedTab };
                SelectionChangedEventArgs selectionEventArgs = new SelectionChangedEventArgs(oldIndexes, newIndexes);
                _pivot_SelectionChanged(_pivot, selectionEventArgs);
            }

            _pivot.SelectedIndex = _selectedTab;
        }

        /// <summary>
        /// Gives every tab a pivot item holding a loading placeholder, so only tabs that are
        /// actually selected load their content.
        /// </summary>
        protected virtual void _pivot_LoadItems()
        {
            //add dummy items but lazy load them
            var itemsArray = new Collection<PivotItem>();

            for (int i = 0; i < _tabsArray.Length; i++)
            {
                PivotItem pivotItem = new PivotItem();
                pivotItem.Header = _tabsArray.GetValue(i);
                pivotItem.Content = Utils.CreateLoadingContent();
                itemsArray.Add(pivotItem);
            }

            if (_tabsArray.Length > 1)
                _pivot.Title = _pageItem.PageTitle;

            _pivot.ItemsSource = itemsArray;
            _pivotLoaded = true;

            bindPivotEvents();
            // the pivot loaded during the page turn: open it at the tapped tab now
            _pivot_Loaded(_pivot, null);
        }

        /// <summary>
        /// Marks the pivot as gone, so pending selection timers do nothing.
        /// </summary>
        void _pivot_Unloaded(object sender, RoutedEventArgs e)
        {
            _pivotLoaded = false;
            unbindPivotEvents();
        }

        /// <summary>
        /// Each change starts a 0.5 second timer. When it fires, the pivot's current SelectedIndex
        /// is read, not the index from this event, so several quick changes all act on the final
        /// tab.
        /// </summary>
        protected virtual void _pivot_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_pivot.SelectedIndex < 0)
                return;

            //delay to avoid multiple changes
            DispatcherTimer timer = new DispatcherTimer();
            timer.Interval = TimeSpan.FromSeconds(0.5);
            timer.Tick += new EventHandler((s, ea) =>
            {
                timer.Stop();
                if (!_pivotLoaded)
                    return;

                try
                {
                    _selectedTab = _pivot.SelectedIndex;
                    var pivotItem = _pivot.Items[_pivot.SelectedIndex] as PivotItem;
                    // Only empty or placeholder tabs are loaded, and progress is shown while the
                    // saved feeds are read.
                    if (pivotItem.Content == null || Utils.IsLoadingContent(pivotItem.Content))
                    {
                         _ShowProgress(true);
                        _LoadContent(pivotItem, _pivot.SelectedIndex);
                    }

                    // Tells the browser side which tab is now shown.
                    string[] data = new string[]{
                        "conduit_fireEventForPage",
                        "pageTabSelected",
                        _pageItem.PageId,
                        _pivot.SelectedIndex.ToString()
                    };
                    _mainPage.RunBrowserCommand(data);

                }
                catch (Exception)
                {
                }
            });
            timer.Start();
        }

        /// <summary>
        /// Ignores selections that come from a panorama swipe.
        /// </summary>
        protected void Item_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

            if (_mainPage.IsPanoramaManipulating)
                return;

            _ShowItem(sender, e);
        }

        #endregion

        /// <summary>
        /// Performs the back navigation itself when one is possible, and returns true to report
        /// that the back press was handled.
        /// </summary>
        public override bool CanGoBack()
        {
            bool bRet = false;
            if (MainPage.PagesNavigator.CanGoBack())
            {
                MainPage.PagesNavigator.GoBack(this.animatePagesGoBack);
                bRet = true;
            }

            return bRet;
        }

        private void ReadMoreButton_Click(object sender, RoutedEventArgs e)
        {
            _mainPage.ShowApplicationBar(false);
            // The URL comes from the Tag that _UpdateDetailsPage set to the item's ItemURL.
            _mainPage.ShowURL((string)(sender as Button).Tag);
        }

        /// <summary>
        /// Returns true for the commands it knows, so a caller can pass on the others.
        /// </summary>
        protected virtual bool ProcessPageCommand(string command, string data)
        {
            bool bRet = true;
            switch (command)
            {
                case "share":
                    {
                        break;
                    }

                case "renderTabs":
                    {
                        RenderTabs(data);
                        // Marks the tab list as coming from the browser, so later "renderFeeds"
                        // commands keep _tabsArray.
                        _tabsRenderedFromJS = true;
                    }
                    break;

                case "renderFeeds":
                    {
                         // Without a tab list from the browser, clearing _tabsArray makes
                         // RenderFeeds take the panorama path.
                         if (!_tabsRenderedFromJS)
                            _tabsArray = null;

                        if (data == "Failure")
                        {
                            _ShowProgress(false);
                            var failedRenderMessage = Utils.CreateMessageContent("Failed to retrieve data");
                            // The failure text goes to the selected tab when the pivot is loaded,
                            // and to the panorama otherwise.
                            if (_pivotLoaded)
                                ((_pivot.SelectedItem as PivotItem)).Content = failedRenderMessage;
                            else
                                _contentPanorama = _pageItem.PanoramaItem.Content = failedRenderMessage;
                        }
                        else if (data == "NoChange")
                        {
                            ContentControl targetContent;
                            if (_pivotLoaded)
                                targetContent = _pivot.Items[_pivot.SelectedIndex] as ContentControl;
                            else
                                targetContent = _pageItem.PanoramaItem;

                            // "NoChange" only removes a loading placeholder, leaving the shown
                            // content as it was.
                            if (targetContent != null && Utils.IsLoadingContent(targetContent.Content))
                                targetContent.Content = null;
                        }
                        else
                            RenderFeeds(data);
                    }
                    break;

                case "showTabData":
                    {
                        // A single tab means the pivot shows the no-tab page, so its saved feeds
                        // are read again.
                        if (_tabsArray.Length == 1)
                            RenderSavedFeeds();
                        
                    }
                    break;
                default:
                    bRet = false;
                    break;

            }

            return bRet;
        }

        /// <summary>
        /// Splits at the first ';', for example "renderFeeds;{...}" gives command "renderFeeds" and
        /// data "{...}". Data may itself contain ';'. A string without ';' makes Substring(0, -1)
        /// throw ArgumentOutOfRangeException.
        /// </summary>
        public override bool ProcessCommand(string command)
        {
            int idx = command.IndexOf(';');
            String data = command.Substring(idx + 1);
            command = command.Substring(0, idx);

            return ProcessPageCommand(command, data);
        }

        /// <summary>
        /// Wraps the completion callback. After the turn to the pivot page it takes focus and then
        /// fills the pivot. After the turn to the details page it fills that page from
        /// _selectedFeed and sets the application bar.
        /// </summary>
        protected override void animatePagesGoTo(FrameworkElement fromPage, FrameworkElement toPage, EventHandler cbCompleted)
        {
            EventHandler cbCompletedInter = (s, e) =>
            {
                if (toPage.Name == "IFramePage") {
                    PageGotFocus();
                    _pivot_LoadItems();
                }
                else if (toPage.Name == _GetDetailsPageName()) {
                    // Templates can put their named elements under an element called "Controller";
                    // otherwise the page itself is searched.
                    var controlerElem = (FrameworkElement)toPage.FindName("Controller");
                    if (controlerElem == null)
                        controlerElem = toPage;
                    _UpdateDetailsPage(controlerElem, _selectedFeed, _selectedFeedIndex);
                    _mainPage.ShowApplicationBar(_showShareOnDetailsPage);
                }

                if (cbCompleted != null)
                    cbCompleted(s, e);
            };

            base.animatePagesGoTo(fromPage, toPage, cbCompletedInter);
            
        }

        /// <summary>
        /// Turns back in two 400 ms stages: the current page rotates from 0 to -180 degrees with
        /// ease-in, then the target page rotates from 180 to 0 with ease-out.
        /// </summary>
        protected override void animatePagesGoBack(FrameworkElement fromPage, FrameworkElement toPage, EventHandler cbCompleted)
        {
            int animDuration = 400;
            QuadraticEase easing = new QuadraticEase() { EasingMode = EasingMode.EaseIn };

            EventHandler cbFromPageTurned = delegate(object s, EventArgs e)
            {
                // The lambda captures this variable, so the second animation uses ease-out.
                easing = new QuadraticEase() { EasingMode = EasingMode.EaseOut };
                EventHandler cbToPageTurned = (sr, er) =>
                {
                    ((PlaneProjection)toPage.Projection).RotationY = 0;
                    if (toPage.Name == "panorama")
                    {
                        // Returning to the panorama discards the pivot and all its tab content.
                        clearPivot();
                    }
                    else if (toPage.Name == "IFramePage") {
                        PageGotFocus();
                        // Returning to the pivot from the details page marks it loaded again,
                        // because nothing reloads it.
                        _pivotLoaded = true;
                    }

                    if (fromPage.Name == _GetDetailsPageName())
                        fromPage.DataContext = null;

                    if (cbCompleted != null)
                        cbCompleted(sr, er);

                };

                TurnsTileEffect.AnimateItem(toPage, 180, 0, cbToPageTurned, 0, animDuration, easing);
                // Detaches the handler that _UpdateDetailsPage attached.
                if (fromPage.Name == _GetDetailsPageName()) {
                    Button readMoreButton = (Button)fromPage.FindName("ReadMoreButton");
                    if (readMoreButton != null)
                        readMoreButton.Click -= ReadMoreButton_Click;
                }
            };

            TurnsTileEffect.AnimateItem(fromPage, 0, -180, cbFromPageTurned, 0, animDuration, easing);
        }
    }
}
