/*
 * Collects device positions and sends them to the server through the stored worker, in two ways.
 * HandleGPSBreadcrumbsAsync starts or stops continuous GPS tracking from storage settings, user
 * status and location permission, and a received fix is sent only when over 19 minutes have passed
 * and the user is on break, at lunch or in counted overtime without GPS-on-emergency.
 * SendGeoLocationAsync takes one high-accuracy fix when the last send is over 30 seconds old. Both
 * paths share Storage.LocationTimestamp as the last send time, so each resets the other's
 * throttle.
 */
using SafetyApp.Core.DependencyServices;
using SafetyApp.Core.Helpers;
using SafetyApp.Core.Models;
using System;
using System.Linq;
using System.Threading.Tasks;
using Garviro.Essentials;
using Garviro.Essentials.Behaviors;
using Garviro.Essentials.Config;
using Garviro.Essentials.Events;
using Garviro.LanriNo.API.Client.Models;
using Xamarin.Essentials;
using Xamarin.Forms;
using DeviceInfo = Garviro.LanriNo.WebApi.Library.Models.DeviceInfo;
using UserStatus = Garviro.LanriNo.WebApi.Client.Models.UserStatus;

namespace SafetyApp.Core.Services
{
    public class LocationService : ILocationService
    {
        const int LOCATION_AGE_THRESHOLD_SECONDS = 30;

        private readonly Storage _storage = Storage.Instance;

        /// <inheritdoc/>
        public async Task HandleGPSBreadcrumbsAsync()
        {
            try
            {
                // Start is checked first; if tracking is already running the start check fails and
                // the stop check decides whether to end it.
                if (await GpsBreadcrumbsShouldStartAsync())
                {
                    // Removing before adding keeps the handler attached once even if tracking is
                    // started again.
                    GpsDevice.LocationReceived -= GPSBreadcrumbs_LocationReceivedAsync;
                    GpsDevice.LocationReceived += GPSBreadcrumbs_LocationReceivedAsync;
                    // Tracking always uses the Default entry of the current GPS configuration
                    // collection.
                    GpsDevice.Behavior = new GpsBasicBehaviour(GpsConfigCollection.Current.GetConfig(GpsConfigCollection.DefaultConfigId));
                    await GpsDevice.StartTrackingAsync();
                    return;
                }
                if (await GpsBreadcrumbsShouldStopAsync())
                {
                    GpsDevice.LocationReceived -= GPSBreadcrumbs_LocationReceivedAsync;
                    GpsDevice.StopTracking();
                }
            }
            catch (Exception exception)
            {
                AnalyticsHelper.LogException(exception);
            }
        }

        /// <inheritdoc/>
        public async Task SendGeoLocationAsync()
        {
            try
            {
                // With LocationTimestamp 20 seconds ago nothing is sent; at 31 seconds a fresh fix
                // is taken.
                if (await GetLocationPermissionIsGrantedAsync() && LastLocationIsOld())
                {
                    var location = await RetrieveGeolocationAsync();
                    var eventLocationData = await GetEventLocationDataFromLocationAsync(location);
                    _storage.CurrentUserInfo = await _storage.Worker.SendGPS(eventLocationData);
                    // Runs only after SendGPS returns, so a failed send leaves the timestamp
                    // unchanged and the next call may try again.
                    SaveSentLocation(location);
                }
            }
            catch (Exception exception)
            {
                AnalyticsHelper.LogException(exception);
            }
        }

        /// <inheritdoc/>
        public async Task<Location> RetrieveGeolocationAsync()
        {
            // Stays null when the lookup throws or when the platform returns no location, so
            // callers get null in both cases.
            Location location = null;
            try
            {
                var request = new GeolocationRequest(GeolocationAccuracy.High);
                // The lookup is marshalled to the main thread and awaited there; the captured
                // variable carries the result out.
                await MainThread.InvokeOnMainThreadAsync(async () =>
                {
                    location = await Geolocation.GetLocationAsync(request);

                });
                return location;
            }
            catch (Exception exception)
            {
                AnalyticsHelper.LogException(exception);
            }
            return location;
        }

        /// <inheritdoc/>
        public async Task<bool> GetLocationPermissionIsGrantedAsync()
        {
            bool status = false;
            await MainThread.InvokeOnMainThreadAsync(async () =>
            {
                var locationPermissionAlways = await Permissions.CheckStatusAsync<Permissions.LocationAlways>();
                
                var locationPermissionWhenInUse = await Permissions.CheckStatusAsync<Permissions.LocationWhenInUse>();

                // Either the always or the when-in-use permission is enough.
                status = locationPermissionWhenInUse == PermissionStatus.Granted || locationPermissionAlways == PermissionStatus.Granted;

            });
            return status;
        }

        public async Task<bool> GetLocationIsEnabledAsync()
        {
            return await DependencyService.Get<ILocationTemporary>(DependencyFetchTarget.GlobalInstance).IsGPSEnabledInDeviceAsync();
        }

        private async void GPSBreadcrumbs_LocationReceivedAsync(object sender, GpsLocationEventArgs e)
        {
            try
            {
                // User info is refreshed on every received fix, even those that are not sent.
                _storage.CurrentUserInfo = await _storage.Worker.GetUserInfo();
                // Sends only when over 19 minutes of UTC ticks have passed since the last send by
                // either path; a manual send 5 minutes ago holds this one off for 14 more minutes.
                if (DateTime.UtcNow.Ticks - _storage.LocationTimestamp > TimeSpan.FromMinutes(19).Ticks)
                {
                    if ((_storage.UserStatus == UserStatus.InOTCounted && !_storage.GPSOnEmergency)
                        || _storage.UserStatus == UserStatus.InBreak
                        || _storage.UserStatus == UserStatus.InLunch)
                    {
                        // The timestamp is stored before the send, so a failing send still holds
                        // off the next breadcrumb for 19 minutes.
                        _storage.LocationTimestamp = DateTime.UtcNow.Ticks;
                        var eventLocationData = await GetEventLocationDataFromLocationDataAsync(e.LocationData);
                        _storage.CurrentUserInfo = await _storage.Worker.SendGPS(eventLocationData);
                    }
                }
            }
            catch (Exception exception)
            {
                AnalyticsHelper.LogException(exception);
            }
        }

