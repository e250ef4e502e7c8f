/*
 * Page controller for tweet feeds that can open nested pages. Tapping an @user or #tag link in a
 * tweet sends a browser command asking for that user's or query's tweets. RenderFeeds treats data
 * with a negative tabIndex as a nested page: it creates a new Twitter controller and links it as
 * the _child of the deepest existing one, and that controller then shows the data as a single
 * pivot item. Going back from a nested page through animatePagesGoBack clears it and reloads the
 * parent, which drops its child link. _CreateItemsContent fills a template with a profile header
 * for type "0" data or a '#' title otherwise, and with feed items from getFeeds.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Tasks;

using CyreZo.Controls;

namespace CyreZo.Pages
{
	public class Twitter : PageController
	{
        /// <summary>
        /// Feed data for a nested page. When set, _pivot_LoadItems shows only this data as one
        /// pivot item instead of the base tabs.
        /// </summary>
        IDictionary<string, object> _dataInnerPage;
        /// <summary>
        /// _parent and _child form a chain from the root page to the innermost nested page. The
        /// root's _parent is null.
        /// </summary>
        Twitter _parent;
        protected Twitter _child;
        /// <summary>
        /// The details page last filled by _UpdateDetailsPage. ReloadPage refreshes it when the
        /// parent page comes back.
        /// </summary>
        protected FrameworkElement _detailsPage;

		public Twitter(PageItem pageItem, MainPage Owner) : base(pageItem, Owner)
		{
		}

        void _LoadItems()
        {
            // Set first so that _CreateItemsContent gives the header its pivot background.
            _pivotLoaded = true; 

            var pivotItems = new Collection<PivotItem>();
            PivotItem pi = new PivotItem();
            pi.Header = Utils.GetStringFromData(_dataInnerPage, "name", "Twitter");
            pi.Content = _CreateItemsContent(_dataInnerPage);
            pivotItems.Add(pi);

            _pivot.ItemsSource = pivotItems;
        }

        void _GetUserTweets(string UserName)
        {
            // Sends the page id, the command name and the user name, without its '@', to the
            // browser side.
            _mainPage.RunBrowserCommand("conduit_fireEventForPage", "pageModelCommand", _pageItem.PageId, "getTweetsForUser", UserName);
        }

        void _GetQueryTweets(string Query)
        {
            _mainPage.RunBrowserCommand("conduit_fireEventForPage", "pageModelCommand", _pageItem.PageId, "getTweetsForQuery", Query);
        }

        /// <summary>
        /// Undoes what _UpdateDetailsPage and the profile header set: the rich text, its link
        /// handler, the follow button's URL and handler, the image and the text fields. This leaves
        /// no content or handler from the nested page. Each lookup is skipped when the element is
        /// not found.
        /// </summary>
        void _ClearDetailsPage(FrameworkElement detailsPage)
        {
            var rtb = detailsPage.FindVisualChild<RichTextBoxBindable>(p => p.Name == "DetailsRichDescription");
            if (rtb != null)
            {
                rtb.Xaml = "";
                rtb.LinkHandler = null;
            }
            Button followButton = detailsPage.FindName("FollowButton") as Button;
            if (followButton != null)
            {
                followButton.Tag = "";
                followButton.Click -= FollowButton_Click;
                followButton.Visibility = Visibility.Collapsed;
            }

            Image image = (Image)detailsPage.FindName("TwitterImage");
            if (image != null)
            {
                image.Source = null;
            }
            TextBlock text = (TextBlock)detailsPage.FindName("TwitterAuthor");
            if (text != null)
            {
                text.Text = "";
            }
            text = (TextBlock)detailsPage.FindName("TwitterNumOfFollowers");
            if (text != null)
            {
                text.Text = "";
            }
            text = (TextBlock)detailsPage.FindName("TwitterNumOfTweets");
            if (text != null)
            {
                text.Text = "";
            }
            text = (TextBlock)detailsPage.FindName("DetailsTitle");
            if (text != null)
            {
                text.Text = "";
            }
        }

        /// <summary>
        /// Follows _child links down to the innermost page, and returns parent itself when it has
        /// no child. For root→A→B, it returns B.
        /// </summary>
        Twitter _GetCurrentChild(Twitter parent)
        {
            Twitter p = parent;
            while (p._child != null)
            {
                p = p._child;
            }
            return p;
        }

        protected override string _GetItemType()
        {
            return "CyreZo.TwitterItem";
        }

        protected override string _GetDetailsPageName()
        {
            return "Twitter/TwitterDetailsPage";    
        }

        protected override void _UpdateDetailsPage(FrameworkElement detailsPage, FeedItem feedItem, int feedIndex)
        {
            base._UpdateDetailsPage(detailsPage, feedItem, feedIndex);

            // feedItem must be a TwitterItem, or the property reads below throw.
            TwitterItem twitterItem = feedItem as TwitterItem;

            var rtb = detailsPage.FindVisualChild<RichTextBoxBindable>(p => p.Name == "DetailsRichDescription");
            if (rtb != null)
            {
                rtb.XamlData = twitterItem.ItemRichDescription;
                rtb.LinkForeground = MainPage.AppCreator.AppColors.ItemLinkColor;
                rtb.LinkHandler = link_Click;
            }

            Button followButton = detailsPage.FindName("FollowButton") as Button;
            if (followButton != null)
            {
                followButton.Click -= FollowButton_Click;
                if (!string.IsNullOrEmpty(twitterItem.ItemScreenName))
                {
                    followButton.Visibility = Visibility.Visible;
                    followButton.Tag = "http://www.twitter.com/" + twitterItem.ItemScreenName;
                    followButton.Click += FollowButton_Click;
                }
                else
                {
                    followButton.Visibility = Visibility.Collapsed;
                }

            }

            _detailsPage = detailsPage;
        }
        
        protected override UIElement _CreateItemsContent(IDictionary<string, object> data, int count = 999)
        {
            // Data without layout keys uses the template "TwitterFeedItemTemplate_0".
            string layoutType = "TwitterFeedItemTemplate";
            string layoutNumber = "0";
            if (data.ContainsKey("layoutType"))
                layoutType = data["layoutType"] as string;
            if (data.ContainsKey("layoutNumber"))
                layoutNumber = data["layoutNumber"] as string;
            string templateKey = layoutType + "_" + layoutNumber;

            System.Array feedsList = data["feedsList"] as System.Array;

            DataTemplate template = _mainPage.Resources[templateKey] as DataTemplate;
            FrameworkElement contentContainer = template.LoadContent() as FrameworkElement;
            // The template binds against this controller.
            contentContainer.DataContext = this;

            Grid grid = (Grid)contentContainer.FindName("TwitterContentGrid");
            string queryName = Utils.GetStringFromData(data, "name");
            // When "user" is missing, the query name also serves as the user name.
            string userName = Utils.GetStringFromData(data, "user", queryName);
            string imageUrl = Utils.GetURLFromData(data, "picture");
            string followers = Utils.GetStringFromData(data, "totalFollowers", "0");
            string tweets = Utils.GetStringFromData(data, "totalStatuses", "0");
            string type = Utils.GetStringFromData(data, "type", "0");

            // Type "0" fills the profile header: image, @user, follower and tweet counts, and a
            // follow button. Any other type only prefixes the title with '#', so the name "news"
            // is shown as "#news".
            if (type == "0")
            {
                Image image = (Image)contentContainer.FindName("TwitterImage");
                if (image != null && imageUrl != null)
                    image.Source = new BitmapImage(new Uri(imageUrl, UriKind.Absolute));

                TextBlock author = (TextBlock)contentContainer.FindName("TwitterAuthor");
                if (author != null)
                    author.Text = "@" + userName;

                TextBlock numberOfFollowers = (TextBlock)contentContainer.FindName("TwitterNumOfFollowers");
                if (numberOfFollowers != null)
                    numberOfFollowers.Text = followers;

                TextBlock numberOfTweets = (TextBlock)contentContainer.FindName("TwitterNumOfTweets");
                if (numberOfTweets != null)
                    numberOfTweets.Text = tweets;

                Button followButton = (Button)contentContainer.FindName("FollowButton");
                if (followButton != null)
                {
                    // Removing the handler before adding it keeps a single handler when the same
                    // container is filled again.
                    followButton.Click -= FollowButton_Click;
                    followButton.Click += FollowButton_Click;
                    followButton.Tag = "http://www.twitter.com/" + userName;
                }

                if (grid != null)
                    grid.RowDefinitions[0].Height = new GridLength(34);
            }
            else
            {
                queryName = "#" + queryName;
            }

            TextBlock title = (TextBlock)contentContainer.FindName("TwitterTitle");
            if (title != null)
                title.Text = queryName;

            // Collects the non-empty header values under the keys that getFeeds receives together
            // with the feed list.
            var dataTab = new Dictionary<string, object>();
            if (!string.IsNullOrEmpty(queryName))
                dataTab["name"] = queryName;

            if (!string.IsNullOrEmpty(queryName))
                dataTab["user"] = userName;

            if (!string.IsNullOrEmpty(queryName))
                dataTab["type"] = type;

            if (!string.IsNullOrEmpty(imageUrl))
                dataTab["picture"] = imageUrl;

            if (!string.IsNullOrEmpty(followers))
                dataTab["followers"] = followers;

            if (!string.IsNullOrEmpty(followers))
                dataTab["tweets"] = tweets;

            ScrollItemContentViewer sicv = (ScrollItemContentViewer)contentContainer;
            var feeds = getFeeds(dataTab, feedsList, _GetItemType(), count);
            // Every feed must be a TwitterItem, so that @ and # links reach link_Click.
            foreach (TwitterItem item in feeds)
            {
                item.ItemLinkHandler = link_Click;
            }
            sicv.ItemsSource = feeds;
            // Same remove-then-add pattern, so exactly one selection handler stays attached.
            sicv.SelectionChanged -= Item_SelectionChanged;
            sicv.SelectionChanged += Item_SelectionChanged;
            
            if (_pivotLoaded)
            {
                Grid headerGrid = sicv.HeaderContent as Grid;
                headerGrid.Background = new SolidColorBrush(Utils.ArgbToColor("#20FFFFFF", true));
            }
            return contentContainer;
        }

        protected override void RenderFeeds(string feedsData, bool saveData = true)
        {
            IDictionary<string, object> obj = MainPage.jSer.DeserializeObject(feedsData) as IDictionary<string, object>;
            int index = 0;

            if (obj.ContainsKey("tabIndex"))
                index = System.Convert.ToInt32(obj["tabIndex"]);
            // A negative index opens a nested page. The pivot stops raising
            // _pivot_SelectionChanged here, the new controller attaches under the innermost page,
            // and base rendering and saving are skipped.
            if (index < 0) // Special case for logic
            {
                if (_pivot != null)
                    _pivot.SelectionChanged -= _pivot_SelectionChanged;
                Twitter p = _GetCurrentChild(this);
                Twitter c = new Twitter(_pageItem, _mainPage);
                c.LoadPage(p, obj);
                p._child = c;
                return;
            }
            base.RenderFeeds(feedsData, saveData);
        }

        protected override void _pivot_LoadItems()
        {
            if (_dataInnerPage != null)
                _LoadItems();
            else
                base._pivot_LoadItems();
        }

        void link_Click(object sender, RoutedEventArgs e)
        {
            Hyperlink link = sender as Hyperlink;
            string targetUrl = link.TargetName;
            if (targetUrl.StartsWith("@"))
            {
                _GetUserTweets(targetUrl.Substring(1));
                return;
            }
            else if (targetUrl.StartsWith("#"))
            {
                _GetQueryTweets(targetUrl.Substring(1));
                return;
            }
            _mainPage.ShowURL(targetUrl);
        }

        void FollowButton_Click(object sender, RoutedEventArgs e)
        {
            string targetUrl = (sender as Button).Tag as string;
            _mainPage.ShowURL(targetUrl);
        }

        /// <summary>
        /// Clears the parent pivot's items. When no tabs exist yet, it makes a single tab named by
        /// the data's "name", or else by the page type with its first letter capitalized: "twitter"
        /// becomes "Twitter". It hides the application bar while the nested page is shown.
        /// </summary>
        public void LoadPage(Twitter Parent, IDictionary<string, object> data)
        {
            _parent = Parent;

            if (Parent._pivot != null)
                Parent._pivot.ItemsSource = null;
            if (_tabsArray == null)
            {
                string t = _pageItem.PageType.Substring(0, 1).ToUpper()
                    + _pageItem.PageType.Substring(1);
                t = Utils.GetStringFromData(data, "name", t);
                _tabsArray = new List<string>() { t }.ToArray();
            }
            _dataInnerPage = data;
            _loadPivot();
            _mainPage.ApplicationBar.IsVisible = false;
        }

        /// <summary>
        /// Dropping _child makes this page the innermost again for _GetCurrentChild. The stored
        /// details page is refilled with the stored selection.
        /// </summary>
        public void ReloadPage()
        {
            _child = null;
            if (_detailsPage != null)
            {
                _UpdateDetailsPage(_detailsPage, _selectedFeed, _selectedFeedIndex);
            }
            
            if (_pivot != null)
            {
                // this is a trick - used in order to resize the tabs
                PageGotFocus();
                _pivot_LoadItems();
            }
        }

        public void GobackToParent()
        {
            // The nested page empties its own pivot before the parent reloads its content.
            clearPivot();
            _parent.ReloadPage();
        }

        /// <summary>
        /// The navigator runs the innermost page's animation callback, so the deepest nested page
        /// handles the back transition. The method returns false when the navigator cannot go back.
        /// </summary>
        public override bool CanGoBack()
        {
            bool result = false;
            Twitter child = _GetCurrentChild(this);
            if (MainPage.PagesNavigator.CanGoBack())
            {
                MainPage.PagesNavigator.GoBack(child.animatePagesGoBack);
                result = true;
            }
            return result;
        }

        /// <summary>
        /// A nested page leaving "IFramePage" returns to its parent and clears the details page it
        /// leaves. Leaving its own details page only forgets the stored reference. On the root
        /// page, arriving at "IFramePage" reloads the pivot items. The base animation runs in every
        /// case.
        /// </summary>
        protected override void animatePagesGoBack(FrameworkElement fromPage, FrameworkElement toPage, EventHandler cbCompleted)
        {
            if (_parent != null)
            {
                if (fromPage.Name == "IFramePage")
                {
                    GobackToParent();
                    _ClearDetailsPage(fromPage);
                }
                else if (fromPage.Name == _GetDetailsPageName())
                {
                    _detailsPage = null;
                }
            }
            else if (toPage.Name == "IFramePage")
            {
                _pivot_LoadItems();
            }

            base.animatePagesGoBack(fromPage, toPage, cbCompleted);
        }
	}

}
