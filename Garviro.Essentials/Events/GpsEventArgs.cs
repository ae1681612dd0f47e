/*
 * Carries GPS fixes and the events raised around them. GpsLocationData is an immutable fix plus
 * two settable distance fields, GpsDistanceInfo computes one distance from two Xamarin.Essentials
 * locations, and the event argument classes let handlers read a fix or a proposed config and write
 * a reply back.
 */
using System;
using Garviro.Essentials.Config;
using Xamarin.Essentials;

namespace Garviro.Essentials.Events
{
    public class GpsLocationData
    {
        public GpsLocationData(double latitude, double longitude, DateTime timestamp, double? altitude, double? horizontalAccuracy, double? verticalAccuracy, double? speed, double? heading)
        {
            Latitude = latitude;
            Longitude = longitude;
            Timestamp = timestamp;
            Altitude = altitude;
            HorizontalAccuracy = horizontalAccuracy;
            VerticalAccuracy = verticalAccuracy;
            Speed = speed;
            Heading = heading;
        }

        /// <summary>
        /// Copies every reading but leaves both distance properties null, so they must be set again
        /// on the copy.
        /// </summary>
        public GpsLocationData(GpsLocationData other)
            : this(other.Latitude, other.Longitude, other.Timestamp, other.Altitude, other.HorizontalAccuracy, other.VerticalAccuracy, other.Speed, other.Heading)
        {
        }

        public double Latitude { get; }
        public double Longitude { get; }
        public DateTime Timestamp { get; }
        public double? Altitude { get; }
        public double? HorizontalAccuracy { get; }
        public double? VerticalAccuracy { get; }
        public double? Speed { get; }
        public double? Heading { get; }
        /// <summary>
        /// Null until set; nothing in this class fills them.
        /// </summary>
        public GpsDistanceInfo DistanceFromFirstLocation { get; set; }
        public GpsDistanceInfo DistanceFromPreviousLocation { get; set; }
    }

    public class GpsDistanceInfo
    {
        public GpsDistanceInfo(Location from, Location to)
        {
            // Computed once here, so the value stays fixed even if either Location object is
            // changed later.
            DistanceInKilometers = Location.CalculateDistance(from, to);
        }

        public double DistanceInKilometers { get; }
    }

    /// <summary>
    /// A handler may set NewConfig to have GpsDevice switch to it after this fix.
    /// </summary>
    public class GpsLocationEventArgs : EventArgs
    {
        public GpsLocationEventArgs(GpsLocationData locationData)
        {
            LocationData = locationData;
        }

        public GpsLocationData LocationData { get; }
        /// <summary>
        /// Null unless a handler sets it.
        /// </summary>
        public GpsConfig NewConfig { get; set; }
    }

    public class GpsConfigChangingEventArgs : EventArgs
    {
        public GpsConfigChangingEventArgs(GpsConfig oldConfig, GpsConfig newConfig)
        {
            NewConfig = newConfig;
        }

        /// <summary>
        /// Both are writable so a handler can replace the proposed config or refuse the change;
        /// CancelChange starts false.
        /// </summary>
        public GpsConfig NewConfig { get; set; }
        public bool CancelChange { get; set; }
    }

    public class GpsConfigChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Takes the new config first and the old one second.
        /// </summary>
        public GpsConfigChangedEventArgs(GpsConfig newConfig, GpsConfig oldConfig)
        {
            NewConfig = newConfig;
        }

        public GpsConfig NewConfig { get; }
    }
}
