using Android.Gms.Location;

namespace Garviro.Essentials.Gps.PlatformSpecificAndroid
{
    /// <summary>
    /// Passes each fix the location provider reports to the service.
    /// </summary>
    internal class LocationCallbackImpl : LocationCallback
    {
        public LocationUpdatesService Service { get; set; }

        public override void OnLocationResult(LocationResult result)
        {
            base.OnLocationResult(result);
            if (result.LastLocation != null)
            {
                Service.OnNewLocation(result.LastLocation);
            }
        }
    }
}
