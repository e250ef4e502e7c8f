/*
 * Stands in for the Windows Phone platform (the phone SDK): the Map control and the Pushpin placed
 * on it at a location. Nothing is drawn.
 */
using System;
using System.Device.Location;
using System.Windows.Controls;
using Microsoft.Phone.Controls.Maps.Core;

namespace Microsoft.Phone.Controls.Maps
{
    public class Map : MapBase
    {
    }

    public class Pushpin : ContentControl
    {
        public GeoCoordinate Location { get; set; }
    }
}