        /// <summary>
        /// The two builders differ only in their source type; here the fix's Timestamp offset is
        /// converted to UTC.
        /// </summary>
        private async Task<EventLocationData> GetEventLocationDataFromLocationAsync(Location location)
        {
            var address = await GetAddressAsync(location.Latitude, location.Longitude);
            var powerInfo = new Garviro.LanriNo.WebApi.Library.Models.PowerInfo(Battery.ChargeLevel);
            var deviceInfo = new DeviceInfo(Xamarin.Essentials.DeviceInfo.Platform.ToString(), Xamarin.Essentials.DeviceInfo.Model, powerInfo);
            return new EventLocationData
            {
                Latitude = location.Latitude,
                Longitude = location.Longitude,
                Address = address,
                HorizontalAccuracy = location.Accuracy,
                VerticalAccuracy = location.VerticalAccuracy,
                Altitude = location.Altitude,
                Date = location.Timestamp.UtcDateTime,
                Heading = location.Course,
                Speed = location.Speed,
                Device = deviceInfo
            };
        }

        private async Task<EventLocationData> GetEventLocationDataFromLocationDataAsync(GpsLocationData locationData)
        {
            var address = await GetAddressAsync(locationData.Latitude, locationData.Longitude);
            var powerInfo = new Garviro.LanriNo.WebApi.Library.Models.PowerInfo(Battery.ChargeLevel);
            var deviceInfo = new DeviceInfo(Xamarin.Essentials.DeviceInfo.Platform.ToString(), Xamarin.Essentials.DeviceInfo.Model, powerInfo);
            return new EventLocationData
            {
                Latitude = locationData.Latitude,
                Longitude = locationData.Longitude,
                Address = address,
                HorizontalAccuracy = locationData.HorizontalAccuracy,
                VerticalAccuracy = locationData.VerticalAccuracy,
                Altitude = locationData.Altitude,
                Date = locationData.Timestamp,
                Heading = locationData.Heading,
                Speed = locationData.Speed,
                Device = deviceInfo
            };
        }

        private bool LastLocationIsOld()
        {
            // Compares elapsed UTC ticks against 30 seconds; the test is strictly greater, so
            // exactly 30 seconds is not yet old.
            return (DateTimeOffset.UtcNow.Ticks - _storage.LocationTimestamp) > TimeSpan.FromSeconds(LOCATION_AGE_THRESHOLD_SECONDS).Ticks;
        }

        private async Task<string> GetAddressAsync(double latitude, double longitude)
        {
            var address = string.Empty;

            try
            {

                var placemarks = await Geocoding.GetPlacemarksAsync(latitude, longitude);

                var placemark = placemarks?.FirstOrDefault();

                if (placemark != null)
                {
                    // Parts missing from the placemark leave blanks between the separators rather
                    // than being skipped.
                    address = $"{placemark.Thoroughfare} {placemark.FeatureName}, {placemark.Locality} {placemark.PostalCode}, {placemark.CountryName} {placemark.AdminArea}";
                }
            }
            catch { }

            // Any geocoding failure or empty result yields an empty address instead of failing the
            // send.
            return address;
        }

        private async Task<bool> GpsBreadcrumbsShouldStartAsync()
        {
            // Already running means there is nothing to start, which hands control to the stop
            // check in HandleGPSBreadcrumbsAsync.
            if (!_storage.GPSBreadcrumbs || GpsDevice.IsRunning())
            {
                return false;
            }
            if (!_storage.Worker.IsMonitored)
            {
                return false;
            }
            // In GPS-on-emergency mode tracking is held back during counted overtime; the same
            // pair of conditions is a stop reason below.
            if (_storage.GPSOnEmergency
                && _storage.Worker.CurrentUserInfo.UserStatus == UserStatus.InOTCounted)
            {
                return false;
            }
            if (!await GetLocationPermissionIsGrantedAsync() || !await GetLocationIsEnabledAsync())
            {
                return false;
            }
            return true;
        }

        private async Task<bool> GpsBreadcrumbsShouldStopAsync()
        {
            if (!_storage.GPSBreadcrumbs)
            {
                return true;
            }
            // Unlike the start check, monitoring is not rechecked here; going off shift or losing
            // permission or location services ends tracking.
            if (_storage.Worker.CurrentUserInfo.UserStatus == UserStatus.UserOffShift)
            {
                return true;
            }
            if (_storage.Worker.CurrentUserInfo.UserStatus == UserStatus.InOTCounted
                && _storage.GPSOnEmergency)
            {
                return true;
            }
            if (!await GetLocationPermissionIsGrantedAsync() || !await GetLocationIsEnabledAsync())
            {
                return true;
            }
            return false;
        }

        private void SaveSentLocation(Location location)
        {
            _storage.Latitude = location.Latitude;
            _storage.Longitude = location.Longitude;
            // Also resets the breadcrumb 19-minute window, since both paths read this value.
            _storage.LocationTimestamp = DateTimeOffset.UtcNow.Ticks;
        }
    }
}
