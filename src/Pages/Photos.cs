/*
 * Turns a feed's photo list into a two-column thumbnail view, and when a thumbnail is chosen,
 * navigates to a gallery page showing large images with title, date and position.
 * _CreateItemsContent builds the PhotoItem list, gives the medium URLs to the thumbnail control
 * and keeps the list in its Tag. The gallery later reads that same list and takes the large URLs
 * in the same order, so an index points to the same photo in both. Updating the details page
 * releases the thumbnails and opens the gallery at the thumbnail's selected index. Going back
 * unhooks the gallery and rebuilds pivot or panorama content as needed.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Phone.Controls;
using CyreZo.PhotoGallery;

namespace CyreZo.Pages
{
    public class Photos : PageController
    {
        public Photos(PageItem pageItem, MainPage Owner) : base(pageItem, Owner)
        {
            _showShareOnDetailsPage = false;
        }

        /// <summary>
        /// Position is one-based, so index 4 of 12 photos shows "5/12"; any exception, such as an
        /// out-of-range index or text blocks not yet found, leaves the texts as they were.
        /// </summary>
        private void _UpdateDetailsPage(int index)
        {
            try
            {
                ObservableCollection<PhotoItem> items = (ObservableCollection<PhotoItem>)_photoController.Tag;
                PhotoItem item = items[index];

                _imageName.Text = item.ItemTitle;
                _imageDate.Text = item.ItemDate;
                _imageOfTotal.Text = (index + 1).ToString() + "/" + items.Count.ToString();
            }
            catch (Exception)
            {
                // No photos to display.
            }
        }
        /// <summary>
        /// Callback method to show the photo gallery. Gets triggered by animation engine.
        /// </summary>
        /// <param name="galleryPage"></param>
        /// <param name="items"></param>
        /// <param name="index"></param>
        private void _ShowPhotoGallery(FrameworkElement galleryPage, ObservableCollection<PhotoItem> items, int index = 0)
        {
            try
            {
                // The first PhotoGalleryControl under the page is used; without one, nothing is
                // shown.
                if ((_gallery = galleryPage.FindVisualChild<PhotoGalleryControl>(p => true)) == null)
                    return;

                // Built in the same order as the PhotoItem list, so gallery indexes match it.
                Collection<string> imagesURL = new Collection<string>();
                // Create collection to send to PhotoGallery
                items.Do(item => imagesURL.Add(item.ItemImageLarge));

                _gallery.ItemsSource = imagesURL;
                // These names must match elements in the gallery page; a field is null when its
                // element is absent.
                _stripeTop = (FrameworkElement)galleryPage.FindName("StripeTop");
                _stripeBottom = (FrameworkElement)galleryPage.FindName("StripeBottom");
                _imageName = (TextBlock)galleryPage.FindName("ImageName");
                _imageDate = (TextBlock)galleryPage.FindName("ImageDate");
                _imageOfTotal = (TextBlock)galleryPage.FindName("ImageOfTotal");

                // Each handler is removed before it is added, so repeated visits to the gallery
                // subscribe only once.
                _gallery.PhotoClicked -= gallery_PhotoClicked;
                _gallery.PhotoClicked += gallery_PhotoClicked;
                _gallery.PhotoSelectionChanged -= gallery_PhotoSelectionChanged;
                _gallery.PhotoSelectionChanged += gallery_PhotoSelectionChanged;

                _gallery.SetMainPage(_mainPage);

                // The picture and the texts use the same index.
                _gallery.ShowPicture(index);
                _UpdateDetailsPage(index);
            }
            catch (Exception)
            {
                return;
            }
        }

        /// <summary>
        /// Keeps the array order; every element must be an IDictionary&lt;string, object&gt;, since
        /// the foreach casts it and any other type throws InvalidCastException.
        /// </summary>
        private ObservableCollection<PhotoItem> getPhotoFeeds(Array feedsArray)
        {
            ObservableCollection<PhotoItem> _feedItems = new ObservableCollection<PhotoItem>();
            PhotoItem item;
            foreach (IDictionary<string, object> dict in feedsArray)
            {
                item = new PhotoItem(dict);
                _feedItems.Add(item);
                // Released reference.
                item = null;
            }

            return _feedItems;
        }

        /// <summary>
        /// Leaves _contentPanorama null, so animatePagesGoBack rebuilds the panorama on the next
        /// return, because it rebuilds whenever that field is not a ListBox.
        /// </summary>
        private void _ClearPanoramaContent()
        {
            // Clear panorama item.
            _pageItem.PanoramaItem.Content = null;
            _contentPanorama = null;
            _tabsArray = null;
        }

        #region PageController overrides.
        // Overrides placeholder.
        protected override string _GetDetailsPageName()
        {
            return "Photos/PhotoGallery";
        }
        // Override PageController method
        protected override void _ShowItem(object sender, SelectionChangedEventArgs e)
        {
                // The event arguments are not used; the chosen photo is read later from the
                // thumbnail control's SelectedIndex.
                MainPage.PagesNavigator.GoTo(_GetDetailsPageName(), animatePagesGoTo);
                return;
        }

        /// <summary>
        /// Creates all items for this tab
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        protected override UIElement _CreateItemsContent(IDictionary<string, object> data, int count = 999)
        {
            // Returns null without a feedsList and a message element for an empty list.
            if (!data.ContainsKey("feedsList"))
                return null;

            Array array = data["feedsList"] as Array;

            ObservableCollection<PhotoItem> feeds = getPhotoFeeds(array);

            // Only loads "Images"
            if (feeds.Count == 0)
                return Utils.CreateMessageContent("There are no photos to display");

            // _photoController always holds the control built last, and the details update reads
            // its Tag and SelectedIndex.
            _photoController = new PhotosThumbnailsControl();

            Collection<string> imagesURL = new Collection<string>();
            // Create collection to send to PhotosThumbnailsControl
            feeds.Do(item => imagesURL.Add(item.ItemImageMedium));

            _photoController.ItemsSource = imagesURL;
            _photoController.Tag = feeds;
            
            _photoController.SelectionChanged -= Item_SelectionChanged;
            _photoController.SelectionChanged += Item_SelectionChanged;

            _photoController.Unloaded += _photoController_Unloaded;

            return _photoController;
        }
        /// <summary>
        /// Content is built only when the pivot item does not already hold a thumbnail control, so
        /// returning to a loaded tab keeps it.
        /// </summary>
        protected override void _LoadContent(PivotItem pivotItem, int itemIndex)
        {
            // New Pivot item selected? We load the contents.
            if (!(pivotItem.Content is PhotosThumbnailsControl))
                RenderSavedFeedsForTab(itemIndex);
        }
        /// <summary>
        /// A null ItemsSource does not rebuild anything, because the control's setter lays out only
        /// non-null sources.
        /// </summary>
        protected override void _ClearItemsLayout(FrameworkElement container)
        {
            PhotosThumbnailsControl current = container.FindVisualChild<PhotosThumbnailsControl>(p => true);
            if (current != null)
            {
                current.SelectionChanged -= Item_SelectionChanged;
                current.ItemsSource = null;
            }
        }
        /// <summary>
        /// The feeds are read from Tag before Dispose, and Dispose clears only images and rows, so
        /// SelectedIndex is still valid: choosing the third thumbnail opens the gallery at index 2,
        /// showing 3/N.
        /// </summary>
        protected override void _UpdateDetailsPage(FrameworkElement detailsPage, FeedItem feedItem, int feedIndex)
        {
            ObservableCollection<PhotoItem> feeds = (ObservableCollection<PhotoItem>)_photoController.Tag;
            _photoController.Dispose();
            _ShowPhotoGallery(detailsPage, feeds, _photoController.SelectedIndex);
        }
        #endregion

        #region Stripes
        FrameworkElement _stripeTop;
        FrameworkElement _stripeBottom;
        TextBlock _imageName;
        TextBlock _imageDate;
        TextBlock _imageOfTotal;
        PhotosThumbnailsControl _photoController;
        PhotoGalleryControl _gallery;

        /// <summary>
        /// Override this to replace animation mechanics and plug your own.
        /// </summary>
        /// <param name="fromPage"></param>
        /// <param name="toPage"></param>
        /// <param name="cbCompleted"></param>
        protected override void animatePagesGoBack(FrameworkElement fromPage, FrameworkElement toPage, EventHandler cbCompleted)
        {
            // Leaving the gallery page unloads it, detaches both handlers and clears its source
            // before the base transition runs.
            if (fromPage.Name == _GetDetailsPageName())
            {
                _gallery.Unload();
                _gallery.PhotoClicked -= gallery_PhotoClicked;
                _gallery.PhotoSelectionChanged -= gallery_PhotoSelectionChanged;
                _gallery.ItemsSource = null; 
            }
            // Returning to IFramePage reloads the pivot's items when a pivot exists.
            if (toPage.Name == "IFramePage" && _pivot != null)
            {
                _pivot_LoadItems();
            }

            if (toPage.Name == "panorama" && (!(_contentPanorama is ListBox)))
            {
                _ClearPanoramaContent();
                GetPanoramaContent();
            }
            // Call base implementation.
            base.animatePagesGoBack(fromPage, toPage, cbCompleted);
        }
        /// <summary>
        /// Runs once per control because it unsubscribes itself; if the control was the panorama
        /// content, that content is cleared so the next return rebuilds it.
        /// </summary>
        void _photoController_Unloaded(object sender, RoutedEventArgs e)
        {
            PhotosThumbnailsControl pController = (PhotosThumbnailsControl)sender;

            if (pController == _contentPanorama)
                _ClearPanoramaContent();

            pController.SelectionChanged -= Item_SelectionChanged;
            pController.Unloaded -= _photoController_Unloaded;
        }
        // Triggered when an image is tapped & hold
        void gallery_PhotoClicked(object sender, PhotoClickedEventArgs e)
        {
            // Both stripes toggle together, keyed on the top stripe's visibility.
            if (_stripeTop.Visibility == Visibility.Collapsed)
            {
                _stripeTop.Visibility = Visibility.Visible;
                _stripeBottom.Visibility = Visibility.Visible;
            }
            else
            {
                _stripeTop.Visibility = Visibility.Collapsed;
                _stripeBottom.Visibility = Visibility.Collapsed;
            }
        }
        void gallery_PhotoSelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // The first added item is converted to an int and used as the photo index, so the
            // gallery must report indexes here.
            int index = Convert.ToInt32(e.AddedItems[0]);

            _UpdateDetailsPage(index);
        }
        #endregion
    }
}
