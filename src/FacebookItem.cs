/*
 * Adds a comment count, its caption and the poster's picture URL to a FeedItem, all read from the
 * same feed dictionary the base constructor receives.
 */
using System.Collections.Generic;

namespace CyreZo
{
    public class FacebookItem : FeedItem
    {
        public int ItemNumberOfComments { get; set; }
        public string ItemCommentsText { get; set; }
        public string ItemFromPicture { get; set; }

        public FacebookItem(IDictionary<string, object> feed)
            : base(feed)
        {
            // Items with an image get 24 pixels above it and 16 below; items without one get no
            // margin.
            if (!string.IsNullOrEmpty(ItemImage)) ItemImageMargin = new System.Windows.Thickness(0, 24, 0, 16); else ItemImageMargin = new System.Windows.Thickness(0, 0, 0, 0);
            ItemNumberOfComments = 0;
            if (feed.ContainsKey("commentsNumber"))
            {
                ItemNumberOfComments = System.Convert.ToInt32(feed["commentsNumber"]);
            }
            ItemCommentsText = ItemNumberOfComments.ToString() + " comments";
            ItemFromPicture = Utils.GetURLFromData(feed, "fromPicture", null);
        }
    }
}
