/*
 * Stands in for the Windows Phone platform (the phone SDK): GeoCoordinate, a latitude and
 * longitude in degrees.
 */
using System;

namespace System.Device.Location
{
    public class GeoCoordinate
    {
        public GeoCoordinate(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; set; }
        public double Longitude { get; set; }
    }
}
