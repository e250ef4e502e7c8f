/*
 * Turns one review's dictionary, as deserialized from JSON, into plain properties for a single
 * review row. UpdateItem reads the description, link, time text, rating, a nested reviewer
 * dictionary and a type. It appends a hyperlink to the description when a link is present and
 * passes the result to Utils.PrepareTextForRichTextXaml for rich-text display. It then picks the
 * rating color through ReviewsUtils.GetRateColor. The class raises no change notifications, unlike
 * its container ReviewsItem.
 */
using System.Collections.Generic;
using System.Windows;

namespace CyreZo.Pages
{
    public class ReviewItem
    {
        /// <summary>
        /// Read from MainPage.AppCreator on every get, so templates bound to a review always see
        /// the current shared colors.
        /// </summary>
        public AppColors AppColors
        {
            get { return MainPage.AppCreator.AppColors; }
        }

        public string ItemDescription { get; set; }
        public string ItemRichDescription { get; set; }
        public string ItemURL { get; set; }
        public string ItemReviewerName { get; set; }
        public string ItemReviewerImage { get; set; }
        public string ItemTimeAgo { get; set; }
        public double ItemRate { get; set; }
        public string ItemRateColor { get; set; }
        /// <summary>
        /// ReviewsItem assigns this from its own handler when it creates each review.
        /// </summary>
        public RoutedEventHandler ItemRichTextLinkHandler { get; set; }

        public void UpdateItem(IDictionary<string, object> itemData)
        {
            ItemDescription = Utils.GetStringFromData(itemData, "description");
            ItemURL = Utils.GetURLFromData(itemData, "link");
            ItemTimeAgo = Utils.GetStringFromData(itemData, "timeAgo");

            // A missing or null rating becomes -1. With type 1, GetRateColor then falls into the
            // first band (below 1) and returns grey.
            if (itemData.ContainsKey("rating") && itemData["rating"] != null)
                ItemRate = System.Convert.ToDouble(itemData["rating"]);
            else
                ItemRate = -1;

            // When the key is absent, the reviewer name and image keep their earlier values, which
            // are null on a new item. A present name is shown with a "by " prefix.
            if (itemData.ContainsKey("reviewer"))
            {
                IDictionary<string, object> reviewer = itemData["reviewer"] as IDictionary<string, object>;
                ItemReviewerImage = Utils.GetURLFromData(reviewer, "imageUrl");
                ItemReviewerName = "by " + Utils.GetStringFromData(reviewer, "name");
            }

            // Set Rich Text
            if (!string.IsNullOrEmpty(ItemDescription))
            {
                // The URL goes into TargetName, where a link click handler such as
                // Reviews.link_Click reads it. For description "Good" and link "u", the text
                // becomes Good<Hyperlink TargetName="u"> Read More</Hyperlink> before preparation.
                string linkStr = string.IsNullOrEmpty(ItemURL) ? "" : "<Hyperlink TargetName=\"" + ItemURL + "\"> Read More</Hyperlink>";
                ItemRichDescription = Utils.PrepareTextForRichTextXaml(ItemDescription + linkStr);
            }

            // Update Rate Color
            int type = 0;
            // A missing type stays 0, which GetRateColor maps to its grey default whatever the
            // rating.
            if (itemData.ContainsKey("type"))
                type = System.Convert.ToInt32(itemData["type"]);
            ItemRateColor = ReviewsUtils.GetRateColor(type, ItemRate);
        }
        public ReviewItem(IDictionary<string, object> itemData)
        {
            UpdateItem(itemData);
        }

        /// <summary>
        /// Leaves every property at its default, so ItemRate is 0, not the -1 used for a missing
        /// rating.
        /// </summary>
        public ReviewItem()
        {

        }
    }
}
