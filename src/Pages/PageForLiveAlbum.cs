/*
 * Drives a photo-album page that is controlled by script in the page's browser: ProcessCommand
 * splits each incoming "Name;json" string and dispatches it to handlers that build the login or
 * album-list screen and fill the LiveAlbumModel objects in _albums. User actions go back the other
 * way as string arrays passed to _mainPage.RunBrowserCommand, tagged with the page id and often
 * the selected tab index. That index addresses _albums, the pivot items and the home list alike,
 * so _selectedTab ties the screens together. Picking a photo opens a gallery page whose captions
 * come from the album items. A modal post dialog keeps script callback names between
 * ShowPostDialog and its buttons.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using CyreZo.Controls;
using CyreZo.PhotoGallery;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;

namespace CyreZo.Pages
{
    public class ItemCommand
    {
        public ItemCommand()
        {

        }
    }

    public class LiveAlbum: PageController
    {
        /// <summary>
        /// Terms-of-use URL from the login screen data; it stays null when eulaUrl is absent, and
        /// the terms button is then not wired.
        /// </summary>
        string _eula = null;

        /// <summary>
        /// Gallery and caption controls are looked up in _ShowPhotoGallery and kept for the gallery
        /// event handlers; they stay null until a gallery has been shown.
        /// </summary>
        private CyreZo.PhotoGallery.PhotoGalleryControl _gallery;
        private System.Windows.FrameworkElement _stripeTop;
        private System.Windows.FrameworkElement _stripeBottom;
        private System.Windows.Controls.TextBlock _imageName;
        private System.Windows.Controls.TextBlock _imageDate;
        private System.Windows.Controls.TextBlock _imageOfTotal;

        /// <summary>
        /// Non-null while a post dialog is open, which CanGoBack and _ClosePostDialog test; the two
        /// strings hold the script function names its buttons call.
        /// </summary>
        private System.Windows.FrameworkElement _postDialog;
        string _postDialogCallbackSuccessFunc = null;
        string _postDialogCallbackFailFunc = null;

        /// <summary>
        /// One model per album, in the order of the home list and the pivot tabs.
        /// </summary>
        ObservableCollection<LiveAlbumModel> _albums = new ObservableCollection<LiveAlbumModel>();
        /// <summary>
        /// Blocks Show more requests until an item batch arrives; it starts true, so none can be
        /// sent before the first items load.
        /// </summary>
        private bool _waitingForData = true;

        public LiveAlbum(PageItem pageItem,MainPage Owner):base(pageItem,Owner)
	    {
        }

        /// <summary>
        /// Loads the login template with this page as data context and caches it in
        /// _contentPanorama so GetPanoramaContent can put it back later.
        /// </summary>
        void _ShowLoginScreen(System.Collections.Generic.IDictionary<string, object> data)
        {
            if (data.ContainsKey("eulaUrl"))
            {
                _eula = (string)data["eulaUrl"];
            }

            System.Windows.DataTemplate template = _mainPage.Resources["LoginScreenTemplate"] as System.Windows.DataTemplate;
            System.Windows.FrameworkElement content = template.LoadContent() as System.Windows.FrameworkElement;
            content.DataContext = this;
            _pageItem.PanoramaItem.Content = _contentPanorama = content;


            Button btnFacebook = content.FindName("FacebookConnect") as Button;
            if (btnFacebook != null)
            {
                btnFacebook.Click += new RoutedEventHandler(btnFacebookConnect_Click);
            }
            Button btnEula = content.FindName("LiveAlbumTermsOfUse") as Button;
            // Buttons the template lacks are skipped; the terms button also needs a URL.
            if (btnEula != null && _eula != null)
            {
                btnEula.Click += new RoutedEventHandler(btnTermsOfUse_Click);
            }
        }

        void btnFacebookConnect_Click(object sender, RoutedEventArgs e)
        {
            // Asks the page script to run its Login model command.
            string[] cmd = { "conduit_fireEventForPage", "pageModelCommand", _pageItem.PageId, "Login" };
            _mainPage.RunBrowserCommand(cmd);
        }

        void btnTermsOfUse_Click(object sender, RoutedEventArgs e)
        {
            _mainPage.ShowURL(_eula,null);
        }

        /// <summary>
        /// Creates count new album models, replacing any earlier ones, and shows them in the home
        /// list. Tab titles are read from the fresh models, before UpdateAlbumData has set any
        /// names.
        /// </summary>
        void _ShowHomeScreen(System.Collections.Generic.IDictionary<string, object> data)
        {
            int count = System.Convert.ToInt32(data["count"]);
            string[] tabs = new string[count];
            _albums.Clear();
            for (int i = 0; i < count; i++)
            {
                LiveAlbumModel album = new LiveAlbumModel();
                _albums.Add(album);
                tabs[i] = album.AlbumName;
            }

            _tabsArray = tabs;
            
            System.Windows.DataTemplate template = _mainPage.Resources["HomeScreenTemplate"] as System.Windows.DataTemplate;
            ScrollItemContentViewer albumsList = template.LoadContent() as ScrollItemContentViewer;
            _pageItem.PanoramaItem.Content = _contentPanorama = albumsList;
            albumsList.ItemsSource = _albums;
            // A new list and handler are made on each call; tapping an album opens its tab through
            // Album_SelectionChanged.
            albumsList.SelectionChanged += new SelectionChangedEventHandler(Album_SelectionChanged);
        }

        void _UpdatePhotosCount(System.Collections.Generic.IDictionary<string, object> data)
        {
            // Any failure, such as a missing key or an albumIndex outside _albums, is caught and
            // ignored, and the album keeps its old count.
            try
            {
                int albumIndex = System.Convert.ToInt32(data["albumIndex"]);
                LiveAlbumModel album = _albums[albumIndex];
                int totalPhotos = System.Convert.ToInt32(data["photosCount"]);
                album.PhotosCount = totalPhotos;
            }
            catch (System.Exception e)
            {
            }
        }

        void _UpdateAlbumData(System.Collections.Generic.IDictionary<string, object> data)
        {
            try
            {
                // Name and description are set on an existing album; a bad index or key is ignored
                // in the same way.
                int albumIndex = System.Convert.ToInt32(data["albumIndex"]);
                LiveAlbumModel album = _albums[albumIndex];
                album.AlbumName = (string)data["name"];
                album.AlbumDescription = (string)data["descr"];
            }
            catch (System.Exception e)
            {
            }
        }

        /// <summary>
        /// Builds a new item list from data["items"] and replaces the album's whole list with it;
        /// nothing is appended to the old list.
        /// </summary>
        void _UpdateAlbumDeltaItems(System.Collections.Generic.IDictionary<string, object> data)
        {
            // The indicator is shown before the try and hidden after the catch, so it is cleared
            // even when parsing fails.
            _mainPage.ShowProgress(true, "Updating...", true);
            try
            {
                int albumIndex = System.Convert.ToInt32(data["albumIndex"]);
                LiveAlbumModel album = _albums[albumIndex];

                object[] feedItems = (object[])data["items"];
                // Each item uses the image closest above 480 pixels wide, as chosen by _GetImage.
                int width = 480;
                Collection<LiveAlbumItemModel> liveItems = new Collection<LiveAlbumItemModel>();
                for (int i = 0; i < feedItems.Length; i++)
                {
                    IDictionary<string, object> feedItem = feedItems[i] as IDictionary<string, object>;
                    IDictionary<string, object> publishedBy = feedItem["publishedBy"] as IDictionary<string, object>;
                    LiveAlbumItemModel model = new LiveAlbumItemModel();
                    model.Image = this._GetImage(feedItem, width);
                    model.UserName = Utils.GetStringFromData(publishedBy, "name", null);
                    // A poster name becomes "by Name"; an empty or null one is kept as it is.
                    if (!string.IsNullOrEmpty(model.UserName))
                    {
                        model.UserName = "by " + model.UserName;
                    }

                    // The avatar URL defaults to "" and has "https:" replaced by "http:".
                    model.UserImage = Utils.GetURLFromData(publishedBy, "image", "").Replace("https:", "http:");
                    model.UserComment = Utils.GetStringFromData(feedItem, "comment", null);
                    model.ImageTime = Utils.GetStringFromData(feedItem, "timeAgo", null);
                    liveItems.Add(model);
                }
                album.AlbumItems = liveItems;
                album.AlbumLoadingVisibility = System.Windows.Visibility.Collapsed;
                // Show more is visible while fewer items are loaded than the album reports: 20
                // items with PhotosCount 30 give Visible, 30 of 30 give Collapsed.
                album.AlbumShowMoreVisibility = liveItems.Count < album.PhotosCount ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
                album.AlbumMoreLoadingText = "Show more";
                // Cleared only on success, which lets more_MouseLeftButtonUp send the next
                // request; after a failed batch further taps stay ignored.
                _waitingForData = false;
            }
            catch (System.Exception e)
            {
            }
            _mainPage.ShowProgress(false, null, true);
        }
        /// <summary>
        /// Sets the album's cover images, then loads its item list from the same data through
        /// _UpdateAlbumDeltaItems.
        /// </summary>
        void _UpdateAlbumItems(System.Collections.Generic.IDictionary<string, object> data)
        {
            try
            {
                int albumIndex = System.Convert.ToInt32(data["albumIndex"]);
                LiveAlbumModel album = _albums[albumIndex];

                object[] feedItems = (object[])data["items"];
                Collection<string> urlImages = new Collection<string>();
                // The first item gives the large cover (target width 420) and items 1 to 7 the
                // thumbnails (target width 60), so 10 items give 8 URLs and 3 items give 3.
                if (feedItems.Length > 0)
                    urlImages.Add(this._GetImage((IDictionary<string, object>)feedItems[0], 420));
                int width = 60;
                for (int i = 1; i < 8 && i < feedItems.Length; i++)
                {
                    urlImages.Add(this._GetImage((IDictionary<string, object>)feedItems[i], width));
                }
                // The thumbnail margin is set only when there is at least one thumbnail.
                if (feedItems.Length > 1) album.SmallImageMargin = new System.Windows.Thickness(2, 0, 0, 2);
                album.CoverImagesURL = urlImages;
                _UpdateAlbumDeltaItems(data);
                // _UpdateAlbumDeltaItems catches its own exceptions, so this recount runs even
                // when that call failed.
                album.AlbumShowMoreVisibility = album.AlbumItems.Count < album.PhotosCount ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;

            }
            catch (System.Exception e)
            {
            }
        }

        /// <summary>
        /// Returns the narrowest image wider than the target, scanning in order and only ever
        /// switching to a narrower image. With target 60 and widths 720, 320, 130, 50 the result is
        /// 130. The first image under 1000 is taken whatever its width, so widths 50 then 720 give
        /// 50; images 1000 or wider are never chosen, and an empty array yields null.
        /// </summary>
        string _GetImage(IDictionary<string, object> itemData, int width)
        {
            string urlImage = null;
            object[] images = itemData["images"] as object[];
            int imageWidth = 1000;
            for (int j = 0; j < images.Length; j++)
            {
                IDictionary<string, object> image = images[j] as IDictionary<string, object>;
                int w = System.Convert.ToInt32(image["width"]);
                if (w < imageWidth && (w > width || urlImage == null))
                {
                    imageWidth = w;
                    // Every "https" in the source URL becomes "http".
                    urlImage = Utils.GetURLFromData(image, "source", null).Replace("https", "http");
                }
            }
            return urlImage;
        }

        /// <summary>
        /// Selects the current tab without raising _pivot_SelectionChanged, so no pageTabSelected
        /// command is sent, loads that tab's content, and leaves the handler attached.
        /// </summary>
        void _LoadPivotItem()
        {
            _pivot.SelectionChanged -= _pivot_SelectionChanged;
            _pivot.SelectedIndex = _selectedTab;
            _LoadPivotItemContent(_selectedTab);
            _pivot.SelectionChanged += _pivot_SelectionChanged;
        }

        /// <summary>
        /// Pivot index equals album index because _pivot_LoadItems adds tabs in _albums order. The
        /// album model becomes the tab's content, rendered through AlbumsDetailsTemplate, and its
        /// list and Show more button are then wired.
        /// </summary>
        void _LoadPivotItemContent(int index)
        {
            PivotItem pitem = _pivot.Items[index] as PivotItem;
            pitem.Content = _albums[index];

            _BindShowMore(pitem);
            _BindList(pitem);
        }

        void _BindList(PivotItem pitem)
        {
            ScrollItemContentViewer list = pitem.FindVisualChild<ScrollItemContentViewer>(p => true);
            if (list != null)
            {
                // Removing before adding keeps one subscription when the same tab is loaded again.
                list.SelectionChanged -= new SelectionChangedEventHandler(Item_SelectionChanged);
                list.SelectionChanged += new SelectionChangedEventHandler(Item_SelectionChanged);
            }
        }

        void _BindShowMore(PivotItem pitem)
        {
            // Only the ListBoxItem named MoreButton is wired; a missing button is skipped.
            ListBoxItem moreBtn = pitem.FindVisualChild<ListBoxItem>(p => p.Name == "MoreButton");
            if (moreBtn != null)
            {
                moreBtn.MouseLeftButtonUp -= new System.Windows.Input.MouseButtonEventHandler(more_MouseLeftButtonUp);
                moreBtn.MouseLeftButtonUp += new System.Windows.Input.MouseButtonEventHandler(more_MouseLeftButtonUp);
            }
        }

        private void Album_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The tapped album's position in the list is also its tab index; the base class then
            // shows that tab.
            _selectedTab = (sender as ScrollItemContentViewer).Items.IndexOf(e.AddedItems[0]);
            showTabData(_selectedTab, null);
        }

        /// <summary>
        /// Rebuilds one pivot item per album, headed by its name, with the details template but no
        /// content yet. The selection handler is detached first so clearing and adding items sends
        /// no tab commands; _LoadPivotItem attaches it again.
        /// </summary>
        protected override void _pivot_LoadItems()
        {
            _pivot.SelectionChanged -= _pivot_SelectionChanged;
            _pivot.Items.Clear();
            foreach (LiveAlbumModel album in _albums)
            {
                PivotItem pitem = new PivotItem();
                pitem.Header = album.AlbumName;
                pitem.ContentTemplate = _mainPage.Resources["AlbumsDetailsTemplate"] as System.Windows.DataTemplate;
                _pivot.Items.Add(pitem);
            }
        }

        protected override void _pivot_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            PivotItem pitem = e.AddedItems[0] as PivotItem;
            if (pitem != null)
            {
                _selectedTab = _pivot.Items.IndexOf(pitem);
                // A tab without content is filled once the pivot reports it loaded; that handler
                // removes itself after one use.
                if (pitem.Content == null) _pivot.LoadedPivotItem += new EventHandler<PivotItemEventArgs>(_pivot_LoadedPivotItem);

                // Tells the page script which tab was chosen, as a string index.
                string[] cmd = { "conduit_fireEventForPage", "pageTabSelected", _pageItem.PageId, _selectedTab.ToString() };
                _mainPage.RunBrowserCommand(cmd);
            }
        }

        void _pivot_LoadedPivotItem(object sender, PivotItemEventArgs e)
        {
            _pivot.LoadedPivotItem -= new EventHandler<PivotItemEventArgs>(_pivot_LoadedPivotItem);
            _LoadPivotItemContent(_selectedTab);
        }

        /// <summary>
        /// Requests more photos for the current tab and marks the album as loading; later taps are
        /// ignored until _UpdateAlbumDeltaItems clears _waitingForData.
        /// </summary>
        void more_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (_waitingForData)
            {
                return;
            }
            string[] cmd = { "conduit_fireEventForPage", "pageModelCommand", _pageItem.PageId, "ShowMore", _selectedTab.ToString() };
            _mainPage.RunBrowserCommand(cmd);
            LiveAlbumModel album = (sender as ListBoxItem).DataContext as LiveAlbumModel;
            album.AlbumMoreLoadingText = "Loading ...";
            _waitingForData = true;
        }

        void Item_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The album is captured now, while the selected photo index is read later, when the
            // animation ends.
            LiveAlbumModel album = _albums[_selectedTab];

            // The navigator passes this delegate the two pages, and the gallery is filled in the
            // completion callback, after the transition. animatePagesGoTo is overridden below, so
            // its application bar handling runs before this callback.
            PagesNavigator.PageReadyForAnimationHandler gotoPage = delegate(System.Windows.FrameworkElement fromPage, System.Windows.FrameworkElement toPage, EventHandler cbAnimationCompleted)
            {
                EventHandler cb = delegate(object s, EventArgs e2)
                {
                    int selIndex = (sender as ScrollItemContentViewer).SelectedIndex;
                    Collection<string> imagesURL = new Collection<string>();
                    // URLs follow album item order, so selIndex addresses both the gallery and
                    // AlbumItems.
                    foreach (LiveAlbumItemModel item in album.AlbumItems)
                    {
                        imagesURL.Add(item.Image);
                    }
                    _ShowPhotoGallery(toPage, imagesURL, selIndex);
                    if (cbAnimationCompleted != null) cbAnimationCompleted(s, e2);
                };
                animatePagesGoTo(fromPage, toPage, cb);
            };
            MainPage.PagesNavigator.GoTo(_GetDetailsPageName(), gotoPage, null);
        }

        protected override string _GetDetailsPageName()
        {
            return "Photos/PhotoGallery";
        }

        void gallery_PhotoClicked(object sender, PhotoClickedEventArgs e)
        {
            // Both caption stripes are shown or hidden together, based on the top stripe's current
            // state.
            if (_stripeTop.Visibility == System.Windows.Visibility.Collapsed)
            {
                _stripeTop.Visibility = System.Windows.Visibility.Visible;
                _stripeBottom.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                _stripeTop.Visibility = System.Windows.Visibility.Collapsed;
                _stripeBottom.Visibility = System.Windows.Visibility.Collapsed;
            }

        }

        void gallery_PhotoSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The gallery reports the new photo index as the added item.
            int selIndex = System.Convert.ToInt32(e.AddedItems[0]);
            _UpdateDetailsPage(selIndex);

        }

        /// <summary>
        /// Fills the captions for a photo of the current album, numbered from 1: index 0 of 12
        /// items reads "1/12". Errors such as an out-of-range index or missing caption controls are
        /// ignored.
        /// </summary>
        void _UpdateDetailsPage(int index)
        {
            try
            {
                LiveAlbumModel album = _albums[_selectedTab];
                LiveAlbumItemModel selItem = album.AlbumItems[index];

                _imageName.Text = selItem.UserComment;
                _imageDate.Text = selItem.ImageTime;
                _imageOfTotal.Text = (index + 1).ToString() + "/" + album.AlbumItems.Count.ToString();

            }
            catch (System.Exception e)
            {
            }
        }

        /// <summary>
        /// Looks up the gallery and caption controls on the given page and stores them for the
        /// event handlers. Handlers are removed before being added so a reused gallery keeps one
        /// subscription each, and SetMainPage runs before the first picture is shown. If the
        /// gallery is not found, the exception is caught and nothing is shown.
        /// </summary>
        void _ShowPhotoGallery(FrameworkElement galleryPage, Collection<string> imagesURL, int index = 0)
        {
            try
            {
                _gallery = galleryPage.FindVisualChild<PhotoGalleryControl>(p => true);

                _gallery.ItemsSource = imagesURL;

                _stripeTop = galleryPage.FindName("StripeTop") as FrameworkElement;
                _stripeBottom = galleryPage.FindName("StripeBottom") as FrameworkElement;
                _imageName = galleryPage.FindName("ImageName") as TextBlock;
                _imageDate = galleryPage.FindName("ImageDate") as TextBlock;
                _imageOfTotal = galleryPage.FindName("ImageOfTotal") as TextBlock;

                _gallery.PhotoClicked -= new PhotoGalleryControl.PhotoClickedEvent(gallery_PhotoClicked);
                _gallery.PhotoClicked += new PhotoGalleryControl.PhotoClickedEvent(gallery_PhotoClicked);
                _gallery.PhotoSelectionChanged -= new SelectionChangedEventHandler(gallery_PhotoSelectionChanged);
                _gallery.PhotoSelectionChanged += new SelectionChangedEventHandler(gallery_PhotoSelectionChanged);
                _gallery.SetMainPage(_mainPage);
                _gallery.ShowPicture(index);
                _UpdateDetailsPage(index);
            }
            catch (System.Exception e)
            {
            }
        }

        /// <summary>
        /// Replaces all application bar buttons with one new camera button and makes the bar
        /// visible.
        /// </summary>
        private void _ShowApplicationBar()
        {
            _mainPage.ApplicationBar.Buttons.Clear();

            ApplicationBarIconButton takePictureButton = new ApplicationBarIconButton();
            takePictureButton.Text = "Take picture";
            takePictureButton.IconUri = new Uri("Images/Camera.png", UriKind.Relative);
            takePictureButton.Click += new EventHandler(btnTakePic_Click);
            _mainPage.ApplicationBar.Buttons.Add(takePictureButton);

            _mainPage.ApplicationBar.IsVisible = true;
        }

        void btnTakePic_Click(object sender, EventArgs e)
        {
            // Asks the page script to take a photo for the album in the selected tab.
            string[] cmd = { "conduit_fireEventForPage", "pageModelCommand", _pageItem.PageId, "TakePhoto", _selectedTab.ToString() };
            _mainPage.RunBrowserCommand(cmd);
        }

        /// <summary>
        /// Restores the cached screen if there is one; otherwise a loading placeholder is shown
        /// only while the page has focus, and the content is left alone when it has none.
        /// </summary>
        public override void GetPanoramaContent()
        {
            if (_pageItem.PanoramaItem == null) return;
            if (_contentPanorama != null)
            {
                _pageItem.PanoramaItem.Content = _contentPanorama;
            }
            else
            {
                if (_hasFocus)
                {
                    _pageItem.PanoramaItem.Content = Utils.CreateLoadingContent();
                }
            }
        }

        /// <summary>
        /// Commands arrive as "Name;json": "UpdateAlbumData;{...}" splits into UpdateAlbumData and
        /// the JSON text. A string without ';' gives pos -1, and Substring(0, -1) throws
        /// ArgumentOutOfRangeException. Unknown names do nothing, and the method returns true
        /// whenever it returns.
        /// </summary>
        public override bool ProcessCommand(string command)
        {
            bool result = true;
            int pos = command.IndexOf(';');
            string strParams = command.Substring(pos + 1);
            command = command.Substring(0, pos);

            // data is null when the JSON text is not an object.
            IDictionary<string, object> data = MainPage.jSer.DeserializeObject(strParams) as IDictionary<string, object>;
            switch (command)
            {
                case "ShowLoginScreen":
                    _ShowLoginScreen(data);
                    break;
                case "ShowHomeScreen":
                    _ShowHomeScreen(data);
                    break;
                case "UpdateAlbumPhotosCount":
                    _UpdatePhotosCount(data);
                    break;
                case "UpdateAlbumData":
                    _UpdateAlbumData(data);
                    break;
                case "UpdateAlbumItems":
                    _UpdateAlbumItems(data);
                    break;
                case "UpdateAlbumDeltaItems":
                    _UpdateAlbumDeltaItems(data);
                    break;
                case "ShowPostDialog":
                    ShowPostDialog(data);
                    break;
                case "ShowPostingIndicator":
                    _mainPage.ShowProgress(true, "Sending ...", true);
                    break;
                case "HidePostingIndicator":
                    _mainPage.ShowProgress(false, null, true);
                    break;
            }
            return result;
        }

        /// <summary>
        /// Hides the application bar and opens a new dialog from PostDialogTemplate, with the
        /// comment TextBox in both buttons' Tag. The dialog is shown before the callback names are
        /// read, so a missing cbSuccess or cbFail key leaves it open with the rest of the setup
        /// skipped.
        /// </summary>
        void ShowPostDialog(IDictionary<string, object> data)
        {
            try
            {
                _mainPage.ShowApplicationBar(false);

                DataTemplate dialogTemplate = _mainPage.Resources["PostDialogTemplate"] as DataTemplate;
                _postDialog = dialogTemplate.LoadContent() as FrameworkElement;
                _mainPage.ShowDialog(_postDialog);
                
                TextBox inputPost = _postDialog.FindName("PostComment") as TextBox;
                Button btnPost = _postDialog.FindName("PostButton") as Button;
                btnPost.Click += new RoutedEventHandler(btnPost_Click);
                btnPost.Tag = inputPost;
                
                Button btnCancel = _postDialog.FindName("CancelButton") as Button;
                btnCancel.Click += new RoutedEventHandler(btnCancel_Click);
                btnCancel.Tag = inputPost;

                _postDialogCallbackSuccessFunc = data["cbSuccess"] as string;
                _postDialogCallbackFailFunc = data["cbFail"] as string;

                Image postImage = _postDialog.FindName("PostImage") as Image;
                // An optional base64 imageData value becomes the preview picture.
                string imageData = Utils.GetStringFromData(data, "imageData", null);
                if (!string.IsNullOrEmpty(imageData))
                {
                    byte[] byteBuffer = Convert.FromBase64String(imageData);
                    MemoryStream stream = new MemoryStream(byteBuffer, 0, byteBuffer.Length);
                    stream.Write(byteBuffer, 0, byteBuffer.Length);
                    stream.Seek(0, SeekOrigin.Begin);
                    BitmapImage src = new BitmapImage();
                    src.SetSource(stream);
                    postImage.Source = src;
                }
            }
            catch (Exception e)
            {

            }
        }

        /// <summary>
        /// Removes the open dialog and forgets its callbacks; the camera application bar is
        /// restored even when no dialog was open.
        /// </summary>
        void _ClosePostDialog()
        {
            if (_postDialog != null)
            {
                _mainPage.RemoveDialog(_postDialog);
                _postDialog = null;
                _postDialogCallbackSuccessFunc = null;
                _postDialogCallbackFailFunc = null;
            }
            _ShowApplicationBar();
        }

        void btnPost_Click(object sender, RoutedEventArgs e)
        {
            // Without a success function nothing is sent, but the dialog still closes.
            if (!string.IsNullOrEmpty(_postDialogCallbackSuccessFunc))
            {
                TextBox inputComment = (sender as Button).Tag as TextBox;
                string strComment = "";
                if (inputComment != null)
                {
                    strComment = inputComment.Text;
                }
                string[] cmd = { _postDialogCallbackSuccessFunc, strComment };
                _mainPage.RunBrowserCommand(cmd);
            }
            _ClosePostDialog();
        }

        void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            if (!string.IsNullOrEmpty(_postDialogCallbackFailFunc))
            {
                // Cancel passes an empty argument to the fail function, then closes the dialog.
                string[] cmd = { _postDialogCallbackFailFunc, "" };
                _mainPage.RunBrowserCommand(cmd);
            }
            _ClosePostDialog();
        }

        public override bool CanGoBack()
        {
            // While a post dialog is open, Back closes it and returns true without asking the base
            // class.
            if (_postDialog != null)
            {
                _ClosePostDialog();
                return true;
            }
            else return base.CanGoBack();
        }

        /// <summary>
        /// Wraps the completion callback: arriving at the page named IFramePage reloads the
        /// selected tab and shows the camera bar, any other page hides the application bar, and the
        /// caller's callback runs last.
        /// </summary>
        protected override void animatePagesGoTo(FrameworkElement fromPage, FrameworkElement toPage, EventHandler cbCompleted)
        {
            EventHandler cb = delegate(object s, EventArgs e)
            {
                if (toPage.Name == "IFramePage")
                {
                    _LoadPivotItem();
                    _ShowApplicationBar();
                }
                else
                {
                    _mainPage.ShowApplicationBar(false);
                }
                if (cbCompleted != null) cbCompleted(s, e);
            };
            base.animatePagesGoTo(fromPage, toPage, cb);
        }

        protected override void animatePagesGoBack(FrameworkElement fromPage, FrameworkElement toPage, EventHandler cbCompleted)
        {
            // Same as going forward, except that returning to IFramePage also unloads the gallery,
            // which needs _gallery to have been set by _ShowPhotoGallery.
            EventHandler cb = delegate(object s, EventArgs e)
            {
                if (toPage.Name == "IFramePage")
                {
                    _LoadPivotItem();
                    _ShowApplicationBar();
                    _gallery.Unload();
                }
                else
                {
                    _mainPage.ShowApplicationBar(false);
                }
                if (cbCompleted != null) cbCompleted(s, e);
            };

            base.animatePagesGoBack(fromPage, toPage, cb);
        }


    }

}
