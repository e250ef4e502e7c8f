/*
 * Turns one event's parsed dictionary into a bindable item. After the shared feed fields, it
 * copies the preformatted date and time strings, the numeric day and year, and the location. From
 * a nested venue dictionary it takes the address and coordinates. When both coordinates are
 * nonzero, the event is marked as mappable and gets a relative map icon.
 */
using System;
using System.Collections.Generic;

using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace CyreZo
{
	public class EventsItem : FeedItem
	{
		public EventsItem(Dictionary<string, object> feed)
			: base(feed)
		{
			ItemFormattedTime = Utils.GetStringFromData(feed, "formattedTime");
			ItemFormattedDate = Utils.GetStringFromData(feed, "formattedDate");
			ItemFormattedShortDate = Utils.GetStringFromData(feed, "formattedShortDate");
			if (feed.ContainsKey("day"))
			{
				// Convert.ToInt32 accepts a JSON number or a numeric string, and an absent key
				// leaves 0.
				ItemDay = Convert.ToInt32(feed["day"]);
			}
			if (feed.ContainsKey("month"))
			{
				ItemMonth = Utils.GetStringFromData(feed, "month");
			}
			if (feed.ContainsKey("year"))
			{
				ItemYear = Convert.ToInt32(feed["year"]);
			}
			ItemLocation = Utils.GetStringFromData(feed, "location");
			if(feed.ContainsKey("venue"))
			{
				Dictionary<string, object> venueData = (feed["venue"]) as Dictionary<string, object>;
				if (venueData != null)
				{
					ItemAddress = Utils.GetStringFromData(venueData, "location");
					// Only 'lat' is tested here, so a venue that has 'lat' must also carry 'long'.
					if (venueData.ContainsKey("lat") == true)
					{
						ItemLatitude = Convert.ToDouble(venueData["lat"]);
						ItemLongitude = Convert.ToDouble(venueData["long"]);
						// A zero on either axis counts as no location: lat 51.5 with long 0 leaves
						// ItemGeo false, so no map button is offered.
						if (ItemLatitude != 0 && ItemLongitude != 0)
						{
							ItemGeo = true;
							BitmapImage mapImage = new BitmapImage();
							mapImage.CreateOptions = BitmapCreateOptions.None;
							mapImage.UriSource = new Uri("/Images/Geo.png", UriKind.Relative);
							ItemShowMapImage = mapImage;
						}
					}
				}
			}
		}

		public string ItemFormattedTime { get; set; }
		public string ItemFormattedDate { get; set; }
		public string ItemFormattedShortDate { get; set; }
		public int ItemDay { get; set; }
		public string ItemMonth { get; set; }
		public int ItemYear { get; set; }
		public double ItemLongitude { get; set; }
		public double ItemLatitude { get; set; }
		public bool ItemGeo { get; set; }
		public string ItemLocation { get; set; }
		public string ItemAddress { get; set; }
		public System.Windows.Media.ImageSource ItemShowMapImage { get; set; }
		public System.Windows.Media.ImageSource ItemTicketImage { get; set; }
	}
}
