// The stand-in device's outside world: what its sensors, radios and network see, fed by the host
// or a test, and what the device did (notifications, vibration, opened pages, calls), reported
// back. Not part of any real API; the other stand-ins read from it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Android.Content;
using Android.OS;

namespace Android
{
    public static class DeviceFeed
    {
        private static readonly List<string> s_reports = new List<string>();
        private static readonly List<BlePeripheral> s_peripherals = new List<BlePeripheral>();
        private static bool s_online = true;
        private static bool s_bluetoothOn = true;

        /// <summary>
        /// Where the app's files and preferences live: LANRINO_DATA if set, else ./data.
        /// </summary>
        public static string DataDirectory { get; set; } =
            Environment.GetEnvironmentVariable("LANRINO_DATA") ?? Path.Combine(Environment.CurrentDirectory, "data");

        public static string PackageName { get; set; } = "com.garviro.lanrino";

        public static double BatteryLevel { get; set; } = 1.0;

        public static bool HasAccelerometer { get; set; } = true;

        /// <summary>
        /// Names of permissions the user refused (e.g. "Microphone", "LocationAlways"); every other
        /// permission is granted.
        /// </summary>
        public static ISet<string> DeniedPermissions { get; } = new HashSet<string>();

        public static byte[] MicrophoneInput { get; set; }

        public static Android.Locations.Location LastLocation { get; private set; }

        public static event Action<Android.Locations.Location> LocationFed;

        /// <summary>
        /// x, y, z in m/s², as an Android accelerometer reports them.
        /// </summary>
        public static event Action<double, double, double> AccelerometerFed;

        public static event Action<bool> OnlineChanged;

        public static event Action<bool> BluetoothChanged;

        public static event Action<BlePeripheral> BlePeripheralAdded;

        public static IReadOnlyList<string> Reports
        {
            get
            {
                lock (s_reports)
                {
                    return s_reports.ToList();
                }
            }
        }

        public static bool Online
        {
            get => s_online;
            set
            {
                if (s_online != value)
                {
                    s_online = value;
                    OnlineChanged?.Invoke(value);
                }
            }
        }

        public static bool BluetoothOn
        {
            get => s_bluetoothOn;
            set
            {
                if (s_bluetoothOn != value)
                {
                    s_bluetoothOn = value;
                    BluetoothChanged?.Invoke(value);
                }
            }
        }

        public static IReadOnlyList<BlePeripheral> BlePeripherals
        {
            get
            {
                lock (s_peripherals)
                {
                    return s_peripherals.ToList();
                }
            }
        }

        public static void Report(string kind, string text)
        {
            string line = $"{kind}: {text}";
            lock (s_reports)
            {
                s_reports.Add(line);
            }
            Console.WriteLine($"[device] {line}");
        }

        public static void FeedLocation(double latitude, double longitude, float accuracy = 5, double altitude = 0)
        {
            var fix = new Android.Locations.Location("fused")
            {
                Latitude = latitude,
                Longitude = longitude,
                Accuracy = accuracy,
                VerticalAccuracyMeters = accuracy,
                Altitude = altitude,
                Time = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds()
            };
            LastLocation = fix;
            LocationFed?.Invoke(fix);
        }

        public static void FeedAccelerometer(double x, double y, double z) => AccelerometerFed?.Invoke(x, y, z);

        /// <summary>
        /// A peripheral comes into radio range. Its id follows from its name, so the same button
        /// has the same id after a restart.
        /// </summary>
        public static BlePeripheral AddBlePeripheral(string name)
        {
            var peripheral = new BlePeripheral(new Guid(MD5.HashData(Encoding.UTF8.GetBytes(name))), name);
            lock (s_peripherals)
            {
                s_peripherals.Add(peripheral);
            }
            BlePeripheralAdded?.Invoke(peripheral);
            return peripheral;
        }

        public static BlePeripheral FindBlePeripheral(string name) => BlePeripherals.FirstOrDefault(p => p.Name == name);

        /// <summary>
        /// A push message as Firebase delivers it: to the app's service declared for
        /// com.google.firebase.MESSAGING_EVENT.
        /// </summary>
        public static void FeedPush(IDictionary<string, string> data)
        {
            var intent = new Intent(Firebase.Messaging.FirebaseMessagingService.MessagingEvent);
            foreach (KeyValuePair<string, string> item in data)
            {
                intent.PutExtra(item.Key, item.Value);
            }
            Android.App.Application.Context.StartService(intent);
        }

        public static void FeedPushToken(string token)
        {
            var intent = new Intent(Firebase.Messaging.FirebaseMessagingService.MessagingEvent);
            intent.PutExtra(Firebase.Messaging.FirebaseMessagingService.TokenExtra, token);
            Android.App.Application.Context.StartService(intent);
        }

        public static void RunOnMainThread(Action action) => Looper.MainLooper.Post(action);

        /// <summary>
        /// Returns once the main thread has run everything posted to it, including what that work
        /// posted in turn.
        /// </summary>
        public static void WaitForIdle(int timeoutMilliseconds = 5000)
        {
            do
            {
                using var done = new ManualResetEventSlim();
                Looper.MainLooper.Post(done.Set);
                if (!done.Wait(timeoutMilliseconds))
                {
                    throw new TimeoutException("The main thread is busy.");
                }
            }
            while (Looper.MainLooper.Pending > 0);
        }
    }

    /// <summary>
    /// A Bluetooth LE peripheral in radio range: characteristic values by service and
    /// characteristic id; setting one from the feed notifies the connected central.
    /// </summary>
    public class BlePeripheral
    {
        private readonly Dictionary<(Guid, Guid), byte[]> _values = new Dictionary<(Guid, Guid), byte[]>();

        internal BlePeripheral(Guid id, string name)
        {
            Id = id;
            Name = name;
        }

        public Guid Id { get; }

        public string Name { get; }

        public bool InRange { get; set; } = true;

        public bool Connected { get; set; }

        public event Action<Guid, Guid, byte[]> ValueChanged;

        public event Action<BlePeripheral> ConnectionLost;

        public bool HasService(Guid service)
        {
            lock (_values)
            {
                return _values.Keys.Any(k => k.Item1 == service);
            }
        }

        public bool HasCharacteristic(Guid service, Guid characteristic)
        {
            lock (_values)
            {
                return _values.ContainsKey((service, characteristic));
            }
        }

        public byte[] Read(Guid service, Guid characteristic)
        {
            lock (_values)
            {
                return _values.TryGetValue((service, characteristic), out byte[] value) ? value : null;
            }
        }

        /// <summary>
        /// A write from the central: stored, not notified back.
        /// </summary>
        public void Write(Guid service, Guid characteristic, byte[] value)
        {
            lock (_values)
            {
                _values[(service, characteristic)] = value;
            }
        }

        /// <summary>
        /// The peripheral changes a value (a button press, a battery reading) and notifies.
        /// </summary>
        public void SetValue(Guid service, Guid characteristic, params byte[] value)
        {
            Write(service, characteristic, value);
            if (Connected)
            {
                ValueChanged?.Invoke(service, characteristic, value);
            }
        }

        /// <summary>
        /// The peripheral goes out of range; a connected central loses it.
        /// </summary>
        public void Leave()
        {
            InRange = false;
            if (Connected)
            {
                Connected = false;
                ConnectionLost?.Invoke(this);
            }
        }
    }
}
