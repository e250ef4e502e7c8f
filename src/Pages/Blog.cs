/*
 * Drives the blog section by filling the shared details page from a BlogItem, with its image, its
 * title and an optional map button, and by opening a map at the item's coordinates when that
 * button is pressed. The button's Click handler is attached while a details page is filled and
 * detached when that page is left.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using Microsoft.Phone.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace CyreZo.Pages {
  public class Blog : PageController {

    public Blog(PageItem pageItem, MainPage Owner)
      : base(pageItem, Owner) {

    }
    protected override string _GetItemType() {
      return "CyreZo.BlogItem";
    }

    protected override string _GetDetailsPageName() {
      return "Blog/BlogDetailsPage";
    }

    /// <summary>
    /// Runs the base fill first, then sets the image, title and map-button parts; any named element
    /// the page lacks is skipped.
    /// </summary>
    protected override void _UpdateDetailsPage(FrameworkElement detailsPage, FeedItem feedItem, int feedIndex) {
      base._UpdateDetailsPage(detailsPage, feedItem, feedIndex);

      Image image = (Image)detailsPage.FindName("DetailsImage");
      BlogItem blogItem = feedItem as BlogItem;
      string image_url = blogItem.ItemImage;

      if (image != null) {
        if (image_url == null || image_url == "") {
          image.Source = null;
        }
        else {
          image.Source = new BitmapImage(new Uri(image_url, UriKind.Absolute));
        }
      }

      TextBlock detailsTitle = (TextBlock)detailsPage.FindName("DetailsTitle");
      if (detailsTitle != null) {
        detailsTitle.Text = blogItem.ItemTitle;
        // A zero font size keeps an empty title from reserving a line of height; any other title
        // gets size 42.
        if (detailsTitle.Text == "") {
          detailsTitle.FontSize = 0;
        }
        else {
          detailsTitle.FontSize = 42;
        }
      }

      Button showOnMapButton = (Button)detailsPage.FindName("ShowOnMapButton");
      if (showOnMapButton != null) {
        if (blogItem.ItemGeo) {
          // Coordinates and title are cached in fields because the Click handler has no other link
          // to the item; each geo item shown replaces them.
          _locLat = blogItem.ItemLatitude;
          _locLng = blogItem.ItemLongitude;
          _locTitle = blogItem.ItemTitle;

          showOnMapButton.Visibility = Visibility.Visible;
          // Removing before adding keeps exactly one handler when the same page is filled again
          // for another item.
          showOnMapButton.Click -= ShowOnMapButton_Click;
          showOnMapButton.Click += ShowOnMapButton_Click;
        }
        else {
          showOnMapButton.Visibility = Visibility.Collapsed;
        }
      }
    }
    private double _locLat;
    private double _locLng;
    private string _locTitle;

    void ShowOnMapButton_Click(object sender, RoutedEventArgs e) {
      _mainPage.ShowApplicationBar(false);

      var pageState = new PageState();
      // The map page receives a plane projection turned half a revolution around the Y axis,
      // pivoting on its left edge.
      pageState.Projection = new PlaneProjection() { CenterOfRotationX = 0, RotationY = -180 };

      MapPage.ShowMap(_locTitle, _locLat, _locLng, _mainPage.LayoutRoot.ActualWidth, _mainPage.LayoutRoot.ActualHeight, animatePagesGoTo, pageState, 10, 16);
    }

    protected override void animatePagesGoBack(FrameworkElement fromPage, FrameworkElement toPage, EventHandler cbCompleted) {
      // Only the blog details page carries the handler, recognised by its element name matching
      // _GetDetailsPageName.
      if (fromPage.Name == _GetDetailsPageName()) {
        Button showOnMapButton = (Button)fromPage.FindName("ShowOnMapButton");
        if (showOnMapButton != null) {
          showOnMapButton.Click -= ShowOnMapButton_Click;
        }
      }
      base.animatePagesGoBack(fromPage, toPage, cbCompleted);
    }
  }
}
