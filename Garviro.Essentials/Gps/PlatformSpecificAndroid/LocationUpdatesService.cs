/*
 * Runs an Android service that reads device location through the fused location provider and
 * passes each fix to GpsDevice as GpsLocationData. OnCreate stops the service at once when no
 * location permission is granted. Otherwise it sets up the client and callback, asks for the last
 * known location and starts a handler thread. Bound clients reach the instance through the binder
 * from OnBind, call RequestLocationUpdates with a GpsConfig, and call RemoveLocationUpdates to end
 * updates and stop the service. OnStartCommand moves the service into the foreground with a
 * notification, and OnDestroy unregisters the callback and quits the handler's looper.
 */
using System;
using Android.App;
using Android.Content;
using Android.Gms.Location;
using Android.Gms.Tasks;
using Android.Locations;
using Android.OS;
using Android.Runtime;
using Android.Util;
using AndroidX.Core.App;
using Garviro.Essentials.Config;
using Garviro.Essentials.Events;
using Xamarin.Essentials;
using static Xamarin.Essentials.Permissions;
using Location = Android.Locations.Location;

namespace Garviro.Essentials.Gps.PlatformSpecificAndroid
{
    /// <summary>
    /// Exported = false keeps other apps from starting or binding the service, and Register fixes
    /// its Java name to LOCATION_PACKAGE, the same string its intent filter action uses.
    /// </summary>
    [Service(Exported = false, Enabled = true)]
    [IntentFilter(new[] { LOCATION_PACKAGE })]
    [Register(LOCATION_PACKAGE)]
    internal class LocationUpdatesService : Service
    {
        // Package and channel names used for the foreground service notification
        const string LOCATION_PACKAGE = "com.Garviro.Essentials.GPSBreadcrumbs";
        const string CHANNEL_ID = "gpsbreadcrumbs_channel_01";
        const string GPSBREADCRUMBS_CHANNEL_NAME = "GPSBreadcrumbs Notification Channel";
        const string ICON_NAME = "ic_stat_icon";
        const string DRAWABLE_FOLDER_NAME = "drawable";
        const string GPSBREADCRUMBS_NAME = "Location";
        const string ARE_RUNNING_TEXT = "The location service is running.";

        // Serves as the log tag and as the name of the handler thread started in OnCreate.
        public const string Tag = "GPSBreadcrumbsService";

        public const string ActionBroadcast = LOCATION_PACKAGE + ".broadcast";

        public const string ExtraLocation = LOCATION_PACKAGE + ".location";
        public const string ExtraStartedFromNotification = LOCATION_PACKAGE + ".started_from_notification";

        LocationRequest _locationRequest;
        FusedLocationProviderClient _fusedLocationClient;
        // The same callback instance is passed to both the request and the remove calls, which is
        // how the provider matches a removal to its request.
        LocationCallback _locationCallback;

        /// <summary>
        /// Handle on the background thread in which the service will run
        /// </summary>
        Handler _serviceHandler;

        /// <summary>
        /// The Binder is the connection mechanism through which the foreground 
        /// service will communicate to the main app.
        /// </summary>
        readonly IBinder _binder;

        /// <summary>
        /// The most recent location update is saved to this property.
        /// </summary>
        public Location Location
        {
            get;
            set;
        }

        public LocationUpdatesService()
        {
            // The binder is created once here, so OnBind hands every client the same object, which
            // wraps this instance.
            _binder = new LocationUpdatesBinder(this);
        }

        public override void OnCreate()
        {
            // Without Always or WhenInUse permission the service stops itself and skips all setup.
            if (!GetLocationPermissionIsGranted())
            {
                StopForeground(true);
                StopSelf();
                return;
            }
            _fusedLocationClient = Android.Gms.Location.LocationServices.GetFusedLocationProviderClient(this);
            _locationCallback = new LocationCallbackImpl()
            {
                Service = this
            };
            // Asks for the last known location right away, so a fix may arrive before any client
            // calls RequestLocationUpdates.
            RegisterLocationListener();

            // The looper thread is named after Tag; OnDestroy clears this handler's pending
            // callbacks and messages and quits its looper.
            var handlerThread = new HandlerThread(Tag);
            handlerThread.Start();
            _serviceHandler = new Handler(handlerThread.Looper);
        }

        public override StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
        {
            // The service enters the foreground only when permission is granted, and Sticky asks
            // the system to recreate the service if its process is killed.
            if (GetLocationPermissionIsGranted())
            {
                Notification notification = GetForegroundServiceNotification();
                StartForeground(64, notification);
            }
            return StartCommandResult.Sticky;
        }

        public override IBinder OnBind(Intent intent)
        {
            return _binder;
        }

        public override void OnDestroy()
        {
            // Both stay null when OnCreate stopped the service for lack of permission.
            _fusedLocationClient?.RemoveLocationUpdates(_locationCallback);
            _serviceHandler?.RemoveCallbacksAndMessages(null);
            _serviceHandler?.Looper.Quit();
        }

        #region Client API

        /// <summary>
        /// Makes a request for location updates. 
        /// </summary>
        public void RequestLocationUpdates(GpsConfig config)
        {
            // _locationRequest is assigned before the provider call, so even a request that fails
            // with SecurityException blocks later requests until RemoveLocationUpdates runs.
            if (_locationRequest != null)
            {
                throw new InvalidOperationException("Must call RemoveLocationUpdates before requesting location updates.");
            }

            try
            {
                CreateLocationRequest(config);
                // Looper.MyLooper() is the calling thread's looper, so callbacks are delivered
                // there and not on _serviceHandler's thread.
                _fusedLocationClient.RequestLocationUpdates(_locationRequest, _locationCallback, Looper.MyLooper());
            }
            catch (Java.Lang.SecurityException exception)
            {
                Log.Error(Tag, "Could not request location updates. " + exception.Message);
            }
        }


