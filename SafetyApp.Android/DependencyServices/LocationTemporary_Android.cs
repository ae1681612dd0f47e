/*
 * Tells shared code whether the device's GPS provider is on, registered through the Xamarin.Forms
 * dependency service attribute below.
 */
using System;
using System.Threading.Tasks;
using Android.Content;
using Android.Locations;
using SafetyApp.Core.DependencyServices;
using Xamarin.Essentials;

[assembly: Xamarin.Forms.Dependency(typeof(SafetyApp.Android.DependencyServices.LocationTemporary_Android))]

namespace SafetyApp.Android.DependencyServices
{
    public class LocationTemporary_Android : ILocationTemporary
    {
        public Task<bool> IsGPSEnabledInDeviceAsync()
        {
            var locationManager = (LocationManager)Platform.AppContext.GetSystemService(Context.LocationService);
            // Only the GPS provider counts, so network location alone gives false; the check runs
            // synchronously and returns an already completed task.
            return Task.FromResult(locationManager.IsProviderEnabled(LocationManager.GpsProvider));
        }
    }
}
