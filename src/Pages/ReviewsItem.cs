/*
 * ReviewsUtils maps a service type and a rating to an ARGB color string. ReviewsItem is a bindable
 * summary of one review source: title, reviews text, image, rating and rating color, plus an
 * ObservableCollection of ReviewItem children. Update reads a dictionary and rebuilds the children
 * when an "items" array is present, giving each child the current link handler. It then recomputes
 * the rating color from ServiceType and ItemRate. Each property setter raises its change event
 * only when the value actually differs, so reapplying identical data raises none.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;

namespace CyreZo.Pages
{
    public static class ReviewsUtils
    {
        /// <summary>
        /// Type 1 uses rating bands: below 1, then [1,2), [2,3), [3,4), [4,5) and exactly 5. A
        /// rating of 3.5 falls in [3,4) and gives "#FFF1A753". Ratings above 5, or NaN, match no
        /// band and keep the grey default. Type 2 returns one fixed color whatever the rating, and
        /// every other type returns grey.
        /// </summary>
        public static string GetRateColor(int Type, double Rate)
        {
            string color = "#FFCCCCCC";
            switch(Type)
            {
                case 1:
                    {
                        if (Rate < 1)
                            color = "#FFCCCCCC";
                        else if (Rate < 2)
                            color = "#FFD4A558";
                        else if (Rate < 3)
                            color = "#FFDDBF5D";
                        else if (Rate < 4)
                            color = "#FFF1A753";
                        else if (Rate < 5)
                            color = "#FFF1794A";
                        else if (Rate == 5)
                            color = "#FFE04D50";
                    }
                    break;
                case 2:
                    {
                        color = "#FF3097D2";
                    }
                    break;
            }
            return color;
        }
    }

    public class ReviewsItem : NotifyPropertyChange
    {

        string _title;
        string _reviews;
        string _imageUrl;
        /// <summary>
        /// The starting color and a rating of -1 apply until Update provides data.
        /// </summary>
        string _rateColor = "#FFE04D50";
        double _rate = -1;
        ObservableCollection<ReviewItem> _items;
        RoutedEventHandler _linkHandler;

        public AppColors AppColors
        {
            get { return MainPage.AppCreator.AppColors; }
        }

        /// <summary>
        /// Kept across updates and changed only when the data has "type". A later update without it
        /// still colors the rating by the earlier type.
        /// </summary>
        public int ServiceType { get; set; }

        /// <summary>
        /// Each setter below compares against the stored value first, so NotifyPropertyChanged
        /// fires only on a real change.
        /// </summary>
        public string ItemTitle
        {
            get { return _title; }
            set
            {
                if (_title != value)
                {
                    _title = value;
                    NotifyPropertyChanged("ItemTitle");
                }
            }
        }
        public string ItemReviews
        {
            get { return _reviews; }
            set
            {
                if (_reviews != value)
                {
                    _reviews = value;
                    NotifyPropertyChanged("ItemReviews");
                }
            }
        }
        public string ItemImage
        {
            get { return _imageUrl; }
            set
            {
                if (_imageUrl != value)
                {
                    _imageUrl = value;
                    NotifyPropertyChanged("ItemImage");
                }
            }
        }
        public string ItemRateColor
        {
            get { return _rateColor; }
            set
            {
                if (_rateColor != value)
                {
                    _rateColor = value;
                    NotifyPropertyChanged("ItemRateColor");
                }
            }
        }
        public double ItemRate
        {
            get { return _rate; }
            set
            {
                if (_rate != value)
                {
                    _rate = value;
                    NotifyPropertyChanged("ItemRate");
                }
            }
        }

        /// <summary>
        /// Replacing the collection raises "Items", so bound lists switch to the new set of
        /// reviews.
        /// </summary>
        public ObservableCollection<ReviewItem> Items
        {
            get { return _items; }
            set
            {
                if (_items != value)
                {
                    _items = value;
                    NotifyPropertyChanged("Items");
                }
            }
        }
        /// <summary>
        /// Stores the handler and copies it onto the existing children. Children built later in
        /// Update copy it when they are created. This means the handler works whether it is set
        /// before Update (as in RenderTabs) or after the constructor (as in
        /// Reviews._CreateItemsContent).
        /// </summary>
        public RoutedEventHandler ItemRichTextLinkHandler
        {
            get { return _linkHandler; }
            set
            {
                _linkHandler = value;
                if (Items != null)
                {
                    foreach (ReviewItem i in Items)
                    {
                        i.ItemRichTextLinkHandler = _linkHandler;
                    }
                }
            }
        }

        public void Update(IDictionary<string, object> itemData)
        {
            // The current title is passed as the third argument, so data without "title" does not
            // blank a tab title set from the tabs list.
            ItemTitle = Utils.GetStringFromData(itemData, "title", ItemTitle);
            ItemReviews = Utils.GetStringFromData(itemData, "reviewsText");
            ItemImage = Utils.GetStringFromData(itemData, "imageUrl");

            // Unlike ReviewItem, a missing rating leaves the previous rating in place rather than
            // resetting it to -1.
            if (itemData.ContainsKey("rating") && itemData["rating"] != null)
                ItemRate = System.Convert.ToDouble(itemData["rating"]);

            if (itemData.ContainsKey("items"))
            {
                
                // Every element must be a dictionary, or the foreach cast throws. The new list is
                // built in full and assigned once, so bound views see one replacement instead of
                // many additions.
                System.Array itemsData = itemData["items"] as System.Array;
                ObservableCollection<ReviewItem> reviews = new ObservableCollection<ReviewItem>();
                foreach (IDictionary<string, object> obj in itemsData)
                {
                    ReviewItem ri = new ReviewItem(obj);
                    ri.ItemRichTextLinkHandler = ItemRichTextLinkHandler;
                    reviews.Add(ri);
                }
                Items = reviews;
            }

            if (itemData.ContainsKey("type"))
                ServiceType = System.Convert.ToInt32(itemData["type"]);

            // Recomputed on every update from the current ServiceType and ItemRate, even when
            // neither was present in this data.
            ItemRateColor = ReviewsUtils.GetRateColor(ServiceType, ItemRate);
        }
        public ReviewsItem(IDictionary<string, object> itemData)
        {
            Update(itemData);
        }

        public ReviewsItem()
        {

        }
    }
}
