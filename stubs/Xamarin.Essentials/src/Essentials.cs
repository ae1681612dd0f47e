// Stands in for Xamarin.Essentials (its netstandard build throws on this machine for every device
// API): the subset the app calls, answered by the Android stand-in and its DeviceFeed.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using System.Threading.Tasks;
using Android;
using Android.App;
using Android.Content;
using Android.OS;

namespace Xamarin.Essentials
{
    public static class Platform
    {
        public static Context AppContext => Application.Context;

        private static Activity s_activity;

        /// <summary>
        /// The activity given to Init, until it is destroyed.
        /// </summary>
        public static Activity CurrentActivity => s_activity?.IsDestroyed == true ? null : s_activity;

        public static void Init(Activity activity, Bundle bundle)
        {
            s_activity = activity;
            // The device's Firebase hands the app its token, one per install (data folder), when
            // the app starts.
            DeviceFeed.FeedPushToken(Convert.ToHexString(System.Security.Cryptography.MD5.HashData(System.Text.Encoding.UTF8.GetBytes(DeviceFeed.DataDirectory))));
        }
    }

    public static class MainThread
    {
        public static bool IsMainThread => Looper.MyLooper() == Looper.MainLooper;

        public static void BeginInvokeOnMainThread(Action action)
        {
            if (IsMainThread)
            {
                action();
            }
            else
            {
                new Handler(Looper.MainLooper).Post(action);
            }
        }

        public static Task InvokeOnMainThreadAsync(Func<Task> function) => InvokeOnMainThreadAsync(async () =>
        {
            await function();
            return true;
        });

        public static Task<T> InvokeOnMainThreadAsync<T>(Func<Task<T>> function)
        {
            var source = new TaskCompletionSource<T>();
            BeginInvokeOnMainThread(async () =>
            {
                try
                {
                    source.SetResult(await function());
                }
                catch (Exception ex)
                {
                    source.SetException(ex);
                }
            });
            return source.Task;
        }
    }

    public enum PermissionStatus
    {
        Unknown,
        Denied,
        Disabled,
        Granted,
        Restricted
    }

    public class PermissionException : UnauthorizedAccessException
    {
        public PermissionException(string message) : base(message)
        {
        }
    }

    public class FeatureNotSupportedException : NotSupportedException
    {
        public FeatureNotSupportedException(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// Every permission is granted unless its name is in DeviceFeed.DeniedPermissions.
    /// </summary>
    public static class Permissions
    {
        public static Task<PermissionStatus> CheckStatusAsync<TPermission>() where TPermission : BasePermission, new() => new TPermission().CheckStatusAsync();

        public static Task<PermissionStatus> RequestAsync<TPermission>() where TPermission : BasePermission, new() => new TPermission().RequestAsync();

        public abstract class BasePermission
        {
            public virtual Task<PermissionStatus> CheckStatusAsync() =>
                Task.FromResult(DeviceFeed.DeniedPermissions.Contains(GetType().Name) ? PermissionStatus.Denied : PermissionStatus.Granted);

            /// <summary>
            /// Unlike Xamarin.Essentials, which shows the system permission prompt, this stub never
            /// prompts and simply gives the same answer as CheckStatusAsync.
            /// </summary>
            public virtual Task<PermissionStatus> RequestAsync() => CheckStatusAsync();
        }

        public class LocationAlways : BasePermission
        {
        }

        public class LocationWhenInUse : BasePermission
        {
        }

        public class Microphone : BasePermission
        {
        }
    }

    public static class FileSystem
    {
        public static string AppDataDirectory => Directory.CreateDirectory(DeviceFeed.DataDirectory).FullName;
    }

    /// <summary>
    /// Kept in preferences.json in the device's data folder.
    /// </summary>
    public static class Preferences
    {
        private static readonly KeyValueFile s_file = new KeyValueFile("preferences.json");

        public static string Get(string key, string defaultValue) => s_file.Get(key, defaultValue);

        public static void Set(string key, string value) => s_file.Set(key, value);
    }

    /// <summary>
    /// Stands for the device's keystore-protected store: kept apart from the preferences, in
    /// secure-storage.json in the device's data folder.
    /// </summary>
    public static class SecureStorage
    {
        /// <summary>
        /// Values are written here as plain JSON text, while Xamarin.Essentials encrypts them with
        /// a key from the Android keystore.
        /// </summary>
        private static readonly KeyValueFile s_file = new KeyValueFile("secure-storage.json");

        public static Task<string> GetAsync(string key) => Task.FromResult(s_file.Get(key, null));

        public static Task SetAsync(string key, string value)
        {
            s_file.Set(key, value ?? throw new ArgumentNullException(nameof(value)));
            return Task.CompletedTask;
        }
    }

    /// <summary>
    /// Values kept in one file of the device's data folder: read once per folder, written on each
    /// change.
    /// </summary>
    internal sealed class KeyValueFile
    {
        private readonly object _lock = new object();
        private readonly string _fileName;
        private string _loadedFrom;
        private Dictionary<string, string> _values;

        public KeyValueFile(string fileName) => _fileName = fileName;

        private string FilePath => Path.Combine(FileSystem.AppDataDirectory, _fileName);

        public string Get(string key, string defaultValue)
        {
            lock (_lock)
            {
                return Load().TryGetValue(key, out string value) ? value : defaultValue;
            }
        }

        public void Set(string key, string value)
        {
            lock (_lock)
            {
                Dictionary<string, string> values = Load();
                if (value == null)
                {
                    values.Remove(key);
                }
                else
                {
                    values[key] = value;
                }
                File.WriteAllText(FilePath, JsonSerializer.Serialize(values));
            }
        }

        private Dictionary<string, string> Load()
        {
            string path = FilePath;
            if (_loadedFrom != path)
            {
                _values = File.Exists(path)
                    ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(path))
                    : new Dictionary<string, string>();
                _loadedFrom = path;
            }
            return _values;
        }
    }

