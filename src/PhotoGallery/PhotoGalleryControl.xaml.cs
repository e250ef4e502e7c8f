/*
 * Shows a list of image addresses as a swipeable strip. Only the current photo and its two
 * neighbours are in the Gallery panel, each placed one control width apart by its left margin.
 * Dragging moves the panel's PlaneProjection LocalOffsetX; on release the index steps by one and
 * an animation slides to the neighbour. When the animation completes, the window of images is
 * rebuilt around the new index and the offset is reset to 0, so the jump is not visible. Images
 * load through ImageLoader with a text placeholder behind each; pinching zooms the current image,
 * a short touch raises PhotoClicked, and index changes raise PhotoSelectionChanged.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Input;
using System.Collections.ObjectModel;
using Microsoft.Phone.Controls;

namespace CyreZo.PhotoGallery
{
    public partial class PhotoGalleryControl : UserControl
    {
        /// <summary>
        /// Largest horizontal travel, in manipulation units, that still counts as a tap in
        /// Gallery_ManipulationCompleted.
        /// </summary>
        private int _manipThreshold = 15;
        
        /// <summary>
        /// Width of the Gallery panel in control widths, and the size of the window around the
        /// current index.
        /// </summary>
        private const int MAX_PHOTOS_TO_DISPLAY = 3;
        
        private Collection<string> _itemsSource;
        private int _curIndex;
        /// <summary>
        /// Resting LocalOffsetX of the projection. Zoom applies only while the projection sits
        /// exactly here, which keeps pinches apart from drags.
        /// </summary>
        private double _curOffset;
        private PlaneProjection galleryProjection;
        /// <summary>
        /// _images and _imagesBackgrounds are filled in the same loop, so an index into one matches
        /// the other.
        /// </summary>
        private Collection<Image> _images;
        private Collection<TextBlock> _imagesBackgrounds;
        private int _imageMaxWidth;
        private int _imageMaxHeight;
        /// <summary>
        /// Height used in the last layout pass; -1 forces the next LayoutUpdated to lay out again.
        /// </summary>
        private double _lastHeight;
        private MainPage _mainPage;
        private SupportedPageOrientation _supportedOrientations;
        
        public delegate void PhotoClickedEvent(object sender, PhotoClickedEventArgs e);
        public event PhotoClickedEvent PhotoClicked;
        public event SelectionChangedEventHandler PhotoSelectionChanged;

        public PhotoGalleryControl()
        {
            InitializeComponent();

            // Zoom stays strictly between these scale bounds, and 480x800 are the size limits
            // handed to ImageLoader.
            MinScale = 1;
            MaxScale = 10;
            _imageMaxWidth = 480;
            _imageMaxHeight = 800;
            galleryProjection = Gallery.Projection as PlaneProjection;
        }

        /// <summary>
        /// Creates the control only; addImageToGallery attaches it and requests its picture later.
        /// Tag holds the address for that call, and the ScaleTransform is what pinch zoom changes.
        /// </summary>
        private void createImage(string imageUrl)
        {
            Image img = new Image();
            img.Stretch = Stretch.Uniform;
            img.RenderTransform = new ScaleTransform();
            img.Tag = imageUrl;
            _images.Add(img);
        }

        /// <summary>
        /// Sizes the image and its placeholder to the control and shifts both by offset, e.g.
        /// -ActualWidth for the left neighbour. The top padding centres one line of text: with
        /// height 800 and font size 30 it is (800 − 30) / 2 = 385.
        /// </summary>
        private void addImageToGallery(int index, double offset)
        {
            var image = _images[index];

            if (image.Parent == null)
                Gallery.Children.Add(image);

            image.Width = this.ActualWidth;
            image.Height = this.ActualHeight;
            image.Margin = new Thickness(offset, 0, 0, 0);

            var textBlock = _imagesBackgrounds[index];
            if (textBlock != null)
            {
                textBlock.Width = this.ActualWidth;
                textBlock.Height = this.ActualHeight;
                textBlock.Margin = new Thickness(offset, 0, 0, 0);
                textBlock.Padding = new Thickness(0, (textBlock.Height - textBlock.FontSize) / 2, 0, 0);
                textBlock.TextAlignment = TextAlignment.Center;
                textBlock.Visibility = Visibility.Visible;
            }

            // A picture is requested only while the source is empty, so a neighbour that stays in
            // the window is not fetched again. removeImageFromGallery clears the source, which
            // makes a later visit load again.
            if (image.Source == null)
            {
                EventHandler cbImageLoaded = (s, e) =>
                {
                    try
                    {
                        // The callback runs with no source when the load failed, so the
                        // placeholder then shows an error; otherwise it is blanked to let the
                        // image show. The try block absorbs failures when the lists were cleared
                        // or replaced meanwhile.
                        if (image.Source == null)
                            _imagesBackgrounds[_images.IndexOf(image)].Text = "Failed to load image";
                        else
                        if (_images != null) _imagesBackgrounds[_images.IndexOf(image)].Text = "";
                    }
                    catch
                    {
                    }
                };
                // ImageLoader defers this immediate dispose while its download runs.
                using (var imageLoader = new ImageLoader(image, (string)image.Tag, ImageMaxWidth, ImageMaxHeight, cbImageLoaded))
                {
                    // just put this here to dispose variable now
                }
            }
        }

        /// <summary>
        /// Detaches the image and drops its bitmap so the memory can be freed; the placeholder text
        /// block stays in the panel.
        /// </summary>
        private void removeImageFromGallery(int index)
        {
            var image = _images[index];
            if (image == null)
                return;
            Gallery.Children.Remove(image);
            BitmapImage bitmapImage = image.Source as BitmapImage;
            if (bitmapImage != null)
                bitmapImage.UriSource = null;
            image.Source = null;
        }

        /// <summary>
        /// Rebuilds everything for the current sources and size limits, and runs whenever
        /// ItemsSource, ImageMaxWidth or ImageMaxHeight is set. Null or empty addresses are
        /// skipped, so indices count only real addresses. Placeholders join the panel at once,
        /// collapsed with height 0, while images join only through showCurrentImages.
        /// </summary>
        private void updateImages()
        {            
            Gallery.Children.Clear();

            // force Garbage Collector to free up memory
            GC.Collect();
            GC.WaitForPendingFinalizers();

            if (_itemsSource == null || _itemsSource.Count == 0)
                return;

            _images = new Collection<Image>();
            _imagesBackgrounds = new Collection<TextBlock>();
            foreach (string item in _itemsSource)
            {
                if (!String.IsNullOrEmpty(item))
                {
                    TextBlock textBlock = new TextBlock();
                    textBlock.Text = "Loading image ...";
                    textBlock.Foreground = new SolidColorBrush(Colors.White);
                    textBlock.FontSize = 30;
                    textBlock.Height = 0;
                    textBlock.Visibility = Visibility.Collapsed;
                    _imagesBackgrounds.Add(textBlock);
                    Gallery.Children.Add(textBlock);
                    createImage(item);
                }
            }
            _curIndex = 0;
            // let the next layout pass show the new images
            _lastHeight = -1;
        }

        /// <summary>
        /// Removes the images two steps away, which a one-step move pushes out of the window. It
        /// then places indices _curIndex−1 to _curIndex+1 at offsets −W, 0 and +W. For example,
        /// with 6 images and _curIndex 3 it removes 1 and 5 and shows 2, 3 and 4.
        /// </summary>
        private void showCurrentImages()
        {
            int countRemove = 2;
            if (_curIndex > countRemove - 1)
            {
                removeImageFromGallery(_curIndex - countRemove);
            }
            if (_curIndex < _images.Count - countRemove)
            {
                removeImageFromGallery(_curIndex + countRemove);
            }
            for (int i = 0; i < MAX_PHOTOS_TO_DISPLAY; i++)
            {
                int index = _curIndex + i - 1;
                if (index >= 0 && index < _images.Count)
                    addImageToGallery(index, (index - _curIndex) * ActualWidth);
            }
        }

        /// <summary>
        /// Animates the projection over 400 ms to −step × width, where every caller passes −1, 0 or
        /// 1. On completion sb_Completed moves the images so the new current one sits at 0 and
        /// resets the offset, which leaves the screen unchanged.
        /// </summary>
        private void scrollToCurrentImage(int step)
        {
            _curOffset = -step * ActualWidth;
            DoubleAnimation animation = new DoubleAnimation()
            {
                EasingFunction = new QuadraticEase() { EasingMode = EasingMode.EaseInOut },
                Duration = TimeSpan.FromMilliseconds(400),
                BeginTime = TimeSpan.FromSeconds(0),
                To = _curOffset
            };

            Storyboard sb = new Storyboard();
            Storyboard.SetTarget(animation, galleryProjection);
            Storyboard.SetTargetProperty(animation,
                new PropertyPath(PlaneProjection.LocalOffsetXProperty));
            sb.Children.Add(animation);
            sb.Begin();
            sb.Completed += new EventHandler(sb_Completed);
        }

        void sb_Completed(object sender, EventArgs e)
        {
            showCurrentImages();
            // Both values are reset together so the zoom check in Gallery_ManipulationDelta sees
            // them equal again.
            galleryProjection.LocalOffsetX = _curOffset = 0;
        }

        public Collection<string> ItemsSource
        {
            get
            {
                return _itemsSource;
            }
            set
            {
                _itemsSource = value;
                updateImages();
            }
        }

        public double MinScale { get; set; }
        public double MaxScale { get; set; }
        /// <summary>
        /// Setting either limit rebuilds the gallery so images load with the new size.
        /// </summary>
        public int ImageMaxWidth
        {
            get
            {
                return _imageMaxWidth;
            }
            set
            {
                _imageMaxWidth = value;
                updateImages();
            }
        }
        public int ImageMaxHeight
        {
            get
            {
                return _imageMaxHeight;
            }
            set
            {
                _imageMaxHeight = value;
                updateImages();
            }
        }

        /// <summary>
        /// Jumps without animation. Old neighbours more than one step from the target are removed
        /// first: going from 2 to 5 removes 1, 2 and 3, then 4, 5 and 6 are shown. Indices out of
        /// range are ignored.
        /// </summary>
        public void ShowPicture(int index)
        {
            int oldIndex = _curIndex;
            if (_images != null && index >= 0 && index < _images.Count)
            {
                // drop the images around the old index that the new one does not show
                for (int i = oldIndex - 1; i <= oldIndex + 1; i++)
                {
                    if (i >= 0 && i < _images.Count && Math.Abs(i - index) > 1)
                        removeImageFromGallery(i);
                }
                _curIndex = index;
                showCurrentImages();
                _curOffset = 0;
                galleryProjection.LocalOffsetX = _curOffset;
                pictureChanged(oldIndex, index);
            }
        }

        /// <summary>
        /// Remembers the page's orientations and allows both portrait and landscape while the
        /// gallery is in use; Unload restores them.
        /// </summary>
        public void SetMainPage(MainPage MainPage)
        {
            if (MainPage != null)
            {
                this._supportedOrientations = MainPage.SupportedOrientations;
                MainPage.SupportedOrientations = SupportedPageOrientation.PortraitOrLandscape;
            }
            this._mainPage = MainPage;
        }

        /// <summary>
        /// Raises no event when the index stayed the same, as with a swipe past the last photo. The
        /// removed and added lists carry indices, not items.
        /// </summary>
        private void pictureChanged(int oldIndex, int newIndex)
        {
            if (oldIndex == newIndex)
                return;
            var removedItems = new System.Collections.Generic.List<int>(){oldIndex};
            var addedItems = new System.Collections.Generic.List<int>() { newIndex };
            SelectionChangedEventArgs e = new SelectionChangedEventArgs(removedItems, addedItems);
            if (PhotoSelectionChanged != null)
            {
                PhotoSelectionChanged(this, e);
            }
        }

        /// <summary>
        /// Lays out again only when the panel is not yet three parent widths wide or the control
        /// height changed, since setting Width itself causes another LayoutUpdated. The zero-step
        /// scroll ends in showCurrentImages, which is how images first appear after updateImages.
        /// </summary>
        private void Gallery_LayoutUpdated(object sender, EventArgs e)
        {
            if (_itemsSource == null || _itemsSource.Count == 0)
                return;

            FrameworkElement parent = Gallery.Parent as FrameworkElement;
            if (Gallery.Width == MAX_PHOTOS_TO_DISPLAY * parent.ActualWidth && this.ActualHeight == _lastHeight)
                return;

            _lastHeight = this.ActualHeight;
            Gallery.Width = MAX_PHOTOS_TO_DISPLAY * parent.ActualWidth;
 
            scrollToCurrentImage(0);
        }

        private void Gallery_ManipulationStarted(object sender, ManipulationStartedEventArgs e)
        {
        }

        private void Gallery_ManipulationDelta(object sender, ManipulationDeltaEventArgs e)
        {
            if (e.CumulativeManipulation.Scale.X > 0 && galleryProjection.LocalOffsetX == _curOffset)
            {
                // The zoom factor is the mean of this step's X and Y scale, applied about the
                // touch point expressed as a fraction of the image size. A step that would reach
                // MinScale or MaxScale is dropped: at ScaleX 9.5, a factor of 1.1 gives 10.45 and
                // is ignored.
                double zoom = (e.DeltaManipulation.Scale.X + e.DeltaManipulation.Scale.Y) / 2;
                Image image = _images[_curIndex];
                image.RenderTransformOrigin = new Point(e.ManipulationOrigin.X / image.ActualWidth, e.ManipulationOrigin.Y / image.ActualHeight);
                ScaleTransform lastScale = image.RenderTransform as ScaleTransform;
                if (lastScale.ScaleX * zoom < MaxScale && lastScale.ScaleX * zoom > MinScale)
                {
                    lastScale.ScaleX *= zoom;
                    lastScale.ScaleY *= zoom;
                }
            }
            else
            {
                // Otherwise the strip follows the finger from its resting offset.
                galleryProjection.LocalOffsetX = _curOffset + e.CumulativeManipulation.Translation.X;
            }
        }

        private void Gallery_ManipulationCompleted(object sender, ManipulationCompletedEventArgs e)
        {
            // Handled only when both total scale values are 0. Travel under _manipThreshold is
            // then a tap, and anything longer moves one photo.
            if (e.TotalManipulation.Scale.X == 0 && e.TotalManipulation.Scale.Y == 0)
            {
                if (Math.Abs(e.TotalManipulation.Translation.X) < _manipThreshold)
                {
                    if (PhotoClicked != null)
                    {
                        PhotoClickedEventArgs c = new PhotoClickedEventArgs(_curIndex);
                        PhotoClicked(sender, c);
                    }
                }
                else
                {
                    // Zoom is reset before leaving the photo. Leftward (negative) travel goes to
                    // the next photo. At either end the index stays put, and the zero-step scroll
                    // snaps the strip back into place.
                    Image image = _images[_curIndex];
                    ScaleTransform lastScale = image.RenderTransform as ScaleTransform;
                    lastScale.ScaleX = 1;
                    lastScale.ScaleY = 1;

                    int oldIndex = _curIndex;
                    if (e.TotalManipulation.Translation.X < 0)
                    {
                        if (_curIndex < _images.Count - 1)
                            _curIndex++;
                    }
                    else
                    {
                        if (_curIndex > 0)
                            _curIndex--;
                    }
                    scrollToCurrentImage(_curIndex - oldIndex);
                    pictureChanged(oldIndex, _curIndex);
                }
            }
            e.Handled = true;
        }

        /// <summary>
        /// The mouse path mirrors the manipulation one: a press records the start point, and any
        /// move while pressed drags the strip and marks the gesture as a swipe.
        /// </summary>
        bool _mouseDown;
        bool _mouseMove;
        Point _startPoint;
        private void PhotoGalleryControl_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this._mouseDown = true;
            this._startPoint = e.GetPosition(this);
        }

        private void PhotoGalleryControl_MouseMove(object sender, MouseEventArgs e)
        {
            if (!this._mouseDown)
                return;
            this._mouseMove = true;
            Point point = e.GetPosition(this);
            galleryProjection.LocalOffsetX = _curOffset + point.X - this._startPoint.X;
        }

        /// <summary>
        /// Any movement at all counts as a one-photo swipe toward the release side; with no
        /// movement the press is a click.
        /// </summary>
        private void PhotoGalleryControl_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (_mouseDown == false) return;

            if (this._mouseMove)
            {
                Point point = e.GetPosition(this);
                int oldIndex = _curIndex;
                if (point.X < this._startPoint.X)
                {
                    if (_curIndex < _images.Count - 1)
                        _curIndex++;
                }
                else
                {
                    if (_curIndex > 0) 
                        _curIndex--;
                }
                scrollToCurrentImage(_curIndex - oldIndex);
                pictureChanged(oldIndex, _curIndex);
            }
            else
                if (PhotoClicked != null)
                {
                    PhotoClickedEventArgs c = new PhotoClickedEventArgs(_curIndex);
                    PhotoClicked(sender, c);
                }
            this._mouseDown = false;
            this._mouseMove = false;
        }

        /// <summary>
        /// Handlers are attached on load and detached on unload, so an unloaded gallery neither
        /// reacts to gestures nor lays out again.
        /// </summary>
        private void Gallery_Loaded(object sender, RoutedEventArgs e)
        {
            this.ManipulationStarted += new EventHandler<ManipulationStartedEventArgs>(Gallery_ManipulationStarted);
            this.ManipulationDelta += new EventHandler<ManipulationDeltaEventArgs>(Gallery_ManipulationDelta);
            this.ManipulationCompleted += new EventHandler<ManipulationCompletedEventArgs>(Gallery_ManipulationCompleted);
            this.LayoutUpdated += new EventHandler(Gallery_LayoutUpdated);
            this.Unloaded += new RoutedEventHandler(Gallery_Unloaded);
        }

        /// <summary>
        /// Drops all images and bitmaps so they can be collected, and ends with Unload to give the
        /// page its orientations back. ItemsSource must be set again before the gallery shows
        /// anything.
        /// </summary>
        private void Gallery_Unloaded(object sender, RoutedEventArgs e)
        {
            this.ManipulationStarted -= new EventHandler<ManipulationStartedEventArgs>(Gallery_ManipulationStarted);
            this.ManipulationDelta -= new EventHandler<ManipulationDeltaEventArgs>(Gallery_ManipulationDelta);
            this.ManipulationCompleted -= new EventHandler<ManipulationCompletedEventArgs>(Gallery_ManipulationCompleted);
            this.LayoutUpdated -= new EventHandler(Gallery_LayoutUpdated);
            this.Unloaded -= new RoutedEventHandler(Gallery_Unloaded);
            if (_itemsSource != null)
            {
               _itemsSource = null;
            }
            Gallery.Children.Clear();
            if (_images != null)
            {
                foreach (var image in _images)
                {
                    BitmapImage bitmapImage = image.Source as BitmapImage;
                    if (bitmapImage != null)
                        bitmapImage.UriSource = null;
                    image.Source = null;
                    image.RenderTransform = null;
                }
                _images.Clear();
                _images = null;
            }
            _imagesBackgrounds = null;
            Gallery.Width = 0;
            GC.Collect();
            this.Unload();
        }

        /// <summary>
        /// Does nothing unless SetMainPage received a page.
        /// </summary>
        public void Unload()
        {
            if (this._mainPage != null)
            {
                this._mainPage.SupportedOrientations = this._supportedOrientations;
            }
        }
    }
}
