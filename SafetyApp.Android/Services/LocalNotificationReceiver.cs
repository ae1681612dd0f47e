/*
 * Posts a notification that arrives packed inside a broadcast intent. It reads the Notification
 * from the "LocalNotification" extra and the id from "LocalNotificationID".
 */
namespace SafetyApp.Android.Services
{
    using global::Android.App;
    using global::Android.Content;
    using Xamarin.Essentials;

    [BroadcastReceiver]
    public class LocalNotificationReceiver : BroadcastReceiver
    {
        public override void OnReceive(Context context, Intent intent)
        {
            // The context handed in is there also when no activity is (the app closed).
            var notificationManager = context
                                        .ApplicationContext.GetSystemService(Context.NotificationService) as NotificationManager;

            var notification = (Notification)intent.GetParcelableExtra("LocalNotification");
            // When the id is missing, it defaults to 0. Posting again with an id already in use
            // replaces the notification shown under that id.
            var notificationId = intent.GetIntExtra("LocalNotificationID", 0);
            notificationManager.Notify(notificationId, notification);
        }
    }
}
