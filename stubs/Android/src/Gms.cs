// Stands in for Google Play Services (Xamarin.GooglePlayServices.Location and .Tasks): the fused
// location provider, which hands on the fixes the host feeds (DeviceFeed.FeedLocation), and the
// Play Services task type its calls return.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.OS;

namespace Android.Gms.Tasks
{
    public interface IOnCompleteListener
    {
        void OnComplete(Task task);
    }

    public class Task : Java.Lang.Object
    {
        internal Task(Java.Lang.Object result)
        {
            Result = result;
        }

        public bool IsSuccessful => true;

        public Java.Lang.Object Result { get; }

        /// <summary>
        /// The task is already complete, so the listener is called on the main thread right after
        /// this returns.
        /// </summary>
        public Task AddOnCompleteListener(IOnCompleteListener listener)
        {
            Looper.MainLooper.Post(() => listener.OnComplete(this));
            return this;
        }
    }
}

namespace Android.Gms.Location
{
    using Location = Android.Locations.Location;

    public static class LocationServices
    {
        public static FusedLocationProviderClient GetFusedLocationProviderClient(Context context) => new FusedLocationProviderClient();
    }

    /// <summary>
    /// Every fed fix is delivered, so the request's pace and distance change nothing here.
    /// </summary>
    public class LocationRequest : Java.Lang.Object
    {
        public static LocationRequest Create() => new LocationRequest();

        public LocationRequest SetInterval(long millis) => this;

        public LocationRequest SetPriority(int priority) => this;

        public LocationRequest SetSmallestDisplacement(float meters) => this;
    }

    public class LocationResult : Java.Lang.Object
    {
        public LocationResult(IList<Location> locations)
        {
            Locations = locations;
        }

        public IList<Location> Locations { get; }

        public Location LastLocation => Locations.Count == 0 ? null : Locations[Locations.Count - 1];
    }

    public class LocationCallback : Java.Lang.Object
    {
        public virtual void OnLocationResult(LocationResult result)
        {
        }
    }

    /// <summary>
    /// Each fed fix goes to every registered callback, on the looper it was registered with.
    /// </summary>
    public class FusedLocationProviderClient : Java.Lang.Object
    {
        private readonly Dictionary<LocationCallback, Action<Location>> _callbacks = new Dictionary<LocationCallback, Action<Location>>();

        public Android.Gms.Tasks.Task LastLocation => new Android.Gms.Tasks.Task(DeviceFeed.LastLocation);

        public Android.Gms.Tasks.Task RequestLocationUpdates(LocationRequest request, LocationCallback callback, Looper looper)
        {
            Looper target = looper ?? Looper.MainLooper;
            Action<Location> deliver = fix => target.Post(() => callback.OnLocationResult(new LocationResult(new[] { fix })));
            lock (_callbacks)
            {
                RemoveLocationUpdates(callback);
                _callbacks[callback] = deliver;
            }
            DeviceFeed.LocationFed += deliver;
            return new Android.Gms.Tasks.Task(null);
        }

        public Android.Gms.Tasks.Task RemoveLocationUpdates(LocationCallback callback)
        {
            lock (_callbacks)
            {
                if (_callbacks.Remove(callback, out Action<Location> deliver))
                {
                    DeviceFeed.LocationFed -= deliver;
                }
            }
            return new Android.Gms.Tasks.Task(null);
        }
    }
}
