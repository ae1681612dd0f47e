/*
 * Android binder that hands a bound client the LocationUpdatesService instance it was created
 * with.
 */
using Android.OS;

namespace Garviro.Essentials.Gps.PlatformSpecificAndroid
{
    internal class LocationUpdatesBinder : Binder
    {
        public LocationUpdatesBinder(LocationUpdatesService service)
        {
            LocationService = service;
        }

        public LocationUpdatesService LocationService { get; }
    }
}
