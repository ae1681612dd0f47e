using Android.Content;
using Android.Util;
using System;
using System.Linq;
using System.Threading.Tasks;
using Garviro.Essentials.Config;
using Garviro.Essentials.Events;
using Garviro.Essentials.Gps.PlatformSpecificAndroid;
using Xamarin.Essentials;

namespace Garviro.Essentials
{
    /// <summary>
    /// This is a static class that provides every thing needed to get access to GPS information.
    /// 
    /// **Setting Up**
    /// 
    /// You don't need to intialize anything with this static instance. The static member simply waits for you to 
    /// request for the GPS to start running with either the default configuration of the behavior or a custom one. 
    /// There is two ways to do so:
    /// 
    /// (1) You set `GpsDevice.Behavior` and call `GpsDevice.StartTrackingAsync();`
    ///     
    ///     The default config of the behavior is then used.
    ///    
    /// (2) You call `GpsDevice.StartTrackingAsync(someConfigToUse);`
    /// 
    /// 
    /// **Using it**
    /// 
    /// All GPS updates are raised by GpsDevice instead of the bound service instance.
    /// 
    /// Locations that are updated through GpsDevice present some extra information such as distance from the first 
    /// location and distance from the previous location.
    /// 
    /// ```
    /// GpsDevice.LocationReceived += GpsLocationReceived;
    /// private void GpsLocationReceived(object sender, GpsLocationEventArgs e)
    /// {
    ///     Console.WriteLine("Just updated!");
    /// }
    /// ```
    ///
    /// 
    /// **Un-subscribing**
    /// Don't forget to remove all the event handlers you added when you are done with this
    /// static instance:
    /// 
    /// Example:
    /// ```
    /// GpsDevice.StopTracking();
    /// GpsDevice.LocationReceived -= GpsLocationReceived; // Removes my local event handler
    /// ```
    /// 
    /// </summary>
    public static class GpsDevice
    {
        /// <summary>
        /// Holds the last config handed to StartTrackingPlatformAsync, which the ServiceConnected
        /// handler sends to the service.
        /// </summary>
        private static IGpsBehavior s_behaviour;
        private static GpsConfig s_config = null;
        private static LocationUpdatesServiceConnection s_locationUpdateServiceConnection = null;


        /// <summary>
        /// Raised whenever the location is updated
        /// </summary>
        public static event System.EventHandler<GpsLocationEventArgs> LocationReceived;
        /// <summary>
        /// Raised before the config is changed
        /// </summary>
        public static event System.EventHandler<GpsConfigChangingEventArgs> ConfigChanging;
        /// <summary>
        /// Raised right after the config is changed
        /// </summary>
        public static event System.EventHandler<GpsConfigChangedEventArgs> ConfigChanged;
        /// <summary>
        /// First Location
        /// 
        /// This is the first location received from GPS. This object stays alive until the static settings are killed 
        /// either due to app being killed or something else. Important since can be used to measure distance from 
        /// start of journey (where you first received a non-null location)
        /// </summary>
        public static Location FirstLocation { get; internal set; } = null;

        /// <summary>
        /// The last known location, used for internal purposes when setting `GpsLocationEventArgs` in the 
        /// LocationReceived event handlers such as `GpsLocationData.DistanceFromPreviousLocation`
        /// </summary>
        public static Location LastKnownLocation { get; internal set; } = null;
        /// <summary>
        /// While tracking, a non-null behaviour switches to its default config. The switch is
        /// posted to the main thread, so the setter returns before it happens. Setting null, or
        /// setting while stopped, only stores the value.
        /// </summary>
        public static IGpsBehavior Behavior 
        { 
            get => s_behaviour; 
            set 
            { 
                s_behaviour = value;
                if(IsRunningPlatform())
                {
                    if (s_behaviour != null)
                    { 
                        MainThread.BeginInvokeOnMainThread(async () => await UpdateConfigAsync(s_behaviour.DefaultConfig));
                    }
                }
            }
        }

        public static bool IsRunning() => IsRunningPlatform();

        public static async Task StartTrackingAsync(GpsConfig config = null)
        {
            // Precedence: an explicit config first, then the behaviour's default. With neither, it
            // throws before anything starts.
            config ??= Behavior?.DefaultConfig ?? throw new InvalidOperationException("Must provide a config or set the behavior");

            // If already running, the change goes through UpdateConfigAsync and can be cancelled.
            // A fresh start raises no ConfigChanging, only ConfigChanged with a null old config.
            if (IsRunningPlatform())
            {
                await UpdateConfigAsync(config);
            }
            else
            {
                await StartTrackingPlatformAsync(config);
                ConfigChanged?.Invoke(null, new GpsConfigChangedEventArgs(config, null));
            }
        }

        public static async Task UpdateConfigAsync(GpsConfig config)
        {
            if (config == null || config.Id == null) throw new System.ArgumentNullException(nameof(config));
            // A config with the same Id as the current one is ignored, even if its other fields
            // differ.
            if (!config.Id.Equals(s_config?.Id))
            {
                GpsConfigChangingEventArgs changeEvent = new GpsConfigChangingEventArgs(s_config, config);
                // Handlers may set CancelChange or swap NewConfig before it is applied.
                ConfigChanging?.Invoke(null, changeEvent);
                if (!changeEvent.CancelChange)
                {
                    // Checked again because a ConfigChanging handler may have replaced the config
                    // with null.
                    if (changeEvent.NewConfig == null) throw new System.InvalidOperationException("GPS config cannot be null");
                    var oldConfig = s_config;
                    // This restarts the service only while tracking. When stopped, the config is
                    // only stored.
                    await UpdateConfigPlatformAsync(changeEvent.NewConfig);
                    ConfigChanged?.Invoke(null, new GpsConfigChangedEventArgs(s_config, oldConfig));
                }
            }
        }

