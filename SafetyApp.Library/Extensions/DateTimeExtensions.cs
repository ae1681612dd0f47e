using System;

namespace SafetyApp.Library.Extensions
{
    public static class DateTimeExtensions
    {
        private static readonly DateTime s_epochDateTime = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        
        /// <summary>
        /// Convert DateTime? to long time stamp 
        /// </summary>
        public static long? ConvertDateTimeToUnixTimestamp(this DateTime? dateTime, bool isDataRequiredInMilliseconds = false,
            DateTimeKind dateTimeKind = DateTimeKind.Local)
        {
            if (dateTime != null)
            {
                // Scaled before rounding, so the milliseconds result keeps them. For example, 1.6 s
                // becomes 1600.
                return Convert.ToInt64((DateTime.SpecifyKind(dateTime.Value, dateTimeKind).ToUniversalTime() - s_epochDateTime).TotalSeconds *
                       (isDataRequiredInMilliseconds ? 1000 : 1));
            }

            return null;
        }
    }
}
