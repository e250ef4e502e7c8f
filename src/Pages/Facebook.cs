/*
 * Shows a Facebook page as a feed list built from a data template chosen by layout keys, and shows
 * per-item details with comments. When a details page opens for an item that has comments, a
 * loading footer is shown and a browser command asks for the comments. The "renderComments" page
 * command later delivers them to _RenderComments. That method drops replies that no longer match
 * the selected tab and item. Leaving the details page clears its viewer's data.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using CyreZo.Controls;
using Microsoft.Phone.Shell;

namespace CyreZo.Pages
{
    public class Facebook:PageController
    {
        /// <summary>
        /// The details viewer that was last updated; comment replies are written into it and it is
        /// cleared when the details page is left.
        /// </summary>
        ScrollItemContentViewer _detailsPage;
        public Facebook(PageItem pageItem, MainPage Owner): base(pageItem, Owner)
        {

        }

        /// <summary>
        /// Applies a comments reply only if the details page is still current and the reply's
        /// tabIndex and itemIndex equal the selection that requested it, so late replies for
        /// another item are discarded.
        /// </summary>
        private void _RenderComments(string dataStr)
        {
            if (MainPage.PagesNavigator.CurrentPage.Name != this._GetDetailsPageName())
                return;

            var json = MainPage.jSer.DeserializeObject(dataStr) as IDictionary<string, object>;
            var tabIndex = Convert.ToInt32(json["tabIndex"]);
            var itemIndex = Convert.ToInt32(json["itemIndex"]);
            if (tabIndex != _selectedTab || itemIndex != _selectedFeedIndex)
                return;

            // Setting this footer content takes the place of the loading footer shown while
            // comments were requested.
            var footer = new StackPanel{ Height=80, Width=480 };
            _detailsPage.FooterContent = footer;

            Collection<FacebookCommentItem> newItemsSource = new Collection<FacebookCommentItem>();
            var jComments = json["items"] as Array;
            // The comments array is reversed in place before being wrapped, so the list shows them
            // in the opposite order from the reply.
            Array.Reverse(jComments);
            foreach (var jComment in jComments)
                newItemsSource.Add(new FacebookCommentItem(jComment as IDictionary<string, object>));

            _detailsPage.ItemsSource = newItemsSource;
        }

        #region Override methods
        protected override string _GetItemType()
        {
            return "CyreZo.FacebookItem";
        }

        protected override string _GetDetailsPageName()
        {
            return "Facebook/FacebookDetailsPage";
        }

        protected override void _UpdateDetailsPage(FrameworkElement detailsPage, FeedItem feedItem, int feedIndex)
        {
            base._UpdateDetailsPage(detailsPage, feedItem, feedIndex);

            var viewer = detailsPage as ScrollItemContentViewer;
            if (viewer != null)
            {
                _detailsPage = viewer;
                // Reset for each item so a footer from a previous item with comments does not
                // carry over.
                viewer.FooterTemplate = null;

                var facebookItem = feedItem as FacebookItem;
                if (facebookItem.ItemNumberOfComments > 0)
                {
                    viewer.FooterTemplate = Application.Current.Resources["LoadingTemplate"] as DataTemplate;

                    // The selected tab and this feedIndex travel with the request; _RenderComments
                    // compares the reply's indices against the same selection fields.
                    var param = new string[] { "conduit_fireEventForPage", "pageModelCommand", this._pageItem.PageId, "getCommentsForItem", _selectedTab.ToString(), feedIndex.ToString() };
                    this._mainPage.RunBrowserCommand(param);
                }
            }
        }

        protected override UIElement _CreateItemsContent(IDictionary<string, object> data, int count=999)
        {
            //Load template
            string layoutType = "FacebookFeedItemTemplate";
            string layoutNumber = "0";

            if (data.ContainsKey("layoutType"))  
                layoutType = data["layoutType"] as string;

            if (data.ContainsKey("layoutNumber")) 
                layoutNumber = data["layoutNumber"] as string;

            // With neither key present this gives "FacebookFeedItemTemplate_0"; a present but
            // non-string layoutType becomes null and yields "_0".
            string template = layoutType + "_" + layoutNumber;

            var numOfLikes = Utils.GetStringFromData(data, "likes", "0");
            var title = Utils.GetStringFromData(data, "name");
            var picture = Utils.GetURLFromData(data, "picture");
            var category = Utils.GetStringFromData(data, "category");
            
            var jFeedsList = data["feedsList"] as System.Array;

            var feedsTemplate = _mainPage.Resources[template] as DataTemplate;
            var content = feedsTemplate.LoadContent() as FrameworkElement;
            content.DataContext = this;

            // Set facebook image, title and #of likes
            var image = content.FindName("FacebookImage") as Image;
            if (image != null && !String.IsNullOrEmpty(picture))
                image.Source = new BitmapImage(new Uri(picture, UriKind.Absolute));

            var titleTextBlock = content.FindName("FacebookTitle") as TextBlock;
            if (titleTextBlock != null)
                titleTextBlock.Text = title;

            var numOfLikesTextBlock = content.FindName("FacebookNumOfLikes") as TextBlock;
            if (numOfLikesTextBlock != null)
                numOfLikesTextBlock.Text = numOfLikes;

            var categoryTextBlock = content.FindName("Category") as TextBlock;
            if (categoryTextBlock != null)
                categoryTextBlock.Text = category;

            // Only non-empty header values are passed on to getFeeds along with the feed list.
            var viewerData = new System.Collections.Generic.Dictionary<string, object>();

            if (!string.IsNullOrEmpty(numOfLikes))
                viewerData["likes"] = numOfLikes;

            if (!string.IsNullOrEmpty(title))
                viewerData["name"] = title;

            if (!string.IsNullOrEmpty(picture))
                viewerData["picture"] = picture;

            if (!string.IsNullOrEmpty(category))
                viewerData["category"] = category;

            // Setup Feed Listing
            var viewer = content as CyreZo.Controls.ScrollItemContentViewer;
            viewer.ItemsSource = getFeeds(viewerData, jFeedsList, this._GetItemType(), count);
            // Removing before adding keeps a single subscription if the same viewer is set up
            // again.
            viewer.SelectionChanged -= Item_SelectionChanged;
            viewer.SelectionChanged += Item_SelectionChanged;

            if (this._pivotLoaded)
            {
                // When the pivot is loaded, the header grid gets a mostly transparent white
                // background.
                var grid = viewer.HeaderContent as Grid;
                grid.Background = new SolidColorBrush(Utils.ArgbToColor("#20FFFFFF", true));
            }
            return content;
        }

        protected override bool ProcessPageCommand(string command, string data)
        {
            // Starts true so "renderComments" counts as handled; other commands take the base
            // class's result.
            bool processed = true;
            switch (command)
            {
                case "renderComments":
                    _RenderComments(data);
                    break;

                default:
                    processed = base.ProcessPageCommand(command, data);
                    break;
            }
            return processed;
        }
        #endregion Override methods

        protected override void animatePagesGoBack(FrameworkElement fromPage, FrameworkElement toPage, EventHandler cbCompleted)
        {
            // Clears the details viewer's binding and items when going back from it, so the next
            // item does not show stale comments.
            if (fromPage.Name == _GetDetailsPageName() && _detailsPage != null)
            {
                _detailsPage.DataContext = null;
                _detailsPage.ItemsSource = null;
            }
            
            base.animatePagesGoBack(fromPage, toPage, cbCompleted);
        }

    }//public class Facebook:PageController
    
}//namespace CyreZo.Pages
