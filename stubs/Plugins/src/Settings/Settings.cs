// Stands in for Plugin.Settings (Xam.Plugins.Settings): typed settings kept in the same persisted
// store as Xamarin.Essentials Preferences.
using System;
using System.Globalization;
using Plugin.Settings.Abstractions;
using Xamarin.Essentials;

namespace Plugin.Settings.Abstractions
{
    public interface ISettings
    {
        string GetValueOrDefault(string key, string defaultValue, string fileName = null);
        bool GetValueOrDefault(string key, bool defaultValue, string fileName = null);
        int GetValueOrDefault(string key, int defaultValue, string fileName = null);
        long GetValueOrDefault(string key, long defaultValue, string fileName = null);
        double GetValueOrDefault(string key, double defaultValue, string fileName = null);
        DateTime GetValueOrDefault(string key, DateTime defaultValue, string fileName = null);

        bool AddOrUpdateValue(string key, string value, string fileName = null);
        bool AddOrUpdateValue(string key, bool value, string fileName = null);
        bool AddOrUpdateValue(string key, int value, string fileName = null);
        bool AddOrUpdateValue(string key, long value, string fileName = null);
        bool AddOrUpdateValue(string key, double value, string fileName = null);
        bool AddOrUpdateValue(string key, DateTime value, string fileName = null);
    }
}

namespace Plugin.Settings
{
    public static class CrossSettings
    {
        public static ISettings Current { get; } = new SettingsImplementation();

        /// <summary>
        /// Values are stored as invariant text (dates as round-trip UTC); AddOrUpdateValue returns
        /// true on every write, as on Android.
        /// </summary>
        private sealed class SettingsImplementation : ISettings
        {
            /// <summary>
            /// Every member here ignores fileName, so all values share one store, whereas
            /// Xam.Plugins.Settings on Android keeps the values for a given fileName in a
            /// shared-preferences file of that name.
            /// </summary>
            public string GetValueOrDefault(string key, string defaultValue, string fileName = null) => Preferences.Get(key, defaultValue);

            public bool GetValueOrDefault(string key, bool defaultValue, string fileName = null) => Get(key, defaultValue, bool.Parse);

            public int GetValueOrDefault(string key, int defaultValue, string fileName = null) => Get(key, defaultValue, s => int.Parse(s, CultureInfo.InvariantCulture));

            public long GetValueOrDefault(string key, long defaultValue, string fileName = null) => Get(key, defaultValue, s => long.Parse(s, CultureInfo.InvariantCulture));

            public double GetValueOrDefault(string key, double defaultValue, string fileName = null) => Get(key, defaultValue, s => double.Parse(s, CultureInfo.InvariantCulture));

            public DateTime GetValueOrDefault(string key, DateTime defaultValue, string fileName = null) =>
                Get(key, defaultValue, s => DateTime.Parse(s, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind));

            public bool AddOrUpdateValue(string key, string value, string fileName = null) => Set(key, value);

            public bool AddOrUpdateValue(string key, bool value, string fileName = null) => Set(key, value.ToString());

            public bool AddOrUpdateValue(string key, int value, string fileName = null) => Set(key, value.ToString(CultureInfo.InvariantCulture));

            public bool AddOrUpdateValue(string key, long value, string fileName = null) => Set(key, value.ToString(CultureInfo.InvariantCulture));

            public bool AddOrUpdateValue(string key, double value, string fileName = null) => Set(key, value.ToString("R", CultureInfo.InvariantCulture));

            public bool AddOrUpdateValue(string key, DateTime value, string fileName = null) => Set(key, value.ToUniversalTime().ToString("o", CultureInfo.InvariantCulture));

            private static T Get<T>(string key, T defaultValue, Func<string, T> parse)
            {
                string text = Preferences.Get(key, null);
                return text == null ? defaultValue : parse(text);
            }

            private static bool Set(string key, string value)
            {
                Preferences.Set(key, value);
                return true;
            }
        }
    }
}