    public enum NetworkAccess
    {
        Unknown,
        None,
        Local,
        ConstrainedInternet,
        Internet
    }

    public class ConnectivityChangedEventArgs : EventArgs
    {
        public ConnectivityChangedEventArgs(NetworkAccess access)
        {
            NetworkAccess = access;
        }

        public NetworkAccess NetworkAccess { get; }
    }

    public static class Connectivity
    {
        static Connectivity()
        {
            DeviceFeed.OnlineChanged += online =>
                MainThread.BeginInvokeOnMainThread(() => ConnectivityChanged?.Invoke(null, new ConnectivityChangedEventArgs(NetworkAccess)));
        }

        public static NetworkAccess NetworkAccess => DeviceFeed.Online ? NetworkAccess.Internet : NetworkAccess.None;

        public static event EventHandler<ConnectivityChangedEventArgs> ConnectivityChanged;
    }

    public static class Battery
    {
        public static double ChargeLevel => DeviceFeed.BatteryLevel;
    }

    public readonly struct DevicePlatform : IEquatable<DevicePlatform>
    {
        private readonly string _name;

        private DevicePlatform(string name)
        {
            _name = name;
        }

        public static DevicePlatform Android { get; } = new DevicePlatform("Android");

        public bool Equals(DevicePlatform other) => _name == other._name;

        public override bool Equals(object obj) => obj is DevicePlatform other && Equals(other);

        public override int GetHashCode() => _name?.GetHashCode() ?? 0;

        public override string ToString() => _name ?? string.Empty;

        public static bool operator ==(DevicePlatform left, DevicePlatform right) => left.Equals(right);

        public static bool operator !=(DevicePlatform left, DevicePlatform right) => !left.Equals(right);
    }

    public enum DeviceIdiom
    {
        Unknown,
        Phone,
        Tablet,
        Desktop,
        TV,
        Watch
    }

    public static class DeviceInfo
    {
        public static DevicePlatform Platform => DevicePlatform.Android;

        public static string Model => Build.Model;

        public static Version Version => Version.TryParse(Build.VERSION.Release, out Version v) ? v : new Version(int.Parse(Build.VERSION.Release), 0);

        /// <summary>
        /// This stub makes Idiom settable and fixes it at Phone; in Xamarin.Essentials it is
        /// read-only and worked out from the device.
        /// </summary>
        public static DeviceIdiom Idiom { get; set; } = DeviceIdiom.Phone;
    }

    public readonly struct DisplayInfo
    {
        public DisplayInfo(double height)
        {
            Height = height;
        }

        public double Height { get; }
    }

    /// <summary>
    /// The same screen, in pixels, as Xamarin.Forms is told of (AndroidDeviceInfo).
    /// </summary>
    public static class DeviceDisplay
    {
        public static DisplayInfo MainDisplayInfo { get; } = new DisplayInfo(2340);
    }

    public static class AppInfo
    {
        public static string PackageName => Application.Context.PackageName;

        /// <summary>
        /// This stub takes the version from the entry assembly's version, trimmed to three parts,
        /// not from the Android package's version name as Xamarin.Essentials does.
        /// </summary>
        public static string VersionString => (Assembly.GetEntryAssembly()?.GetName().Version ?? new Version(1, 0)).ToString(3);
    }

    public enum BrowserLaunchMode
    {
        SystemPreferred,
        External
    }

    public static class Browser
    {
        public static Task<bool> OpenAsync(string uri, BrowserLaunchMode launchMode = BrowserLaunchMode.SystemPreferred) => OpenAsync(new Uri(uri), launchMode);

