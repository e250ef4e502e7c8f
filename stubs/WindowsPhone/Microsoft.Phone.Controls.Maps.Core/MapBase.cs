/*
 * Stands in for the Windows Phone platform (the phone SDK): MapBase, what a map holds: its child
 * elements (pushpins) and the view (centre and zoom level). Nothing is drawn.
 */
using System;
using System.Device.Location;
using System.Windows.Controls;

namespace Microsoft.Phone.Controls.Maps.Core
{
    public abstract class MapBase : Panel
    {
        public GeoCoordinate Center { get; set; }

        public double ZoomLevel { get; set; }

        public void SetView(GeoCoordinate center, double zoomLevel)
        {
            Center = center;
            ZoomLevel = zoomLevel;
        }
    }
}
