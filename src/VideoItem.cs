using System.Collections.Generic;
using System.Windows;

namespace CyreZo {
  public class VideoItem : FeedItem {
    //
    // The large image of the video
    //
    public string ItemLargeImage { get; set; }
    //
    // The duration of the video for example 0:59
    //
    public string ItemDuration { get; set; }
    //
    // The number of views
    //
    public string ItemViews { get; set; }
    // 
    // Additional video information
    //
    public object ItemInfo { get; set; }
    //
    // Embed content URL of the video
    //
    public string ItemEmbedContent { get; set; }
    //
    // Mobile content URL of the video
    //      
    public string ItemMobileContent { get; set; }
    //
    // Video Id
    //
    public string ItemVideoId { get; set; }

    public VideoItem(IDictionary<string, object> feed)
      : base(feed) {

      ItemLargeImage = Utils.GetURLFromData(feed, "largeImage", ItemURL);
      ItemDuration = Utils.GetStringFromData(feed, "duration", null);
      ItemViews = Utils.GetStringFromData(feed, "views", null);
      ItemVideoId = Utils.GetStringFromData(feed, "videoId", null);

      if (feed.ContainsKey("info")) {
        ItemInfo = feed["info"];
      }

      ItemEmbedContent = Utils.GetURLFromData(feed, "embedContent", null);
      ItemMobileContent = Utils.GetURLFromData(feed, "mobileContent", null);
    }
  }
}
