using System;
using System.Diagnostics;

namespace SafetyApp.Core.Helpers
{
    /// <summary>
    /// Analytics events and exceptions. No analytics service is wired up here: everything goes
    /// to the trace log.
    /// </summary>
    public static class AnalyticsHelper
    {
        public static void InitAnalytics(string androidKey, string iosKey, string uwpKey)
        {
            Trace.WriteLine("analytics: started");
        }

        public static void LogEvent(string eventName, params string[] details)
        {
            Trace.WriteLine($"analytics: {eventName} {string.Join(" ", details)}");
        }

        public static void LogException(this Exception exception, params string[] details)
        {
            Trace.WriteLine($"analytics: {string.Join(" ", details)} {exception}");
        }
    }
}
