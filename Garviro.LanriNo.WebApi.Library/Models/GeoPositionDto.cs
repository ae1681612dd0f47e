/*
 * Carries one reported position: latitude and longitude, a description, the device's name and
 * type, and when the position was taken.
 */
using System;
using Garviro.LanriNo.WebApi.Library.Enums;

namespace Garviro.LanriNo.WebApi.Library.Models
{
    public class GeoPositionDto
    {
        public double Latitude { get; set; }

        public double Longitude { get; set; }

        public string AtsDescription { get; set; } = string.Empty;

        public string DeviceName { get; set; } = string.Empty;

        public DeviceType Device { get; set; }

        public DateTime Timestamp { get; set; }

        /// <summary>
        /// These are nullable, so a reading the device did not supply stays distinct from zero.
        /// </summary>
        public double? Accuracy { get; set; }
        public double? Altitude { get; set; }
        public double? AltitudeAccuracy { get; set; }
        public double? Speed { get; set; }
        public double? Heading { get; set; }
    }
}