        /// <summary>
        /// Removes location updates.
        /// </summary>
        public void RemoveLocationUpdates()
        {
            Log.Info(Tag, "Removing location updates.");
            try
            {
                // Removing updates also stops the service, and _locationRequest is cleared last.
                // If an earlier step throws SecurityException, the field stays set and a new
                // request is still refused.
                _fusedLocationClient.RemoveLocationUpdates(_locationCallback);
                StopForeground(true);
                StopSelf();
                _locationRequest = null;
            }
            catch (Java.Lang.SecurityException exception)
            {
                Log.Error(Tag, "Could not remove location updates. " + exception.Message);
            }
        }
        #endregion
        #region LocationListener methods

        /// <summary>
        /// Attempts to register a listener that returns the last known location.
        /// </summary>
        void RegisterLocationListener()
        {
            try
            {
                // LastLocation is a task whose listener is attached rather than awaited, so
                // OnCreate returns without waiting for the result.
                _fusedLocationClient.LastLocation
                         .AddOnCompleteListener(new GetLastLocationOnCompleteListener { Service = this });
            }
            catch (Java.Lang.SecurityException exception)
            {
                Log.Error(Tag, "Could not register location listener. " + exception.Message);
            }
        }

        // Keeps the fix in Location and converts it into GpsLocationData for
        // GpsDevice.OnLocationReceived, with vertical accuracy null on devices below Android 8.0
        // (API 26).
        public void OnNewLocation(Location locationData)
        {
            Log.Info(Tag, $"New location: {locationData}");

            Location = locationData;

            var verticalAccuracy = GetVerticalAccuracy(locationData);

            GpsDevice.OnLocationReceived(new GpsLocationData(
                    locationData.Latitude,
                    locationData.Longitude,
                    ConvertToDateTime(locationData.Time),
                    locationData.Altitude,
                    locationData.Accuracy,
                    verticalAccuracy != null ? (double)verticalAccuracy : (double?)null,
                    locationData.Speed,
                    locationData.Bearing
                )
            );
        }

        private float? GetVerticalAccuracy(Location locationData)
        {
            if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
                return locationData.VerticalAccuracyMeters;
            return null;
        }

        #endregion
        // Interval, priority and smallest displacement come straight from the config. The
        // displacement is converted to float (10.0 becomes 10f), and fixes that move less than
        // that distance from the previous one are not reported.
        private void CreateLocationRequest(GpsConfig config)
        {
            _locationRequest = LocationRequest.Create();
            _locationRequest.SetInterval(config.LocationRequestIntervalInMilliseconds);
            _locationRequest.SetPriority(config.Priority);
            _locationRequest.SetSmallestDisplacement(Convert.ToSingle(config.MinimumHorizontalDistanceInMeters));
        }

        // Location.Time is milliseconds since the Unix epoch. For example, 86,400,000 becomes
        // 86,400 seconds, which is 2 January 1970 00:00 UTC, and the result is then given in the
        // device's local time zone.
        private DateTime ConvertToDateTime(long locationTimestamp)
        {
            double time = locationTimestamp / 1000;
            var date = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            date = date.AddSeconds(time);
            return date.ToLocalTime();
        }

        private bool GetLocationPermissionIsGranted()
        {
            // Checking a permission's status completes at once, so it is read here before
            // returning; either Always or WhenInUse counts as granted.
            var locationPermissionAlways = Permissions.CheckStatusAsync<LocationAlways>().GetAwaiter().GetResult();
            var locationPermissionWhenInUse = Permissions.CheckStatusAsync<LocationWhenInUse>().GetAwaiter().GetResult();
            return locationPermissionWhenInUse == PermissionStatus.Granted || locationPermissionAlways == PermissionStatus.Granted;
        }

        /// <summary>
        /// Gets the notification that will be used to start the location service as a foreground service.
        /// </summary>
        private Notification GetForegroundServiceNotification()
        {
            Notification notification;
            // From Android 8.0 a notification must name a channel, so this branch builds with
            // CHANNEL_ID and registers that channel at Low importance, while older versions use
            // the builder without a channel.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
            {
                notification = new NotificationCompat.Builder(this, CHANNEL_ID)
                    .SetContentTitle(GPSBREADCRUMBS_NAME)
                    .SetContentText(ARE_RUNNING_TEXT)
                    .SetOngoing(true)
                    .SetSmallIcon(Xamarin.Essentials.Platform.AppContext.Resources.GetIdentifier(ICON_NAME, DRAWABLE_FOLDER_NAME, PackageName))
                    .Build();
                var notificationManager = GetSystemService(NotificationService) as NotificationManager;
                var notificationChannel = new NotificationChannel(CHANNEL_ID, GPSBREADCRUMBS_CHANNEL_NAME, NotificationImportance.Low);
                notificationManager.CreateNotificationChannel(notificationChannel);
            }
            else
            {
                notification = new NotificationCompat.Builder(this)
                    .SetContentTitle(GPSBREADCRUMBS_NAME)
                    .SetContentText(ARE_RUNNING_TEXT)
                    .SetAutoCancel(false)
                    .SetSmallIcon(Xamarin.Essentials.Platform.AppContext.Resources.GetIdentifier(ICON_NAME, DRAWABLE_FOLDER_NAME, PackageName))
                    .Build(); 
            }
            return notification;
        }
    }
}
