using System.Collections.Generic;
using System.Windows;

namespace CyreZo {
  public class TwitterItem : FeedItem {
    //
    // ItemDescription contains the item_message. This property contains item_description and has
    // been prepared for use in a rich text control
    //
    public string ItemRichDescription { get; set; }
    //
    // The authors name
    //
    public string ItemAuthorName { get; set; }
    //
    // The authors screen name, prefixed with "@"
    //
    public string ItemScreenName { get; set; }
    //
    // The authors image url
    //
    public string ItemAuthorImage { get; set; }
    //
    // Total Followers
    //
    public string ItemFollowers { get; set; }
    //
    // Total Statuses
    //
    public string ItemStatuses { get; set; }

    public Visibility ItemFollowersVisibily { get; set; }

    public Visibility ItemTweetsVisibily { get; set; }

    public TwitterItem(IDictionary<string, object> feed)
      : base(feed) {

      ItemRichDescription = Utils.PrepareTextForRichTextXaml(Utils.GetStringFromData(feed, "feedRichDescription", ItemDescription));

      ItemScreenName = Utils.GetStringFromData(feed, "user", null);
      ItemAuthorName = Utils.GetStringFromData(feed, "name", ItemScreenName);
      ItemScreenName = "@" + ItemScreenName;
      ItemAuthorImage = Utils.GetURLFromData(feed, "picture", null);
      ItemFollowers = Utils.GetStringFromData(feed, "totalFollowers", null);
      ItemFollowersVisibily = string.IsNullOrEmpty(ItemFollowers) ? System.Windows.Visibility.Collapsed : System.Windows.Visibility.Visible;

      ItemStatuses = Utils.GetStringFromData(feed, "totalStatuses", null);
      ItemTweetsVisibily = string.IsNullOrEmpty(ItemStatuses) ? System.Windows.Visibility.Collapsed : System.Windows.Visibility.Visible;

      if (!string.IsNullOrEmpty(ItemImage)) {
        ItemImageMargin = new Thickness(0, 7, 16, 0);
      }
      else {
        ItemImageMargin = new Thickness(0, 0, 0, 0);
      }
    }
  }
}
