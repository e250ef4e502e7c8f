/*
 * Extends a feed item with optional geolocation read from the same dictionary the base constructor
 * receives, and attaches a map icon image when a latitude is present.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System;
using System.Collections.Generic;

namespace CyreZo
{
    public class BlogItem : FeedItem
    {
        public double ItemLongitude
        {
            get;
            set;
        }

        public double ItemLatitude
        {
            get;
            set;
        }

        public bool ItemGeo
        {
            get;
            set;
        }

        public ImageSource ItemShowMapImage
        {
            get;
            set;
        }

        public BlogItem(IDictionary<string, Object> feed):
            base(feed)
        {
            ItemGeo = false;
            if (feed.ContainsKey("geo_lat") && (feed["geo_lat"] != null))
            {
                ItemGeo = true;
                ItemLatitude = Convert.ToDouble(feed["geo_lat"]);
                if (feed.ContainsKey("geo_long"))
                {
                    ItemLongitude = Convert.ToDouble(feed["geo_long"]);
                }
                BitmapImage mapImage = new BitmapImage();
                // None removes the default delayed creation, so the bitmap is created as soon as
                // its source is set.
                mapImage.CreateOptions = BitmapCreateOptions.None;
                mapImage.UriSource = new Uri("Images/Geo.png", UriKind.Relative);
                ItemShowMapImage = mapImage; 
            }
        }      
    }
}