        public static void StopTracking()
        {
            // Does nothing when tracking has not started.
            if (IsRunning())
                StopTrackingPlatform();
        }

        /// <summary>
        /// This is the core. When the bound service gets a new location update, this method gets called for us to then distribute it through
        /// the LocationReceived event.
        /// </summary>
        internal static void OnLocationReceived(GpsLocationData locationData)
        {

            // Set the firstLocation variable
            if (FirstLocation == null)
                FirstLocation = new Location(locationData.Latitude, locationData.Longitude);

            // Grab data for location update event
            GpsDistanceInfo gpsDistanceInfo = null;
            // On the first fix there is no previous location, so DistanceFromPreviousLocation
            // stays null. DistanceFromFirstLocation is taken from the fix itself.
            if (LastKnownLocation != null)
                gpsDistanceInfo = new GpsDistanceInfo(LastKnownLocation, new Location(locationData.Latitude, locationData.Longitude));

            GpsLocationEventArgs args = new GpsLocationEventArgs(
                new GpsLocationData(locationData)
                {
                    DistanceFromFirstLocation = new GpsDistanceInfo(FirstLocation,
                        new Location(locationData.Latitude, locationData.Longitude)),
                    DistanceFromPreviousLocation = gpsDistanceInfo,
                });

            // Update static member
            LastKnownLocation = new Location(locationData.Latitude, locationData.Longitude);

            GpsConfig useConfig = null;
            Task<GpsConfig> behaviourConfig = null;
            if (s_behaviour != null)
            {
                // We want to send off the location *now* in parallel.
                behaviourConfig = MainThread.InvokeOnMainThreadAsync(() => s_behaviour.OnBreadcrumbAsync(args.LocationData));
            }

            // Send out the LocationReceived event so applications can have access 
            // to the latest update
            LocationReceived?.Invoke(null, args);
            // A NewConfig set by a LocationReceived handler wins over the behaviour's config.
            if (args.NewConfig != null)
            {
                useConfig = args.NewConfig;
            }

            // Update our config, if required, once the behaviour has returned its config.
            // Posted to the main thread; a config with the current Id is dropped by
            // UpdateConfigAsync.
            MainThread.BeginInvokeOnMainThread(async () =>
            {
                useConfig ??= behaviourConfig == null ? null : await behaviourConfig;
                if (useConfig != null)
                {
                    await UpdateConfigAsync(useConfig);
                }
            });
        }

        #region Platform-specific
        /// <summary>
        /// Running only means a connection object exists, not that location updates have begun.
        /// </summary>
        private static bool IsRunningPlatform()
        {
            return s_locationUpdateServiceConnection != null;
        }

        private static Task StartTrackingPlatformAsync(GpsConfig config)
        {
            // Stored before binding because the ServiceConnected handler reads s_config to request
            // updates.
            s_config = config;
            if (s_locationUpdateServiceConnection == null)
            {
                // Initialize the service connection
                s_locationUpdateServiceConnection = new LocationUpdatesServiceConnection();
                s_locationUpdateServiceConnection.ServiceConnected += LocationUpdateServiceConnection_ServiceConnected;
                s_locationUpdateServiceConnection.ServiceDisconnected += LocationUpdateServiceConnection_ServiceDisconnected;

                // Start the right service!
                Platform.AppContext.StartService(new Intent(Platform.AppContext, typeof(LocationUpdatesService)));
                // The service is started as well as bound, so it is not tied to the binding alone.
                // Bound on the app context, where StopTrackingPlatform unbinds it.
                Platform.AppContext.BindService(new Intent(Platform.AppContext, typeof(LocationUpdatesService)),
                                          s_locationUpdateServiceConnection,
                                          Bind.AutoCreate);
            }

            return Task.CompletedTask;
        }

        private static Task UpdateConfigPlatformAsync(GpsConfig config)
        {
            if (IsRunningPlatform())
            {
                StopTrackingPlatform();
                // A config change fully stops and unbinds the service, then starts it again with
                // the new config.
                return StartTrackingPlatformAsync(config);
            }
            s_config = config;
            return Task.CompletedTask;
        }

        private static void StopTrackingPlatform()
        {
            s_locationUpdateServiceConnection.ServiceConnected -= LocationUpdateServiceConnection_ServiceConnected;
            s_locationUpdateServiceConnection.ServiceDisconnected -= LocationUpdateServiceConnection_ServiceDisconnected;
            // Before the service has connected, no updates have been requested yet.
            s_locationUpdateServiceConnection.Binder?.LocationService.RemoveLocationUpdates();

            if (s_locationUpdateServiceConnection != null)
            {
                Platform.AppContext.StopService(new Intent(Platform.AppContext, typeof(LocationUpdatesService)));
                s_locationUpdateServiceConnection?.Binder?.LocationService?.StopSelf();
                Platform.AppContext.UnbindService(s_locationUpdateServiceConnection);
            }
            // Clearing the field is what marks tracking as stopped for IsRunningPlatform.
            s_locationUpdateServiceConnection = null;
        }
        #endregion

        #region Platform Event Handlers
        private static void LocationUpdateServiceConnection_ServiceConnected(object sender, EventArgs e)
        {
            // Location updates start only here, using whatever s_config holds when the connection
            // completes.
            s_locationUpdateServiceConnection?.Binder?.LocationService?.RequestLocationUpdates(s_config);
        }

        private static void LocationUpdateServiceConnection_ServiceDisconnected(object sender, EventArgs e)
        {
            // The Service was disconnected! This is unexpected and this code only handles it lightly.
            Log.Error("GpsDevice", "LocationUpdatesServiceConnection unexpectedly disconnected.");
        }
        #endregion
    }

}
