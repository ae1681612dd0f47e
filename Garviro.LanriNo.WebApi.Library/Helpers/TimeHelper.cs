/*
 * Converts an optional DateTime to UTC and passes null through unchanged.
 */
using System;

namespace Garviro.LanriNo.WebApi.Library.Helpers
{
    public class TimeHelper
    {
        public static DateTime? NullableDateTimeToUTC(DateTime? dateTime)
        {
            if (dateTime == null)
                return null;

            return ((DateTime)dateTime).ToUniversalTime();
        }
    }
}
