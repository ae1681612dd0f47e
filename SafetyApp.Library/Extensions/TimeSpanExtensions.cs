/*
 * Removes a time span's sub-second part, keeping whole days, hours, minutes and seconds.
 */
using System;

namespace SafetyApp.Library.Extensions
{
    public static class TimeSpanExtensions
    {
        public static TimeSpan StripMilliseconds(this TimeSpan timeSpan)
        {
            // Fractions are truncated toward zero: 1.6 s becomes 1 s, −1.6 s becomes −1 s.
            return new TimeSpan(timeSpan.Days, timeSpan.Hours, timeSpan.Minutes, timeSpan.Seconds);
        }
    }
}
