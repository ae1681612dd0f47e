// Stands in for Xamarin.Forms.Maps' MapSpan: a center and the degrees of latitude and longitude around it.
using System;

namespace Xamarin.Forms.Maps
{
    public class MapSpan
    {
        private const double METERS_PER_DEGREE_LATITUDE = 111320;

        public MapSpan(Position center, double latitudeDegrees, double longitudeDegrees)
        {
            Center = center;
            LatitudeDegrees = latitudeDegrees;
            LongitudeDegrees = longitudeDegrees;
        }

        public Position Center { get; }

        public double LatitudeDegrees { get; }

        public double LongitudeDegrees { get; }

        public static MapSpan FromCenterAndRadius(Position center, Distance radius)
        {
            var latitudeDegrees = 2 * radius.Meters / METERS_PER_DEGREE_LATITUDE;
            var longitudeDegrees = latitudeDegrees / Math.Cos(center.Latitude * Math.PI / 180);
            return new MapSpan(center, latitudeDegrees, longitudeDegrees);
        }
    }
}
