/*
 * Builds a photo feed entry from a key-value dictionary, passing it to the base class before
 * reading its own image and date fields.
 */
using System.Collections.Generic;

namespace CyreZo
{
public class PhotoItem : FeedItem
{
  public string ItemImageLarge { get; set; }
  public string ItemImageMedium { get; set; }
  public string ItemImageSmall { get; set; }

  public string ItemDate { get; set; }

  public PhotoItem(IDictionary<string, object> feed)
	: base(feed)
  {
    // Order matters: small must be set before medium, and medium before large, because each later
    // value is passed into the next lookup.
    ItemImageSmall = Utils.GetURLFromData(feed, "smallImage", null);
    ItemImageMedium = Utils.GetURLFromData(feed, "mediumImage", ItemImageSmall);
    ItemImageLarge = Utils.GetURLFromData(feed, "largeImage", ItemImageMedium);
    if(feed.ContainsKey("date")) {
      // The direct cast throws if the stored value is not a string.
      ItemDate = (string)feed["date"];
    }
  }
}
} // end namespace
