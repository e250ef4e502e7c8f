/*
 * Builds the audio page: it turns a feed dictionary into an album header plus a scrollable list of
 * audio items, fills the details page for a chosen song, and drives the media player owned by the
 * main page. Opening a song's details rebuilds the playable song list from the list currently
 * shown. It then hands that list to the player and installs a media-changed callback, so the
 * details page can follow the player. Going back to any page other than the details page minimizes
 * the player, and going back to the details page shows it again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

using Microsoft.Phone.Controls;
using Microsoft.Phone.Net.NetworkInformation;
using Microsoft.Phone.Tasks;

using CyreZo.Controls;

namespace CyreZo.Pages
{
    public class Audio : PageController
    {
        /// <summary>
        /// Set only when the data has "albumPicture", so it keeps the previous album's URL
        /// otherwise. The details page also uses it as the fallback song image.
        /// </summary>
        private string _albumImageUrl;
        private string _albumTitle;
        /// <summary>
        /// Holds only the items with a non-empty URL, so its indexes can differ from _feedsList
        /// indexes. That is why songs and feed items are matched by URL rather than by position.
        /// </summary>
        private List<MediaPlayerListItem> _songsList;
        private System.Collections.ObjectModel.ObservableCollection<FeedItem> _feedsList;

        public Audio(PageItem pageItem, MainPage Owner):
            base(pageItem, Owner)
        {
            _showShareOnDetailsPage = false;
        }

        /// <summary>
        /// Finds the list on screen: the content of the selected pivot item when a pivot exists,
        /// otherwise the panorama content. Every element is cast to AudioItem, so a non-audio item
        /// in the list throws InvalidCastException.
        /// </summary>
        private void _updateSongsList()
        {
            ScrollItemContentViewer SIV;
            if (_pivot != null)
            {
                PivotItem pi = _pivot.Items[_pivot.SelectedIndex] as PivotItem;
                SIV = pi.Content as ScrollItemContentViewer;
            }
            else
                SIV = _contentPanorama as ScrollItemContentViewer;

            _feedsList = SIV.ItemsSource as System.Collections.ObjectModel.ObservableCollection<FeedItem>;

            _songsList = new List<MediaPlayerListItem>();
            foreach (AudioItem m in _feedsList)
            {
                if (!string.IsNullOrEmpty(m.ItemURL)) 
                {
                    MediaPlayerListItem s = new MediaPlayerListItem();
                    s.SongTitle = m.ItemTitle;
                    s.SongURL = m.ItemURL;
                    _songsList.Add(s);
                }
            }
        }

        /// <summary>
        /// Does nothing when there are no playable songs. Exceptions from the player are swallowed,
        /// so a player failure leaves the details page as it is.
        /// </summary>
        private void _ShowMediaPlayer(int index)
        {
            if ((_songsList == null) || (_songsList.Count == 0))
                return;

            MediaPlayer mp = _mainPage.MediaPlayer;

            try
            {
                // The list is reassigned only when it is a different instance, so reopening
                // details for the same list keeps the player's list.
                if (mp.SongsList != _songsList)
                    mp.SongsList = _songsList; 
 
                mp.SongIndex = index;

                // Plain assignment rather than += replaces any earlier callback, so only this
                // handler receives media changes.
                mp.MediaChanged = new MediaPlayer.MediaChangedEventHandler(media_Changed);

                // While the details page is showing, the player is kept open and cannot be
                // minimized. animatePagesGoBack turns minimizing back on.
                mp.CanMinimize = false; 
                mp.IsMinimized = false;
                if (!mp.IsVisible)
                    mp.IsVisible = true;
            }
            catch (Exception)
            {
            }
        }

        protected override string _GetItemType()
        {
            return "CyreZo.AudioItem";
        }

        protected override string _GetDetailsPageName()
        {
            return "Audio/AudioDetailsPage";
        }

        /// <summary>
        /// The template key is layoutType + "_" + layoutNumber. With no layout keys it is
        /// "AudioItemTemplate_0", and layoutNumber "2" gives "AudioItemTemplate_2". The template's
        /// root must be a ScrollItemContentViewer because of the cast below.
        /// </summary>
        protected override UIElement _CreateItemsContent(IDictionary<string, Object> data, int count = 999)
        {
            string layoutType = "AudioItemTemplate";
            string layoutNumber = "0";
            if (data.ContainsKey("layoutType"))
                layoutType = data["layoutType"] as string;
            if (data.ContainsKey("layoutNumber"))
                layoutNumber = data["layoutNumber"] as string;
            string templateName = layoutType + "_" + layoutNumber;

            Array feedsList = data["feedsList"] as Array;

            DataTemplate ItemsTemplate = _mainPage.Resources[templateName] as DataTemplate;
            FrameworkElement ItemsElement = (FrameworkElement)ItemsTemplate.LoadContent();
            ItemsElement.DataContext = this;

            // The title is trimmed at both ends, and a missing key gives an empty title.
            if (data.ContainsKey("albumTitle"))
                _albumTitle = (data["albumTitle"] as string).TrimStart().TrimEnd();
            else 
                _albumTitle = "";
            TextBlock albumTitle = (TextBlock)ItemsElement.FindName("AlbumTitle");
            if (albumTitle != null)
                albumTitle.Text = _albumTitle;

            if (data.ContainsKey("albumPicture"))
            {
                _albumImageUrl = (string)data["albumPicture"];
            }
            Image albumImage = (Image)ItemsElement.FindName("AlbumImage");
            if (albumImage != null)
            {
                // A real image gets a 0,4,14,0 margin. Without one the margin is zeroed so no gap
                // is left.
                if (!string.IsNullOrEmpty(_albumImageUrl))
                {
                    albumImage.Source = new BitmapImage(new Uri(_albumImageUrl));
                    albumImage.Margin = new Thickness(0, 4, 14, 0);
                }
                else
                    albumImage.Margin = new Thickness(0, 0, 0, 0);
            }

            TextBlock albumDescription = (TextBlock)ItemsElement.FindName("AlbumDescription");
            if ((albumDescription != null) && data.ContainsKey("albumDescription"))
                albumDescription.Text = (data["albumDescription"] as string).TrimStart().TrimEnd();

            System.Collections.ObjectModel.ObservableCollection<FeedItem> feeds = getFeeds(null, feedsList, _GetItemType(), count);
            ScrollItemContentViewer si = (ScrollItemContentViewer)ItemsElement;
            si.ItemsSource = feeds;

            // Detaching first keeps the selection handler from being attached twice.
            si.SelectionChanged -= Item_SelectionChanged;
            si.SelectionChanged += Item_SelectionChanged;

            return ItemsElement;
        }

        protected override void _UpdateDetailsPage(FrameworkElement detailsPage, FeedItem feedItem, int feedIndex)
        {
            base._UpdateDetailsPage(detailsPage, feedItem, feedIndex); 
 
            AudioItem audioItem = (AudioItem)feedItem;
            
            TextBlock tbAlbumTitle = (TextBlock)detailsPage.FindName("AlbumName");
            if (tbAlbumTitle != null)
                tbAlbumTitle.Text = _albumTitle;

            TextBlock tbSongTitle = (TextBlock)detailsPage.FindName("SongName");
            if (tbSongTitle != null)
                tbSongTitle.Text = audioItem.ItemTitle;

            Image SongImage = (Image)detailsPage.FindName("SongImage");
            if (SongImage != null)
            {
                // The song's own image wins, and the album image is the fallback. If neither
                // exists, the image keeps whatever source it already had.
                if (!string.IsNullOrEmpty(audioItem.ItemImage))
                    SongImage.Source = new BitmapImage(new Uri(audioItem.ItemImage));
                else if (SongImage != null && !string.IsNullOrEmpty(_albumImageUrl))
                    SongImage.Source = new BitmapImage(new Uri(_albumImageUrl));
            }

            TextBlock mediaDescription = (TextBlock)detailsPage.FindName("SongDescription");
            if (mediaDescription != null)
                mediaDescription.Text = audioItem.ItemDescription;

            // Each optional field gets a label prefix or null, so text from a previously shown
            // song is cleared. For example, an empty ItemComposer sets the Composer text to null.
            string s = null; 
            if (!string.IsNullOrEmpty(audioItem.ItemLyricist))
                s = "Lyricist: " + audioItem.ItemLyricist;
            TextBlock tbLyricist = (TextBlock)detailsPage.FindName("Lyricist");
            if (tbLyricist != null)
                tbLyricist.Text = s;

            s = null; 
            if (!string.IsNullOrEmpty(audioItem.ItemLyrics))
                s = "Lyrics:\r\n" + audioItem.ItemLyrics;
            TextBlock tbLyrics = (TextBlock)detailsPage.FindName("Lyrics");
            if (tbLyrics != null)
                tbLyrics.Text = s;
 
            s = null; 
            if (!string.IsNullOrEmpty(audioItem.ItemComposer))
                s = "Composer: " + audioItem.ItemComposer;
            TextBlock tbComposer = (TextBlock)detailsPage.FindName("Composer");
            if (tbComposer != null)
                tbComposer.Text = s;

            // FindIndex returns -1 when no playable song has this item's URL, for example when the
            // item's URL is empty.
            _updateSongsList(); 
            _ShowMediaPlayer(_songsList.FindIndex(song => song.SongURL == audioItem.ItemURL));
        }

        protected override void animatePagesGoBack(FrameworkElement fromPage, FrameworkElement toPage, EventHandler cbCompleted)
        {
            if (_mainPage.MediaPlayer != null)
            {
                if (toPage.Name == _GetDetailsPageName())
                    _mainPage.MediaPlayer.IsVisible = true;
                else
                {
                    _mainPage.MediaPlayer.CanMinimize = true; 
                    _mainPage.MediaPlayer.IsMinimized = true;
                }
            }
            base.animatePagesGoBack(fromPage, toPage, cbCompleted);
        }

        /// <summary>
        /// Ignores changes whose sender is the player itself. Otherwise it reads the new song index
        /// from the first added item, finds the feed item with that song's URL and, when the
        /// details page is current, refreshes it in place. Any error is swallowed, for example an
        /// empty AddedItems.
        /// </summary>
        private void media_Changed(Object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (sender == _mainPage.MediaPlayer)
                    return;

                int index = Convert.ToInt32(e.AddedItems[0]);
                FeedItem feed = _feedsList.First(f => f.ItemURL == _songsList[index].SongURL);

                FrameworkElement fromPage = MainPage.PagesNavigator.CurrentPage;

                // The details content is looked up as "Controller", and the page itself is used
                // when that element is absent.
                FrameworkElement fromContent = (FrameworkElement)fromPage.FindName("Controller");
                if (fromContent == null)
                    fromContent = fromPage;

                if (fromPage.Name == _GetDetailsPageName())
                {
                    _UpdateDetailsPage(fromContent, feed, _feedsList.IndexOf(feed));
                }
            }
            catch (Exception)
            {
            }
        } 
    }
}
