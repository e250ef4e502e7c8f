/*
 * Holds the fields every feed entry shares, filled from a parsed dictionary, plus the layout
 * values (image margin and visibility) a template binds to. Subclasses run the dictionary
 * constructor first and then overwrite fields such as ItemURL or ItemImageMargin.
 */
using System;
using System.Collections.Generic;

using System.Windows;

namespace CyreZo
{
	public class FeedItem
	{
		public Dictionary<string, object> ItemSocial = null;
		public Dictionary<string, object> TabData = null;

		public FeedItem()
		{
		}

		public FeedItem(IDictionary<string, object> feed)
		{
			if (feed == null)
			{
				// A null feed leaves every property at its default, including a null AppColors.
				return;
			}

			ItemTitle = Utils.GetStringFromData(feed, "title");
			if (feed.ContainsKey("id"))
			{
				ItemID = Convert.ToInt32(feed["id"]);
			}
			ItemDescription = Utils.GetStringFromData(feed, "description");
			ItemTime = Utils.GetStringFromData(feed, "timeText");
			ItemURL = Utils.GetURLFromData(feed, "url");

			ItemImage = Utils.GetURLFromData(feed, "image");
			if (ItemImage != null && ItemImage != "")
			{
				// With an image present, a right gap of 10 separates it from the text; without one
				// the image collapses and takes no room.
				ItemImageMargin = new Thickness(0.0, 0.0, 10.0, 0.0);
				ItemImageVisibility = System.Windows.Visibility.Visible;
			}
			else
			{
				ItemImageMargin = new Thickness(0.0, 0.0, 0.0, 0.0);
				ItemImageVisibility = System.Windows.Visibility.Collapsed;
			}

			if (feed.ContainsKey("social"))
			{
				ItemSocial = (Dictionary<string,object>)feed["social"];
			}
			this.AppColors = MainPage.AppCreator.AppColors;
		}

		public string ItemTitle { get; set; }
		public int ItemID { get; set; }
		public string ItemDescription { get; set; }
		public string ItemImage { get; set; }
		public Visibility ItemImageVisibility { get; set; }
		public Thickness ItemImageMargin { get; set; }
		public string ItemURL { get; set; }
		public string ItemTime { get; set; }

		public AppColors AppColors { get; set; }
		public System.Windows.RoutedEventHandler ItemLinkHandler { get; set; }
	}

}
