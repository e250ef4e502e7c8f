/*
 * Static helpers that load the "Map/Map.xaml" layout and set up its "BingMap" control with one
 * pushpin, labelled with a title and centred on given coordinates. ShowMap opens that layout as a
 * page through the navigator, while GetMapElement returns it as an element to embed elsewhere.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

using System.Device.Location;
using Microsoft.Phone.Controls.Maps;
using Microsoft.Phone.Controls.Maps.Core; 

namespace CyreZo.Pages
{
    public class MapPage
    {
        /// <summary>
        /// Clearing the children first means repeated calls leave exactly one pin. Any error is
        /// swallowed, such as a missing "BingMap" or a null Title.
        /// </summary>
        private static void _UpdateMap(FrameworkElement mapPage, string Title, 
                                        double Lat, double Lng, double Width, double Height, 
                                        int Zoom=10, int FontSize = 16)
        {
            try
            {
                Microsoft.Phone.Controls.Maps.Map map = mapPage.FindName("BingMap") as Microsoft.Phone.Controls.Maps.Map;
                map.Children.Clear();
                map.Height = Height;
                map.Width = Width;

                const int maxTitleLength = 50;
                TextBox pushPinText = new TextBox();
                pushPinText.IsReadOnly = true;
                // A title longer than 50 characters is cut to 50 and given "...", so a
                // 60-character title becomes 53 characters.
                if (Title.Length > maxTitleLength)
                    Title = Title.Substring(0, maxTitleLength) + "...";
                pushPinText.Text = Title;
                pushPinText.TextWrapping = TextWrapping.Wrap;
                pushPinText.MaxWidth = 200;
                pushPinText.MaxHeight = 180;
                pushPinText.FontSize = FontSize;
                pushPinText.Foreground = new SolidColorBrush(Colors.White);
                pushPinText.Padding = new Thickness(5);

                Pushpin pin = new Pushpin();
                pin.Location = new GeoCoordinate(Lat, Lng);
                pin.Content = pushPinText;
                map.Children.Add(pin);

                GeoCoordinate center = new System.Device.Location.GeoCoordinate(Lat, Lng);
                // The map centres on the pin's own coordinates at the requested zoom.
                map.SetView(center, Zoom);
            }
            catch(Exception)
            {
            }
        }

        public static void ShowMap(string Title, double Lat, double Lng, double Width, double Height, 
                                   PagesNavigator.PageReadyForAnimationHandler cbPageReadyForAnimation,
                                   PageState State,
                                    int Zoom = 10, int FontSize = 16)
        {
            FrameworkElement mapPage = MainPage.PagesNavigator.GoTo("Map/Map.xaml", cbPageReadyForAnimation, State);
            _UpdateMap(mapPage, Title, Lat, Lng, Width, Height, Zoom, FontSize);
        }

        public static FrameworkElement GetMapElement(string Title, double Lat, double Lng, double Width, double Height, 
                                  int Zoom = 10, int FontSize = 16)
        {
            FrameworkElement mapPage = Utils.LoadElementFromFile("Map/Map.xaml");
            _UpdateMap(mapPage, Title, Lat, Lng, Width, Height, Zoom, FontSize);
            return mapPage;
        }
    }
}
