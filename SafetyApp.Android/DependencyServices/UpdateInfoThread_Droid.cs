/*
 * Schedules a repeating alarm that broadcasts to UpdateInfoReceiver about every 15 minutes, and
 * cancels it again. Start and Stop each build the same PendingIntent, with the same receiver and
 * request code 0. Android treats those as the same alarm, which is how Stop finds the one Start
 * set.
 */
[assembly: Xamarin.Forms.Dependency(typeof(SafetyApp.Android.DependencyServices.UpdateInfoThread_Droid))]

namespace SafetyApp.Android.DependencyServices
{
    using global::Android.App;
    using global::Android.Content;
    using SafetyApp.Android.Services;
    using SafetyApp.Core.DependencyServices;
    using Xamarin.Essentials;

    public class UpdateInfoThread_Droid : IUpdateInfoThread
    {
        /// <summary>
        /// This field is set only in Start, so Stop depends on Start having run first.
        /// </summary>
        AlarmManager _alarmManager;

        public void Start()
        {
            Activity activity = Platform.CurrentActivity;
            Intent alarmIntent = new Intent(activity.ApplicationContext, typeof(UpdateInfoReceiver));
            PendingIntent pendingIntent = PendingIntent.GetBroadcast(
                activity.ApplicationContext, 0, alarmIntent, PendingIntentFlags.UpdateCurrent);
            _alarmManager = (AlarmManager)activity.GetSystemService(Context.AlarmService);
            // 900_000 ms is 15 minutes. The first alarm fires 15 minutes from now, then repeats at
            // that interval. The timing is inexact, so Android may batch it, and it uses elapsed
            // time since boot, waking the device if it sleeps.
            _alarmManager.SetInexactRepeating(AlarmType.ElapsedRealtimeWakeup, global::Android.OS.SystemClock.ElapsedRealtime() + 900_000, 900_000, pendingIntent);
        }

        public void Stop()
        {
            Activity activity = Platform.CurrentActivity;
            Intent alarmIntent = new Intent(activity.ApplicationContext, typeof(UpdateInfoReceiver));
            PendingIntent pendingIntent = PendingIntent.GetBroadcast(
                activity.ApplicationContext, 0, alarmIntent, PendingIntentFlags.UpdateCurrent);
            _alarmManager.Cancel(pendingIntent);
        }
    }
}
