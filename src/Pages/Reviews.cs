/*
 * Page controller for review pages, with two ways of showing data. RenderTabs builds one empty
 * ReviewsItem per tab title in _reviewsItems and shows them all in a multi-tab template.
 * RenderFeeds then fills the item at the feed's tabIndex through ReviewsItem.Update. When the
 * pivot is loaded or no tabs exist yet, RenderFeeds also passes the data to the base class, and it
 * creates a single tab on first use. _CreateItemsContent builds a view for one item from a
 * template chosen by layout type and number. Links in review text go to link_Click, which opens
 * the hyperlink's TargetName.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

using Microsoft.Phone.Controls;

using CyreZo.Controls;

namespace CyreZo.Pages
{
    public class Reviews : PageController
    {
        /// <summary>
        /// One entry per tab. The position matches both the tab's index in _tabsArray and the
        /// tabIndex carried by feed data. The field is null until RenderTabs or the first
        /// RenderFeeds runs.
        /// </summary>
        Collection<ReviewsItem> _reviewsItems;

        public Reviews(PageItem PageItem, MainPage Owner)
            : base(PageItem, Owner)
        {
        }

        protected override string _GetItemType()
        {
            return "CyreZo.ReviewsItem";
        }

        protected override UIElement _CreateItemsContent(IDictionary<string, object> data, int count = 999)
        {
            string layoutType = "";
            string layoutNumber = "0";
            if (data.ContainsKey("layoutType"))
                layoutType = data["layoutType"] as string;
            if (data.ContainsKey("layoutNumber"))
                layoutNumber = data["layoutNumber"] as string;
            // For example, layoutType "Reviews" with layoutNumber "2" gives the key "Reviews_2",
            // and missing keys give "_0". The values are read with "as string", so a non-string
            // value counts as null.
            string templateKey = layoutType + "_" + layoutNumber;
            
            IDictionary<string, object> item = data["item"] as IDictionary<string, object>;

            IDictionary<string, object> reviewsData = item["items"] as IDictionary<string, object>;

            // The key must name a DataTemplate in the main page resources. LoadContent builds a
            // fresh element tree on each call.
            DataTemplate template = _mainPage.Resources[templateKey] as DataTemplate;
            FrameworkElement contentContainer = template.LoadContent() as FrameworkElement;
            ReviewsItem ri = new ReviewsItem(item);
            // Set after construction on purpose: the ReviewsItem setter copies the handler onto
            // the reviews that Update has already created.
            ri.ItemRichTextLinkHandler = link_Click;

            ScrollItemContentViewer scrollItemContentViewer = null;
            // Only a ScrollItemContentViewer template gets the data and is returned. Any other
            // root element leads to a null result.
            if (contentContainer is ScrollItemContentViewer)
            {
                scrollItemContentViewer = (ScrollItemContentViewer)contentContainer;
                scrollItemContentViewer.DataContext = ri;
                scrollItemContentViewer.ItemsSource = ri.Items;
            }
            if (_pivotLoaded)
            {
                Grid headerGrid = scrollItemContentViewer.HeaderContent as Grid;
                headerGrid.Background = new SolidColorBrush(Utils.ArgbToColor("#20FFFFFF", true));
            }
            return scrollItemContentViewer;
        }

        protected override void RenderTabs(string tabsDataStr, bool bNotifyJS = true)
        {
            // The raw tab JSON is saved before it is parsed.
            _SaveTabsData(tabsDataStr);

            IDictionary<string, object> data = MainPage.jSer.DeserializeObject(tabsDataStr) as IDictionary<string, object>;
            _tabsArray = data["tabsList"] as System.Array;
            // Rebuilt on every call, which discards the earlier tab items and the feeds they held.
            _reviewsItems = new Collection<ReviewsItem>();

            for (int i = 0; i < _tabsArray.Length; i++)
            {
                if (bNotifyJS)
                {
                    // Fires one browser event per tab, carrying the page id and the tab index as a
                    // string. Three tabs fire it with "0", "1" and "2".
                    _mainPage.RunBrowserCommand("conduit_fireEventForPage", "pageTabSelected", _pageItem.PageId, i.ToString());
                }

                ReviewsItem ri = new ReviewsItem();
                // Each tab entry must be a string, or the cast throws and stops the loop.
                ri.ItemTitle = (string)_tabsArray.GetValue(i);
                ri.ItemRichTextLinkHandler = link_Click;
                _reviewsItems.Add(ri);
            }

            DataTemplate template = _mainPage.Resources["ReviewsMultiTemplate"] as DataTemplate;
            ScrollItemContentViewer sicv = template.LoadContent() as ScrollItemContentViewer;

            sicv.ItemsSource = _reviewsItems;

            // Choosing a tab shows that tab's stored data through content_SelectionChanged.
            sicv.SelectionChanged += new SelectionChangedEventHandler(content_SelectionChanged);

            // The new viewer replaces the panorama item's content and is also kept as
            // _contentPanorama.
            _contentPanorama = _pageItem.PanoramaItem.Content = sicv;
        }

        protected override void RenderFeeds(string feedsData, bool saveData = true)
        {
            try
            {
                // In pivot mode, or before any tabs exist, the base class renders the data as
                // well. saveData is then false for the per-tab save below.
                if (_pivotLoaded || _reviewsItems == null)
                {
                    base.RenderFeeds(feedsData, saveData);
                    saveData = false; // To aviod saving data twice
                }

                IDictionary<string, object> obj = MainPage.jSer.DeserializeObject(feedsData) as IDictionary<string, object>;

                // Get tab index
                if (!obj.ContainsKey("tabIndex"))
                    return;

                // Get the tab index
                int tabIndex = System.Convert.ToInt32(obj["tabIndex"]);

                // With no tabs yet, the data always goes into a new single tab at index 0,
                // whatever tabIndex says. In tab mode an out-of-range index is ignored; for
                // example, tabIndex 3 with three tabs renders nothing.
                if (_reviewsItems == null)
                {
                    tabIndex = 0;
                    _CreateTab(obj);
                }
                else if (tabIndex < 0 || tabIndex >= _reviewsItems.Count)
                    return;

                IDictionary<string, object> data = obj["item"] as IDictionary<string, object>;
                ReviewsItem ri = _reviewsItems[tabIndex];
                ri.Update(data);

                // Saved under its tab index so each tab's feed can be stored separately.
                if (saveData)
                    _SaveTabFeedsData(tabIndex, feedsData);
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Replaces the collection with exactly one empty ReviewsItem.
        /// </summary>
        void _CreateTab(IDictionary<string, object> data)
        {
            ReviewsItem ri = new ReviewsItem();
            _reviewsItems = new Collection<ReviewsItem>();
            _reviewsItems.Add(ri);
        }

        void link_Click(object sender, RoutedEventArgs e)
        {
            Hyperlink link = sender as Hyperlink;
            // TargetName holds the URL that ReviewItem wrote into its hyperlink markup.
            string targetUrl = link.TargetName;
            _mainPage.ShowURL(targetUrl);
        }

        void content_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Only the first added item is used. Its position in _reviewsItems becomes
            // _selectedTab, which showTabData then uses.
            ReviewsItem newItem = e.AddedItems[0] as ReviewsItem;
            _selectedTab = _reviewsItems.IndexOf(newItem);
            showTabData(_selectedTab);
        }
    }
}
