/*
 * Formats a nullable DateTime as a short date or a time string, in the formats the Android device
 * is set to. Each method converts the value with the ConvertDateTimeToUnixTimestamp extension and
 * passes the result to java.util.Date, whose constructor takes milliseconds since the epoch,
 * before formatting it.
 */
[assembly: Xamarin.Forms.Dependency(typeof(SafetyApp.Android.DependencyServices.DeviceInfo))]

namespace SafetyApp.Android.DependencyServices
{
    using System;
    using global::Android.Text.Format;
    using Java.Util;
    using SafetyApp.Core.DependencyServices;
    using SafetyApp.Library.Extensions;
    using Date = Java.Util.Date;

    public class DeviceInfo : IDeviceInfo
    {
        public string ConvertDateTimeToDeviceShortDateFormat(DateTime? inputDateTime)
        {
            var format = global::Android.Text.Format.DateFormat.GetDateFormat(Xamarin.Essentials.Platform.AppContext);
            var utc = inputDateTime.ConvertDateTimeToUnixTimestamp(true, DateTimeKind.Local);

            // Whenever the conversion gives null, the caller gets an empty string, not a formatted
            // value.
            if (utc == null)
                return string.Empty;

            // Date wraps a Java object, so it is disposed once formatted.
            using (var dt = new Date(utc.Value))
            {
                return format.Format(dt);
            }
        }

        public string ConvertDateTimeToDeviceTimeFormat(DateTime? inputDateTime)
        {
            var format = global::Android.Text.Format.DateFormat.GetTimeFormat(Xamarin.Essentials.Platform.AppContext);
            var utc = inputDateTime.ConvertDateTimeToUnixTimestamp(true, DateTimeKind.Local);

            if (utc == null)
                return string.Empty;

            using (var dt = new Date(utc.Value))
            {
                return format.Format(dt);
            }
        }
    }
}
