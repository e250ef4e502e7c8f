/*
 * Panorama page that shows one location. A "renderData" command carries JSON with header, text,
 * address, location and zoom. That data is parsed into fields, and a square map sized to the
 * panorama is inserted into a template. A full-screen button opens the full map page, and
 * _isFullScreen records whether a back press should leave it.
 */
using System.Collections.Generic;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Microsoft.Phone.Controls;

using System.Device.Location;
using Microsoft.Phone.Controls.Maps;
using Microsoft.Phone.Controls.Maps.Core; 

namespace CyreZo.Pages
{
    public class Map : PageBase
    {
        /// <summary>
        /// Null until data has been rendered, or after empty data clears it.
        /// </summary>
        private object _content;

        private string _mapHeader;
        private string _mapText;
        private string _mapAddress;
        private int _mapZoom;
        private double _mapLat;
        private double _mapLng;

        private bool _isFullScreen;

        public Map(PageItem PageItem, MainPage Owner):
            base(PageItem, Owner)
        {
        }

        private void _ProcessData(string dataStr)
        {
            if (string.IsNullOrEmpty(dataStr))
            {
                // Empty data clears both the cached content and the panorama item.
                _pageItem.PanoramaItem.Content = _content = null;
                return;
            }
            try
            {
                IDictionary<string, object> data = MainPage.jSer.DeserializeObject(dataStr) as IDictionary<string, object>;

                IDictionary<string, object> address = data["address"] as IDictionary<string, object>;
                IDictionary<string, object> location = data["location"] as IDictionary<string, object>;
                _mapHeader = Utils.GetStringFromData(data, "header", "");
                _mapText = Utils.GetStringFromData(data, "text", null);
                // Header and text are joined by a newline: "Office" and "Open 9-5" give
                // "Office\nOpen 9-5". An empty header leaves the text alone, and if both are empty
                // the address text is used.
                if (!string.IsNullOrEmpty(_mapText))
                {
                    if (_mapHeader != "")
                        _mapHeader += "\n";
                    _mapHeader += _mapText;
                }
                if (string.IsNullOrEmpty(_mapHeader) && address.ContainsKey("text"))
                    _mapHeader = address["text"] as string;
                _mapAddress = Utils.GetStringFromData(address, "text", null);
                // Missing "lat", "lng" or "zoom" keys throw and are caught below. The panorama
                // content is only replaced after these reads succeed.
                _mapLat = Convert.ToDouble(location["lat"]);
                _mapLng = Convert.ToDouble(location["lng"]);
                _mapZoom = Convert.ToInt32(data["zoom"]);

                DataTemplate MapsTemplate = _mainPage.Resources["MapsTemplate_0"] as DataTemplate;
                FrameworkElement MapsElement = MapsTemplate.LoadContent() as FrameworkElement;
                MapsElement.DataContext = this;
                _pageItem.PanoramaItem.Content = _content = MapsElement;

                StackPanel panel = MapsElement.FindName("MapsTemplatePanel") as StackPanel;

                // The map is square, as wide as the panorama minus the panel's side margins. For
                // example, 456 minus 12 and 12 gives 432 by 432.
                double size = _pageItem.PanoramaItem.ActualWidth - panel.Margin.Left - panel.Margin.Right;
                FrameworkElement mapElement = MapPage.GetMapElement(_mapHeader, _mapLat, _mapLng, size, size, _mapZoom, 16);
                panel.Children.Insert(0, mapElement);

                Button fullScreenButton = MapsElement.FindName("FullScreenButton") as Button;
                if (fullScreenButton != null)
                    fullScreenButton.Click += new RoutedEventHandler(btnFullScreen_Click);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Unfocuses this page, shows progress and navigates to the full map. The navigation passes
        /// a state whose flip projection turns the page -180 degrees about its left edge.
        /// </summary>
        private void btnFullScreen_Click(object sender, RoutedEventArgs e)
        {
            PageLostFocus();
            _mainPage.ShowProgress(true, "Loading map ...", true);
            PageState state = new PageState();
            state.Projection = new PlaneProjection { CenterOfRotationX = 0, RotationY = -180 };
            MapPage.ShowMap(_mapHeader, _mapLat, _mapLng, _mainPage.LayoutRoot.ActualWidth, _mainPage.LayoutRoot.ActualHeight,
                            new PagesNavigator.PageReadyForAnimationHandler( animatePagesGoTo), state, _mapZoom, 16);
            _isFullScreen = true;
        }

        /// <summary>
        /// The loading placeholder is shown only while there is no content and the page has focus.
        /// Otherwise the cached content, possibly null, is shown.
        /// </summary>
        public override void GetPanoramaContent()
        {
            if ((_content == null) && _hasFocus)
            {
                _pageItem.PanoramaItem.Content = Utils.CreateLoadingContent();
            }
            else
            {
                _pageItem.PanoramaItem.Content = _content;
            }
        }

        /// <summary>
        /// Handles back only when the navigator can go back and the full map is open. The flag is
        /// cleared either way, so a second back press is not handled here.
        /// </summary>
        public override bool CanGoBack()
        {
            bool ok = false;
            if ((MainPage.PagesNavigator.CanGoBack()) && (_isFullScreen))
            {
                MainPage.PagesNavigator.GoBack(new PagesNavigator.PageReadyForAnimationHandler(animatePagesGoBack));
                ok = true;
            }
            _isFullScreen = false;
            return ok;
        }

        public override bool ProcessCommand(String command)
        {
            // Commands have the form "name;param", split at the first ';'. For example,
            // "renderData;{...}" gives the command "renderData" and the JSON as its parameter.
            // Without a ';', IndexOf returns -1 and Substring(0, -1) throws
            // ArgumentOutOfRangeException.
            int paramIndex = command.IndexOf(';');
            string param = command.Substring(paramIndex + 1);
            command = (command.Substring(0, paramIndex));
            bool retVal = false;

            switch (command)
            {
                case "renderData":
                    _ProcessData(param);
                    retVal = true;
                    break;    
            }
            return retVal;
        }
 
    }
}