        /// <summary>
        /// No browser opens in this stub: the address is only reported to the device feed, and true
        /// is returned for any launch mode, while Xamarin.Essentials starts a browser activity.
        /// </summary>
        public static Task<bool> OpenAsync(Uri uri, BrowserLaunchMode launchMode = BrowserLaunchMode.SystemPreferred)
        {
            DeviceFeed.Report("browser", uri.ToString());
            return Task.FromResult(true);
        }
    }

    public static class PhoneDialer
    {
        /// <summary>
        /// This stub only reports the number; Xamarin.Essentials opens the phone's dialer with it.
        /// </summary>
        public static void Open(string number)
        {
            DeviceFeed.Report("call", number);
        }
    }

    public static class Vibration
    {
        public static void Vibrate() => Vibrate(TimeSpan.FromMilliseconds(500));

        /// <summary>
        /// Nothing vibrates in this stub and the duration is only reported, where
        /// Xamarin.Essentials drives the device's vibrator.
        /// </summary>
        public static void Vibrate(TimeSpan duration) => DeviceFeed.Report("vibration", $"{duration.TotalMilliseconds} ms");

        public static void Cancel() => DeviceFeed.Report("vibration", "cancelled");
    }

    public class Location
    {
        public Location(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
            Timestamp = DateTimeOffset.UtcNow;
        }

        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public double? Altitude { get; set; }
        public double? Accuracy { get; set; }
        public double? VerticalAccuracy { get; set; }
        public double? Speed { get; set; }
        public double? Course { get; set; }
        public DateTimeOffset Timestamp { get; set; }

        /// <summary>
        /// Great-circle distance in kilometres.
        /// </summary>
        public static double CalculateDistance(Location from, Location to)
        {
            const double EarthRadiusKm = 6371.0;
            double dLat = (to.Latitude - from.Latitude) * Math.PI / 180;
            double dLon = (to.Longitude - from.Longitude) * Math.PI / 180;
            double a = Math.Pow(Math.Sin(dLat / 2), 2) +
                Math.Cos(from.Latitude * Math.PI / 180) * Math.Cos(to.Latitude * Math.PI / 180) * Math.Pow(Math.Sin(dLon / 2), 2);
            return EarthRadiusKm * 2 * Math.Atan2(Math.Sqrt(a), Math.Sqrt(1 - a));
        }
    }

    public enum GeolocationAccuracy
    {
        Default,
        Lowest,
        Low,
        Medium,
        High,
        Best
    }

    public class GeolocationRequest
    {
        public GeolocationRequest(GeolocationAccuracy accuracy)
        {
            DesiredAccuracy = accuracy;
        }

        public GeolocationAccuracy DesiredAccuracy { get; set; }
    }

    public static class Geolocation
    {
        /// <summary>
        /// The device's latest fix, or null when none has been fed yet.
        /// </summary>
        public static Task<Location> GetLocationAsync(GeolocationRequest request) => GetLastKnownLocationAsync();

        public static Task<Location> GetLastKnownLocationAsync()
        {
            Android.Locations.Location fix = DeviceFeed.LastLocation;
            return Task.FromResult(fix == null ? null : new Location(fix.Latitude, fix.Longitude)
            {
                Altitude = fix.Altitude,
                Accuracy = fix.Accuracy,
                VerticalAccuracy = fix.VerticalAccuracyMeters,
                Speed = fix.Speed,
                Course = fix.Bearing,
                Timestamp = DateTimeOffset.FromUnixTimeMilliseconds(fix.Time)
            });
        }
    }

    public class Placemark
    {
        public string Thoroughfare { get; set; }
        public string FeatureName { get; set; }
        public string Locality { get; set; }
        public string PostalCode { get; set; }
        public string CountryName { get; set; }
        public string AdminArea { get; set; }
    }

    /// <summary>
    /// The device has no geocoder service, so no address is found for any position.
    /// </summary>
    public static class Geocoding
    {
        public static Task<IEnumerable<Placemark>> GetPlacemarksAsync(double latitude, double longitude) =>
            Task.FromResult(Enumerable.Empty<Placemark>());
    }

    public enum SensorSpeed
    {
        Default,
        UI,
        Game,
        Fastest
    }

    public static class Accelerometer
    {
        public static bool IsMonitoring { get; private set; }

        /// <summary>
        /// This stub ignores the sensor speed and never delivers readings, unlike
        /// Xamarin.Essentials, which registers a sensor listener; the two checks throw as the
        /// library does.
        /// </summary>
        public static void Start(SensorSpeed sensorSpeed)
        {
            if (!DeviceFeed.HasAccelerometer)
            {
                throw new FeatureNotSupportedException("This device has no accelerometer.");
            }
            if (IsMonitoring)
            {
                throw new InvalidOperationException("Accelerometer has already been started.");
            }
            IsMonitoring = true;
        }

        public static void Stop() => IsMonitoring = false;
    }
}
