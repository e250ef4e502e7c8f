/*
 * Drives the video section: it lists VideoItems, shows a notice when the feed is empty, and fills
 * the details page with the item's image, text and a play button. Playback walks a fallback chain
 * held in _playingSource (0 embed URL, 1 mobile URL, both in the page's MediaElement, and 2 the
 * YouTube app), and each MediaFailed event calls playVideo again to take the next step. Player
 * handlers are attached when the details page is filled and removed, with playback stopped, when
 * the section page regains focus.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Tasks;
using Microsoft.Phone.BackgroundTransfer;
using System.IO.IsolatedStorage;

namespace CyreZo.Pages {
  public class Video : PageController {
    private VideoItem _playItem;
    private MediaElement _player;
    /// <summary>
    /// Index of the next source playVideo tries: 0 embed, 1 mobile, 2 YouTube; values of 3 or more
    /// match no case.
    /// </summary>
    private int _playingSource;

    public Video(PageItem pageItem, MainPage Owner)
      : base(pageItem, Owner) {
    }
    //
    // Play video in youtube
    //    
    private void playVideoViaYouTube(string Url) {
      // Captures the id after youtu.be/ or after v= or v/ on youtube.com; for example
      // 'youtube.com/watch?v=abc123' yields 'abc123'.
      System.Text.RegularExpressions.Regex youtubeRegex = new System.Text.RegularExpressions.Regex(@"youtu(?:\.be|be\.com)/(?:.*v(?:/|=)|(?:.*/)?)([a-zA-Z0-9-_]+)");
      var youtubeMatch = youtubeRegex.Match(Url);

      string youTubeId = string.Empty;
      // Without a match the id stays empty, and the vnd.youtube launch still happens.
      if (youtubeMatch.Success) {
        //this is a youtube url
        youTubeId = youtubeMatch.Groups[1].Value;
      }
      var mobileUrl = "vnd.youtube:" + youTubeId + "?vndapp=youtube_mobile";

      // Create a Task instance.
      var WebBrowserTask = new WebBrowserTask {
        URL = mobileUrl
      };

      WebBrowserTask.Show();
    }

    private void playVideo() {
      if (_player == null) {
        return;
      }
      _player.AutoPlay = true;

      // A case with an empty URL sets no Source, so no MediaFailed follows and the chain stops
      // there.
      switch (_playingSource) {
        case 0:
          if (!string.IsNullOrEmpty(_playItem.ItemEmbedContent)) {
            _player.Source = new Uri(_playItem.ItemEmbedContent, UriKind.RelativeOrAbsolute);
          }
          break;
        case 1:
          if (!string.IsNullOrEmpty(_playItem.ItemMobileContent)) {
            _player.Source = new Uri(_playItem.ItemMobileContent, UriKind.RelativeOrAbsolute);
          }
          break;
          // Use Youtube as last option to play.
        case 2:
          playVideoViaYouTube(_playItem.ItemEmbedContent);
          break;
      }
      // Advanced after every attempt, so the next MediaFailed moves on to the following source.
      _playingSource += 1;
    }

    protected override string _GetItemType() {
      return "CyreZo.VideoItem";
    }

    protected override string _GetDetailsPageName() {
      return "Video/VideoDetailsPage";
    }

    protected override UIElement _CreateItemsContent(IDictionary<string, object> data, int count = 999) {
      Array feedsListSource = data["feedsList"] as Array;
      // An empty feed list returns a plain wrapped notice instead of the base item list; it is
      // styled like Utils.CreateMessageContent but with a 12-unit margin on all sides.
      if (feedsListSource.Length == 0) {
        // show data not available, on target devices like iphone.
        TextBlock textBlock = new TextBlock();
        textBlock.Text = "Data for this device is not available";
        textBlock.FontSize = 34;
        textBlock.TextWrapping = TextWrapping.Wrap;
        textBlock.Margin = new Thickness(12);
        Utils.BindForegroundAppColors("ItemTitleColor", textBlock);
        return textBlock;
      }
      return base._CreateItemsContent(data, count);
    }

    protected override void _UpdateDetailsPage(FrameworkElement detailsPage, FeedItem feedItem, int feedIndex) {
      Image image = (Image)detailsPage.FindName("DetailsImage");
      detailsPage.DataContext = this;
      _playItem = feedItem as VideoItem;

      string imageToUse = _playItem.ItemImage;
      // Prefers the large image; VideoItem defaults ItemLargeImage to ItemURL, so a feed without
      // largeImage may show the item link's value here.
      if (_playItem != null && _playItem.ItemLargeImage != null && _playItem.ItemLargeImage != "") {
        imageToUse = _playItem.ItemLargeImage;
      }

      if (image != null) {
        if (imageToUse == null || imageToUse == "") {
          image.Source = null;
        }
        else {
          // url, large image
          image.Source = new BitmapImage(new Uri(imageToUse, UriKind.Absolute));
        }
      }
      TextBlock detailsTitle = (TextBlock)detailsPage.FindName("DetailsTitle");
      if (detailsTitle != null) {
        detailsTitle.Text = _playItem.ItemTitle;
      }
      TextBlock detailsDescription = (TextBlock)detailsPage.FindName("DetailsDescription");
      if (detailsDescription != null) {
        detailsDescription.Text = _playItem.ItemDescription;
      }

      Button readMoreButton = (Button)detailsPage.FindName("ReadMoreButton");
      if (readMoreButton != null) {
        if (feedItem.ItemURL != null && feedItem.ItemURL != "") {
          readMoreButton.Visibility = Visibility.Visible;
        }
        else {
          readMoreButton.Visibility = Visibility.Collapsed;
        }
      }

      Button playVideoButton = (Button)detailsPage.FindName("PlayVideoButton");
      if (playVideoButton != null) {
        playVideoButton.Visibility = Visibility.Visible;
        // Detaching before attaching keeps one handler per event when the same page is refilled
        // for another item.
        playVideoButton.Click -= PlayVideoButton_Click;
        playVideoButton.Click += PlayVideoButton_Click;
      }

      _player = (MediaElement)detailsPage.FindName("VideoPlayer");
      if (_player != null) {
        _player.MediaOpened -= _player_MediaOpened;
        _player.MediaOpened += _player_MediaOpened;
        _player.MediaFailed -= _player_MediaFailed;
        _player.MediaFailed += _player_MediaFailed;
        // Youtube
        _playingSource = 2;
      }

      // Move to top of details page
      ScrollViewer pageScroller = detailsPage as ScrollViewer;
      if (pageScroller == null) {
        // If the page is not itself a ScrollViewer, the first descendant ScrollViewer is reset
        // instead, so a newly shown item opens at the top.
        pageScroller = detailsPage.FindVisualChild<ScrollViewer>(p => true);
      }
      if (pageScroller != null) {
        pageScroller.ScrollToVerticalOffset(0);
      }
    }

    public override void PageGotFocus() {
      // Stop any playing video
      if (_player != null) {
        // Handlers are removed before Stop so that no later media event reaches playVideo once the
        // section page has focus again.
        _player.MediaOpened -= _player_MediaOpened;
        _player.MediaFailed -= _player_MediaFailed;
        _player.Stop();
      }
      base.PageGotFocus();
    }

    void _player_MediaFailed(object sender, ExceptionRoutedEventArgs e) {
      playVideo();
    }

    void _player_MediaOpened(object sender, RoutedEventArgs e) {
    }

    void PlayVideoButton_Click(object sender, RoutedEventArgs e) {
      // Resets the cursor to the YouTube step, so each press launches the YouTube app directly.
      _playingSource = 2;
      playVideo();
    }
  }
}
