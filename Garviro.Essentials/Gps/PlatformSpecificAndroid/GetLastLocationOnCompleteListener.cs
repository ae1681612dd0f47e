using Android.Gms.Tasks;
using Android.Locations;

namespace Garviro.Essentials.Gps.PlatformSpecificAndroid
{
    /// <summary>
    /// Reports the provider's cached last fix, when there is one, as a new location.
    /// </summary>
    internal class GetLastLocationOnCompleteListener : Java.Lang.Object, IOnCompleteListener
    {
        public LocationUpdatesService Service { get; set; }

        public void OnComplete(Task task)
        {
            if (task.IsSuccessful && task.Result is Location location)
            {
                Service.OnNewLocation(location);
            }
        }
    }
}
