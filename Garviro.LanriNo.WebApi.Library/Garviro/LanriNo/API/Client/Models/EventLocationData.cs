/*
 * Holds one location reading tied to a device: coordinates, a timestamp, and optional details such
 * as address, heading, accuracies, altitude and speed. As a serializable struct it has value
 * semantics, so assigning or passing it copies every field. The only explicit constructor fills
 * all properties in one call.
 */
using System;
using Garviro.LanriNo.WebApi.Library.Models;

namespace Garviro.LanriNo.API.Client.Models
{
    [Serializable]
    public struct EventLocationData
    {
        /// <summary>
        /// Latitude, longitude, date and device are required. Every other argument defaults to
        /// null, so a caller that gives only the coordinates gets a reading whose optional
        /// measurements are all unset.
        /// </summary>
        public EventLocationData(double latitude, double longitude, DateTime date, DeviceInfo device,
            string address = null, double? heading = null,
            double? horizontalAccuracy = null, double? altitude = null, double? verticalAccuracy = null,
            double? speed = null)
        {
            Latitude = latitude;
            Longitude = longitude;
            Date = date;
            Device = device;
            Address = address;
            Heading = heading;
            HorizontalAccuracy = horizontalAccuracy;
            Altitude = altitude;
            VerticalAccuracy = verticalAccuracy;
            Speed = speed;
        }

        /// <summary>
        /// Gets or sets the latitude value, in WGS84 coordinate system
        /// </summary>
        public double Latitude { get; set; }

        /// <summary>
        /// Gets or sets the longitude value, in WGS84 coordinate system
        /// </summary>
        public double Longitude { get; set; }

        public DateTime Date { get; set; }
        public string Address { get; set; }
        public double? Heading { get; set; }
        public double? HorizontalAccuracy { get; set; }
        public double? Altitude { get; set; }
        public double? VerticalAccuracy { get; set; }
        public double? Speed { get; set; }
        public DeviceInfo Device { get; set; }
    }
}
