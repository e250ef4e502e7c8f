/*
 * Shows an image from a URL that is loaded only while the item is flagged visible and released
 * when it is not. Changes to Source and to IsVisible both lead to _LoadImage, which downloads only
 * when the item is visible, a URL is set and no image is present. The download callback swaps the
 * image in as Content. Until then Content holds either nothing or a "Loading..." panel built by
 * _SetLoader. Hiding clears the bitmap and restores the loader. For auto-height items already laid
 * out, hiding shows a fixed-size panel in place of the loader.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System;

namespace CyreZo.Controls
{
    public class ScrollableImage : UserControl, IScrollableItem
    {
        private Image _image;

        public ScrollableImage()
        {
            // _isVisible already starts false, so this assignment stops at the equality check and
            // neither loads nor unloads anything.
            IsVisible = false;

            // create image
            _image = new Image();
        }

        #region XAML properties
        // Leave here for backward compatible with XAML
        // aspect ratio
        public static DependencyProperty StretchProperty = DependencyProperty.Register("Stretch", typeof(Stretch), typeof(ScrollableImage), new PropertyMetadata(OnStretchChanged));
        public Stretch Stretch { get { return (Stretch)GetValue(StretchProperty); } set { SetValue(StretchProperty, value); } }
        public static void OnStretchChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            var c = o as ScrollableImage;
            if (c != null)
                c._image.Stretch = (Stretch)e.NewValue;
        }

        // source
        public static DependencyProperty SourceProperty = DependencyProperty.Register("Source", typeof(string), typeof(ScrollableImage), new PropertyMetadata(OnSourceChanged));
        public string Source { get { return (string)GetValue(SourceProperty); } set { SetValue(SourceProperty, value); } }
        public static void OnSourceChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            var c = o as ScrollableImage;
            if (c != null)
            {
                c._imageUrl = (string)e.NewValue;
                // _LoadImage starts a download only when Source is null, so clearing Source is
                // what lets the new URL load.
                c._image.Source = null; // drop the old image so the new one loads
                c._SetLoader();
                c._LoadImage(); // start loading if visible
            }
        }

        // show a loading indication
        public static DependencyProperty ShowLoadingIndicatorProperty = DependencyProperty.Register("ShowLoadingIndicator", typeof(bool), typeof(ScrollableImage), new PropertyMetadata(false));
        /// <summary>
        /// This flag and the two below have no change callback. They are read only when _SetLoader
        /// or _UnloadImage next runs, which happens on a Source change or on hiding.
        /// </summary>
        public bool ShowLoadingIndicator { get { return (bool)GetValue(ShowLoadingIndicatorProperty); } set { SetValue(ShowLoadingIndicatorProperty, value); } }

        // animate loading indcator
        public static DependencyProperty AnimateLoadingIndicatorProperty = DependencyProperty.Register("AnimateLoadingIndicator", typeof(bool), typeof(ScrollableImage), new PropertyMetadata(false));
        public bool AnimateLoadingIndicator { get { return (bool)GetValue(AnimateLoadingIndicatorProperty); } set { SetValue(AnimateLoadingIndicatorProperty, value); } }

        // show a place holder
        public static DependencyProperty ShowPlaceHolderProperty = DependencyProperty.Register("ShowPlaceHolder", typeof(bool), typeof(ScrollableImage), new PropertyMetadata(false));
        public bool ShowPlaceHolder { get { return (bool)GetValue(ShowPlaceHolderProperty); } set { SetValue(ShowPlaceHolderProperty, value); } }
        #endregion

        #region Extra properties
        // setup indicate image is visible or not. 
        // true - this is important, this will trigger loading. 
        // false - remove the image to save mem. 
        private bool _isVisible;
        public bool IsVisible
        {
            get
            {
                return _isVisible;
            }

            set
            {
                // Setting the same value again does nothing, so repeated visibility updates
                // neither reload nor unload.
                if (_isVisible == value) return;
                _isVisible = value;

                if (_isVisible)
                {
                    // start loading image
                    _LoadImage();
                }
                else
                {
                    // unload image
                    _UnloadImage();
                }
            }
        }
        #endregion

        #region internal property
        // image url
        private string _imageUrl = string.Empty;
        #endregion

        #region internal code
        private void _SetLoader()
        {
            // With no URL, or with the indicator switched off, the control shows nothing until the
            // image arrives.
            if (string.IsNullOrEmpty(_imageUrl) || !ShowLoadingIndicator)
            {
                this.Content = null;
                return;
            }

            var panel = new StackPanel();
            panel.Background = new SolidColorBrush(new Color { A = 255, R = 30, G = 30, B = 30 });
            this.Content = panel;
            var text = new TextBlock();
            text.Text = "Loading...";
            text.FontSize = 24;
            text.Foreground = new SolidColorBrush(Colors.White);
            text.HorizontalAlignment = HorizontalAlignment.Center;
            text.VerticalAlignment = VerticalAlignment.Center;
            // With auto height (NaN) the text stays at the top of the panel. With an explicit
            // height of 200 the top margin is 200 / 2 - 14 = 86.
            if (double.IsNaN(this.Height) == false)
            {
                text.Margin = new Thickness(0, this.Height / 2 - 14, 0, 0);
            }
            panel.Children.Add(text);

            // Opacity goes from 1 to 0 over one second and back, repeating forever, so one full
            // pulse takes two seconds.
            if (this.AnimateLoadingIndicator)
            {
                var st = new Storyboard();
                var ani = new DoubleAnimation();
                ani.Duration = new System.TimeSpan(0, 0, 1);
                ani.From = 1;
                ani.To = 0;
                ani.AutoReverse = true;
                ani.RepeatBehavior = RepeatBehavior.Forever;
                ani.SetTargetAndProperty(text, UIElement.OpacityProperty);
                st.Children.Add(ani);
                st.Begin();
            }
        }

        private void _LoadImage()
        {
            // All three conditions must hold: a hidden item, an empty URL or an image already
            // present starts no download.
            if (_isVisible == true && string.IsNullOrEmpty(_imageUrl) == false && _image.Source == null)
            {
                using (var loader = new ImageLoader())
                {
                    // Content switches to the image only from this callback, so the loader stays
                    // on screen until the download reports back.
                    loader.DownloadImage(_image, _imageUrl, 0, 0, (s, e) =>
                    {
                        // now set content (after done loading)
                        this.Content = _image;
                    });
                }
            }
        }

        private void _UnloadImage()
        {
            // unload source
            BitmapImage bitmap = _image.Source as BitmapImage;
            // The bitmap's UriSource is cleared as well as the image's Source, which drops both
            // references to the picture.
            if (bitmap != null)
            {
                bitmap.UriSource = null;
            }
            _image.Source = null;

            // show loading indicator again.
            this._SetLoader();

            // reset down to loader placeholder
            if (double.IsNaN(Height) && ActualHeight > 0)
            {
                // for auto height, fix the height to current size when collapsing. 
                var panel = new StackPanel();
                // This replaces whatever _SetLoader just put in Content. It applies only to
                // auto-height items that have been measured (ActualHeight > 0). A 300 x 200 item
                // hides as a 300 x 200 panel, so the rows around it keep their place.
                panel.Height = this.ActualHeight;
                panel.Width = this.ActualWidth;
                if (ShowPlaceHolder)
                    panel.Background = new SolidColorBrush(Utils.ArgbToColor("#30FFFFFF", true));
                else
                    panel.Background = new SolidColorBrush(Colors.Transparent);

                this.Content = panel;
            }
        }
        #endregion
    }
}
