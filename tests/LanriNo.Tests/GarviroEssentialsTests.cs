/*
 * Drives the device-facing Essentials API (motion detection, GPS tracking, microphone, push
 * registration and Bluetooth panic buttons) from the test side through DeviceFeed, which injects
 * sensor readings, locations, permissions and BLE peripherals and lets queued work settle through
 * WaitForIdle. Each test subscribes to the event it expects before starting the feature, feeds
 * input, then awaits the event with a five-second WaitAsync limit, so a missing event fails as a
 * timeout rather than hanging. Motion tests share NextMotionAsync and Feed, and several tests stop
 * the feature and restore shared static state (handlers, Behavior, denied permissions,
 * Console.Error) so later tests start clean.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Android;
using Android.App;
using Android.Content;
using Garviro.Essentials;
using Garviro.Essentials.Config;
using Garviro.Essentials.Constants;
using Garviro.Essentials.Enums;
using Garviro.Essentials.Events;
using Garviro.Essentials.Models;
using Plugin.Abstractions.Model;
using Xamarin.Essentials;
using Xunit;

namespace LanriNo.Tests
{
    public class GarviroEssentialsTests
    {
        /// <summary>
        /// Standard gravity in m/s²; readings written in g are multiplied by it before being fed,
        /// so 4 * G is a 4 g jolt.
        /// </summary>
        private const double G = 9.81;

        public GarviroEssentialsTests()
        {
            // xUnit builds a new instance per test, so every test gets its own empty data
            // directory, named with a fresh GUID, and no files persist between tests.
            DeviceFeed.DataDirectory = Path.Combine(Path.GetTempPath(), "lanrino-essentials-" + Guid.NewGuid().ToString("N"));
            // Gives Platform a current activity, which the app-closed tests finish to simulate the
            // app going away.
            Platform.Init(new Activity(), null);
        }

        [Fact]
        public async Task ManDownRaisesManDown()
        {
            // Subscribing before StartManDown means an event raised as soon as detection starts
            // cannot be missed.
            Task<MotionType> detected = NextMotionAsync();
            MotionDetection.StartManDown(TimeSpan.FromMilliseconds(300));
            DeviceFeed.WaitForIdle();

            // Ten readings 60 ms apart hold the phone still at 1 g on z for about 600 ms, twice
            // the 300 ms window passed to StartManDown, so NoMotion must be reported.
            Feed(10, 60, 0, 0, G);

            Assert.Equal(MotionType.NoMotion, await detected.WaitAsync(TimeSpan.FromSeconds(5)));
            MotionDetection.StopManDown();
            DeviceFeed.WaitForIdle();
        }

        /// <summary>
        /// The app is closed (its activity destroyed) once detection runs, as when the phone is in
        /// a pocket, or before it starts, as when Android restarts the service.
        /// </summary>
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public async Task ShakeWithTheAppClosedRaisesShakeForEmergency(bool closedBeforeTheStart)
        {
            Task<MotionType> detected = NextMotionAsync();
            // With true the activity is finished before detection starts; with false it is
            // finished after, through the ?. below, which skips the call when no activity is
            // current.
            if (closedBeforeTheStart)
            {
                Platform.CurrentActivity.Finish();
                DeviceFeed.WaitForIdle();
            }
            MotionDetection.StartShakeForEmergency();
            DeviceFeed.WaitForIdle();
            Platform.CurrentActivity?.Finish();
            DeviceFeed.WaitForIdle();

            // Five readings of 4 g along x, 400 ms apart, span about two seconds of shaking.
            Feed(5, 400, 4 * G, 0, 0);

            Assert.Equal(MotionType.ShakeToEmergency, await detected.WaitAsync(TimeSpan.FromSeconds(5)));
            MotionDetection.StopShakeForEmergency();
            DeviceFeed.WaitForIdle();
        }

        [Fact]
        public async Task FedFixReachesLocationReceived()
        {
            // The first fix completes the task; TrySetResult ignores any later fixes, so a second
            // callback cannot throw.
            var received = new TaskCompletionSource<GpsLocationData>();
            EventHandler<GpsLocationEventArgs> handler = (s, e) => received.TrySetResult(e.LocationData);
            GpsDevice.LocationReceived += handler;
            await GpsDevice.StartTrackingAsync(new GpsConfig { Id = "test", LocationRequestIntervalInMilliseconds = 1000, Priority = 100 });
            DeviceFeed.WaitForIdle();

            DeviceFeed.FeedLocation(47.3769, 8.5417);

            GpsLocationData fix = await received.Task.WaitAsync(TimeSpan.FromSeconds(5));
            GpsDevice.LocationReceived -= handler;
            GpsDevice.StopTracking();
            // Compared to four decimal places, so small float changes on the way through the
            // location pipeline are tolerated.
            Assert.Equal(47.3769, fix.Latitude, 4);
            Assert.Equal(8.5417, fix.Longitude, 4);
        }

        [Fact]
        public async Task StopTrackingBeforeTheServiceHasConnectedStopsIt()
        {
            var mainBusy = new ManualResetEventSlim();
            // Blocks the main thread, so anything the start posts there, such as the service
            // connecting, cannot run until mainBusy is set; start and stop thus both happen before
            // the connection.
            DeviceFeed.RunOnMainThread(mainBusy.Wait);
            try
            {
                await GpsDevice.StartTrackingAsync(new GpsConfig { Id = "early", LocationRequestIntervalInMilliseconds = 1000, Priority = 100 });
                GpsDevice.StopTracking();
            }
            finally
            {
                // Released in finally so the main thread is freed even if start throws; otherwise
                // it would stay blocked for every later test.
                mainBusy.Set();
            }
            DeviceFeed.WaitForIdle();

            Assert.False(GpsDevice.IsRunning());
        }

        /// <summary>
        /// Stopping ends the service, so the next start creates it anew, which reports the last
        /// known fix at once, and then delivers fixes again.
        /// </summary>
        [Fact]
        public async Task TrackingStartedAgainAfterAStopRunsANewService()
        {
            var config = new GpsConfig { Id = "again", LocationRequestIntervalInMilliseconds = 1000, Priority = 100 };
            await GpsDevice.StartTrackingAsync(config);
            DeviceFeed.WaitForIdle();
            // This fix goes to the first service while no handler is attached, so it can reach the
            // list only as the last known fix the second service reports.
            DeviceFeed.FeedLocation(46.948, 7.4474);
            GpsDevice.StopTracking();
            DeviceFeed.WaitForIdle();
            var latitudes = new List<double>();
            EventHandler<GpsLocationEventArgs> handler = (s, e) => latitudes.Add(e.LocationData.Latitude);
            GpsDevice.LocationReceived += handler;

            await GpsDevice.StartTrackingAsync(config);
            DeviceFeed.WaitForIdle();
            DeviceFeed.FeedLocation(46.95, 7.45);
            DeviceFeed.WaitForIdle();
            GpsDevice.LocationReceived -= handler;
            GpsDevice.StopTracking();

            // Exactly two entries, in order: the last known fix from the restart, then the newly
            // fed one.
            Assert.Equal(new[] { 46.948, 46.95 }, latitudes);
        }

        /// <summary>
        /// As the system restarts the sticky service after the location permission was withdrawn.
        /// </summary>
        [Fact]
        public void GpsServiceWithoutLocationPermissionStopsWithoutACrash()
        {
            // The service must not already run, or StartService would not create it and OnCreate
            // would not check permissions.
            Assert.False(GpsDevice.IsRunning());
            var errors = new StringWriter();
            TextWriter standardError = Console.Error;
            string[] location = { nameof(Permissions.LocationAlways), nameof(Permissions.LocationWhenInUse) };
            // Synchronized, because the service may write errors from another thread while the
            // test reads the buffer.
            Console.SetError(TextWriter.Synchronized(errors));
            DeviceFeed.DeniedPermissions.UnionWith(location);
            try
            {
                Assert.NotNull(Application.Context.StartService(new Intent("com.Garviro.Essentials.GPSBreadcrumbs")));
                // The service stops itself from OnCreate; the second wait lets that stop finish.
                DeviceFeed.WaitForIdle();
                DeviceFeed.WaitForIdle();
            }
            finally
            {
                // Permissions and the error stream are restored in finally so a failed assert here
                // cannot leave later tests without location access or with errors captured.
                DeviceFeed.DeniedPermissions.ExceptWith(location);
                Console.SetError(standardError);
            }

            // Any error output naming the service counts as a crash during its stop.
            Assert.DoesNotContain("LocationUpdatesService", errors.ToString());
        }

        /// <summary>
        /// The delay makes OnBreadcrumbAsync finish asynchronously, and each fix asks for a config
        /// with Id "next" and a 5000 ms interval in place of the "slow" default.
        /// </summary>
        private class SlowBehaviour : IGpsBehavior
        {
            public GpsConfig DefaultConfig { get; } = new GpsConfig { Id = "slow", LocationRequestIntervalInMilliseconds = 1000, Priority = 100 };

            public async Task<GpsConfig> OnBreadcrumbAsync(GpsLocationData locationData)
            {
                await Task.Delay(10);
                return new GpsConfig { Id = "next", LocationRequestIntervalInMilliseconds = 5000, Priority = 100 };
            }
        }

        [Fact]
        public async Task ConfigTheBehaviourReturnsForAFixIsApplied()
        {
            var changed = new TaskCompletionSource();
            EventHandler<GpsConfigChangedEventArgs> handler = (s, e) =>
            {
                // Other config changes, such as applying the "slow" default at start, are ignored;
                // only the config returned for a fix completes the task.
                if (e.NewConfig.Id == "next")
                {
                    changed.TrySetResult();
                }
            };
            GpsDevice.ConfigChanged += handler;
            GpsDevice.Behavior = new SlowBehaviour();
            try
            {
                await GpsDevice.StartTrackingAsync();
                DeviceFeed.WaitForIdle();
                DeviceFeed.FeedLocation(46.95, 7.45);
                await changed.Task.WaitAsync(TimeSpan.FromSeconds(5));
            }
            finally
            {
                GpsDevice.ConfigChanged -= handler;
                GpsDevice.StopTracking();
                // Reset so later tests track with the default behaviour again.
                GpsDevice.Behavior = null;
            }
        }

        [Fact]
        public async Task ASecondRecordingStartReleasesTheFirstRecorder()
        {
            // Reports is shared across tests, so only entries added after this count are compared.
            int before = DeviceFeed.Reports.Count;
            await Microphone.StartRecordingAsync(8000, AudioQuality.Low);
            await Microphone.StartRecordingAsync(8000, AudioQuality.Low);
            (await Microphone.StopRecordingAsync()).Dispose();

            // The released entry between the two recordings shows that the second start let go of
            // the first recorder before starting anew.
            Assert.Equal(new[] { "microphone: recording", "microphone: released", "microphone: recording", "microphone: stopped" },
                DeviceFeed.Reports.Skip(before).Where(r => r.StartsWith("microphone")));
        }

        [Fact]
        public async Task RegisterUserRegistersThePayloadTemplate()
        {
            PushNotifications.InitializeNotificationHub("lanrino", "Endpoint=sb://127.0.0.1/");
            DeviceFeed.WaitForIdle();

            IPushNotificationsTaskResult result = await PushNotifications.RegisterUserAsync(new List<string> { "essentials" }, new List<string> { "userstatus" });

            Assert.False(result.HasError);
            // Registrations is searched by the "essentials" tag, and Single fails if the call
            // registered no template or more than one with that tag.
            WindowsAzure.Messaging.TemplateRegistration template = WindowsAzure.Messaging.NotificationHub.Registrations
                .OfType<WindowsAzure.Messaging.TemplateRegistration>().Single(r => r.Tags.Contains("essentials"));
            Assert.Equal("{\"data\":{\"content-available\":1, \"userstatus\":\"$(userstatus)\"}}", template.BodyTemplate);
        }

        [Fact]
        public async Task PanicButtonClickAndLongPressRaiseCheckinAndEmergency()
        {
            // A GUID in the name keeps peripherals added by other tests from matching this test's
            // filters.
            BlePeripheral button = DeviceFeed.AddBlePeripheral("V.ALRT " + Guid.NewGuid().ToString("N"));
            // The button starts idle (0) and the battery at 80, which found.BatteryLevel must
            // report once connected.
            button.SetValue(VALRTConstants.ButtonService, VALRTConstants.ButtonCharacteristic, 0);
            button.SetValue(VALRTConstants.BatteryService, VALRTConstants.BatteryLevelCharacteristic, 80);
            await BluetoothDevices.StartBackgroundThreadAsync();
            DeviceFeed.WaitForIdle();
            var discovered = new TaskCompletionSource<BluetoothDeviceMetadata>();
            BluetoothDevices.DeviceDiscovered += (s, e) =>
            {
                if (e.Device.Id == button.Id)
                {
                    discovered.TrySetResult(e.Device);
                }
            };
            var actions = new List<ActionType>();
            BluetoothDevices.ActionDiscovered += (s, e) =>
            {
                if (e.DeviceName == button.Name)
                {
                    actions.Add(e.ActionName);
                }
            };

            Task scan = BluetoothDevices.StartScanningAsync();
            BluetoothDeviceMetadata found = await discovered.Task.WaitAsync(TimeSpan.FromSeconds(5));
            await BluetoothDevices.StopScanningAsync();
            // StartScanningAsync completes only after StopScanningAsync, so the scan task is
            // awaited after the stop.
            await scan;
            await BluetoothDevices.ConnectBLDeviceAsync(found);
            // Click then LongPress are written in that order, and the asserted list expects them
            // in the same order.
            button.SetValue(VALRTConstants.ButtonService, VALRTConstants.ButtonCharacteristic, VALRTConstants.Click);
            button.SetValue(VALRTConstants.ButtonService, VALRTConstants.ButtonCharacteristic, VALRTConstants.LongPress);

            Assert.Equal(80, found.BatteryLevel);
            Assert.Equal(new[] { ActionType.Click, ActionType.LongPress }, actions);
        }

        /// <summary>
        /// Before the fall and lying still after it, in g: from upright to upside down; from tilted
        /// back to flat on the face (no heading in the x-y plane); and from upright to the back,
        /// turned a little (the heading passes ±180°).
        /// </summary>
        [Theory]
        [InlineData(0, 1, 0, 0, -1, 0.5 / G)]
        [InlineData(0, 0.7, 0.7, 0, 0, -1)]
        [InlineData(0, 1, 0, -0.05, -1, 0.3)]
        public async Task FallThenLyingStillRaisesFallDetection(double x, double y, double z, double xLying, double yLying, double zLying)
        {
            Task<MotionType> detected = NextMotionAsync();
            MotionDetection.StartFallDetection(0.05, 120);
            DeviceFeed.WaitForIdle();

            Feed(15, 50, x * G, y * G, z * G);
            Feed(3, 50, 0, 0.2, 0);
            Feed(1, 50, 0, -4 * G, 2 * G);
            Feed(40, 100, xLying * G, yLying * G, zLying * G);

            Assert.Equal(MotionType.FallAndImpact, await detected.WaitAsync(TimeSpan.FromSeconds(5)));
            MotionDetection.StopFallDetection();
            DeviceFeed.WaitForIdle();
        }

        [Fact]
        public async Task PanicButtonsAreDiscoveredAfterTheBackgroundThreadRestarts()
        {
            BlePeripheral button = DeviceFeed.AddBlePeripheral("V.ALRT " + Guid.NewGuid().ToString("N"));
            await BluetoothDevices.StartBackgroundThreadAsync();
            DeviceFeed.WaitForIdle();
            // The stop and restart each settle before scanning, so discovery must work on the
            // restarted background thread, not on the first one.
            await BluetoothDevices.StopBackgroundThreadAsync();
            DeviceFeed.WaitForIdle();
            await BluetoothDevices.StartBackgroundThreadAsync();
            DeviceFeed.WaitForIdle();
            var discovered = new TaskCompletionSource<BluetoothDeviceMetadata>();
            EventHandler<BluetoothEventArgs> handler = (s, e) =>
            {
                if (e.Device.Id == button.Id)
                {
                    discovered.TrySetResult(e.Device);
                }
            };
            BluetoothDevices.DeviceDiscovered += handler;

            Task scan = BluetoothDevices.StartScanningAsync();
            BluetoothDeviceMetadata found = await discovered.Task.WaitAsync(TimeSpan.FromSeconds(5));
            BluetoothDevices.DeviceDiscovered -= handler;
            await BluetoothDevices.StopScanningAsync();
            await scan;

            // The device raised by DeviceDiscovered must also be kept in DiscoveredDevices.
            Assert.Contains(found, BluetoothDevices.DiscoveredDevices);
        }

        [Fact]
        public async Task PanicButtonCallsWithTheBackgroundThreadStoppedReturnAndRaiseAnError()
        {
            await BluetoothDevices.StartBackgroundThreadAsync();
            DeviceFeed.WaitForIdle();
            await BluetoothDevices.StopBackgroundThreadAsync();
            DeviceFeed.WaitForIdle();
            int raised = 0;
            EventHandler<Garviro.Essentials.Events.ErrorEventArgs> handler = (s, e) => raised++;
            BluetoothDevices.ErrorOccurred += handler;

            // Both calls return results instead of throwing, and each raises ErrorOccurred once,
            // hence a count of two.
            IBluetoothTaskResult scan = await BluetoothDevices.StartScanningAsync();
            IBluetoothTaskResult connect = await BluetoothDevices.ConnectBLDeviceAsync(new BluetoothDeviceMetadata(Guid.NewGuid(), "V.ALRT", typeof(VALRT)));
            BluetoothDevices.ErrorOccurred -= handler;

            Assert.True(scan.HasError);
            Assert.True(connect.HasError);
            Assert.Equal(2, raised);
        }

        /// <summary>
        /// Two saved buttons out of range, both advertising the same name.
        /// </summary>
        [Fact]
        public async Task ForgettingAPanicButtonDropsThatButtonOnly()
        {
            await BluetoothDevices.StartBackgroundThreadAsync();
            DeviceFeed.WaitForIdle();
            // Same name, different ids: dropping the second must match by id, since a match by
            // name would also drop the first.
            var first = new BluetoothDeviceMetadata(Guid.NewGuid(), "V.ALRT", typeof(VALRT));
            var second = new BluetoothDeviceMetadata(Guid.NewGuid(), "V.ALRT", typeof(VALRT));
            await BluetoothDevices.ConnectBLDeviceAsync(first);
            await BluetoothDevices.ConnectBLDeviceAsync(second);

            await BluetoothDevices.DisconnectBLDeviceAsync(second);

            Assert.Contains(first, BluetoothDevices.KnownDevices);
            Assert.DoesNotContain(second, BluetoothDevices.KnownDevices);
        }

        private static Task<MotionType> NextMotionAsync()
        {
            // The handler is first set to null so the lambda can refer to itself and unsubscribe
            // after the first motion, leaving only that one reported and no handler behind.
            var detected = new TaskCompletionSource<MotionType>();
            EventHandler<MotionEventArgs> handler = null;
            handler = (s, e) =>
            {
                MotionDetection.MotionEventDetected -= handler;
                detected.TrySetResult(e.Motion);
            };
            MotionDetection.MotionEventDetected += handler;
            return detected.Task;
        }

        /// <summary>
        /// Feeds the same accelerometer reading (m/s²) count times, pausing between readings.
        /// </summary>
        private static void Feed(int count, int pauseMilliseconds, double x, double y, double z)
        {
            // Thread.Sleep blocks the test thread, so readings are spaced in real time; a count of
            // 0 feeds nothing.
            for (int i = 0; i < count; i++)
            {
                DeviceFeed.FeedAccelerometer(x, y, z);
                Thread.Sleep(pauseMilliseconds);
            }
        }
    }
}
