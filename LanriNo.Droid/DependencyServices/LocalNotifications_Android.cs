/*
 * Posts local notifications on Android for the ILocalNotifications abstraction, either at once or
 * after a delay, and is registered as a Xamarin.Forms dependency. The constructor first makes sure
 * the normal and alert channels exist, because on Android 8 and later a notification whose channel
 * ID has no channel is not shown. Push builds a notification that opens MainActivity when tapped
 * and broadcasts a dismiss action when cleared. It then posts the notification or hands it to an
 * alarm that fires LocalNotificationReceiver. Every ID used is stored through
 * LocalNotificationHelper, and RemoveLocalNotifications walks those IDs to cancel pending alarms.
 */
using System;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Media;
using Android.OS;
using Android.Runtime;
using AndroidX.Core.App;
using SafetyApp.Android.Services;
using SafetyApp.Core.Abstractions;
using SafetyApp.Core.DependencyServices;
using SafetyApp.Core.Helpers;
using SafetyApp.Core.Resources;
using Xamarin.Essentials;
using Notification = Android.App.Notification;
using NotificationCompat = AndroidX.Core.App.NotificationCompat;

[assembly: Xamarin.Forms.Dependency(typeof(LanriNo.Droid.DependencyServices.LocalNotifications_Android))]

namespace LanriNo.Droid.DependencyServices
{
    public class LocalNotifications_Android : ILocalNotifications
    {
        /// <summary>
        /// Action of the broadcast sent when the user clears a notification; the notification's ID
        /// goes with it as the LocalNotificationID extra.
        /// </summary>
        private const string DISMISSED_CLICKED_INTENT = "android.intent.action.DISMISSED";
        /// <summary>
        /// A channel ID ties a built notification to its channel, so the builder and the channel
        /// creation must use the same value.
        /// </summary>
        private const string NORMAL_CHANNEL_ID = "1234";
        private const string ALERT_CHANNEL_ID = "4321";
        /// <summary>
        /// Android vibration patterns alternate off and on durations in milliseconds, starting with
        /// a delay: wait 100 ms, vibrate 200 ms, wait 300 ms, and so on.
        /// </summary>
        private readonly long[] ALERT_VIBRATE_PATTERN = { 100, 200, 300, 400, 500, 400, 300, 200, 100 };

        private readonly NotificationManager _notificationManager = Platform.AppContext.GetSystemService(Context.NotificationService) as NotificationManager;
        private readonly AlarmManager _alarmManager = Platform.AppContext.GetSystemService(Context.AlarmService).JavaCast<AlarmManager>();

        /// <summary>
        /// Overwritten by every Push call, so it only holds the ID of the latest notification.
        /// </summary>
        private int _notificationID;
        /// <summary>
        /// Latest built notification; RemoveLocalNotifications puts it in the cancel intent only as
        /// an extra, and extras take no part in PendingIntent matching.
        /// </summary>
        private Notification _notification;

        public LocalNotifications_Android()
        {
            CreateNormalNotificationChannel();
            CreateAlertNotificationChannel();
        }

        /// <summary>
        /// Always reports permission as granted; no runtime check is made here.
        /// </summary>
        public bool PermissionGranted()
        {
            return true;
        }

        /// <summary>
        /// An interval of zero, the default, posts at once. A positive interval schedules the post:
        /// for example, 30 seconds becomes an alarm at elapsed realtime plus 30000 ms.
        /// </summary>
        public void Push(string title, string description, NotificationType notificationType = NotificationType.Normal, TimeSpan interval = default)
        {
            // Attempting to set an alarm occurring at the given number of milliseconds since boot
            // has no effect if the specified time is in the past. 
            if (interval.Ticks < 0)
                throw new ArgumentException("Parameter interval cannot be negative.");

            // The new ID is the request code of all three pending intents below, so each
            // notification gets its own intents; UpdateCurrent only replaces extras when a request
            // code repeats.
            _notificationID = LocalNotificationHelper.CreateAndStoreID();
            var alarmIntent = new Intent(Platform.AppContext, typeof(MainActivity));
            alarmIntent.SetFlags(ActivityFlags.NewTask);
            var pendingIntentFlags = PendingIntentFlags.UpdateCurrent;
            PendingIntent pending = PendingIntent.GetActivity(Platform.AppContext, _notificationID, alarmIntent, pendingIntentFlags);

            // Set as the delete intent, this broadcast fires when the user clears the notification
            // and carries its ID.
            var intentDismiss = new Intent(DISMISSED_CLICKED_INTENT);
            intentDismiss.PutExtra("LocalNotificationID", _notificationID);
            PendingIntent dismissedPending = PendingIntent.GetBroadcast(Platform.AppContext, _notificationID, intentDismiss, pendingIntentFlags);

            NotificationCompat.Builder notBuilder;
            // Alert notifications use the alert channel, the custom vibration pattern and the raw
            // alert sound. Below Android 8 these builder settings apply directly; newer versions
            // take sound and vibration from the channel.
            if (notificationType == NotificationType.Alert)
            {
                notBuilder = new NotificationCompat
                    .Builder (Platform.AppContext, ALERT_CHANNEL_ID)
                    .SetContentTitle (title)
                    .SetContentText (description)
                    .SetSmallIcon(Resource.Mipmap.icon)
                    .SetLargeIcon (BitmapFactory.DecodeResource(Platform.AppContext.Resources, Resource.Mipmap.icon_foreground))
                    .SetPriority(NotificationCompat.PriorityHigh)
                    .SetAutoCancel(true)
                    .SetContentIntent(pending)
                    .SetDeleteIntent(dismissedPending)
                    .SetVisibility(NotificationCompat.VisibilityPublic)
                    .SetVibrate(ALERT_VIBRATE_PATTERN)
                    .SetSound(Android.Net.Uri.Parse($"android.resource://{Platform.AppContext.PackageName}/{Resource.Raw.alert}"));
            }
            else
            {
                // Normal notifications get the default sound, vibration and lights through
                // SetDefaults instead of custom ones.
                notBuilder = new NotificationCompat
                    .Builder(Platform.AppContext, NORMAL_CHANNEL_ID)
                    .SetContentTitle (title)
                    .SetContentText (description)
                    .SetSmallIcon(Resource.Mipmap.icon)
                    .SetLargeIcon(BitmapFactory.DecodeResource(Platform.AppContext.Resources, Resource.Mipmap.icon_foreground))
                    .SetPriority(NotificationCompat.PriorityHigh)
                    .SetDefaults((int)NotificationDefaults.All)
                    .SetAutoCancel(true)
                    .SetContentIntent(pending)
                    .SetDeleteIntent(dismissedPending)
                    .SetVisibility(NotificationCompat.VisibilityPublic);
            }

            _notification = notBuilder.Build();

            if (interval == TimeSpan.Zero)
            {
                // Post the notification
                _notificationManager.Notify(_notificationID, _notification);
            }
            else
            {
                // Schedule to post
                var receiverIntent = new Intent(Platform.AppContext, typeof(LocalNotificationReceiver));
                // Notification is parcelable, so the receiver gets the complete built notification
                // in the LocalNotification extra.
                receiverIntent.PutExtra("LocalNotification", _notification);
                PendingIntent pendingAlarmIntent = PendingIntent.GetBroadcast(Platform.AppContext, _notificationID, receiverIntent, pendingIntentFlags);
                // ElapsedRealtime counts from boot and keeps running during sleep, so clock
                // changes don't shift the delay. This alarm type does not wake the device, so
                // delivery can wait until the device is awake.
                _alarmManager.Set(AlarmType.ElapsedRealtime, SystemClock.ElapsedRealtime() + (int)interval.TotalMilliseconds, pendingAlarmIntent);
            }
        }

        /// <summary>
        /// Cancels every scheduled alarm whose ID was stored, then forgets all IDs. Notifications
        /// already posted stay, since only the alarm manager is called.
        /// </summary>
        public void RemoveLocalNotifications()
        {
            foreach (var notificationId in LocalNotificationHelper.LocalNotificationIDs)
            {
                var receiverIntent = new Intent(Platform.AppContext, typeof(LocalNotificationReceiver));
                receiverIntent.PutExtra("LocalNotification", _notification);
                // The same receiver class and the same request code give a PendingIntent that
                // matches the scheduled one, which is what Cancel needs.
                PendingIntent pendingAlarmIntent = PendingIntent.GetBroadcast(Platform.AppContext, notificationId, receiverIntent, PendingIntentFlags.UpdateCurrent);
                _alarmManager.Cancel(pendingAlarmIntent);
            }

            LocalNotificationHelper.RemoveAllIDs();
        }

        private void CreateAlertNotificationChannel()
        {
            // Channels exist only from Android 8.0 (API 26); older versions skip creation and rely
            // on the builder settings.
            if (Build.VERSION.SdkInt < BuildVersionCodes.O)
                return;

            // Every channel must have a channel ID. Any post notification with that ID
            // will be displayed with the notification channel's behavior. If an ID is given
            // that does not match any channel, the notification will not be shown.
            var notificationManager = (NotificationManager)Platform.AppContext.GetSystemService(Context.NotificationService);
            var channel = notificationManager.GetNotificationChannel(ALERT_CHANNEL_ID);
            // A channel is created only when missing, so an existing channel keeps the settings it
            // was first created with.
            if (channel == null)
            {
                var notificationChannel = new NotificationChannel(ALERT_CHANNEL_ID, AppResources.AlertNotificationChannel, NotificationImportance.Max)
                {
                    Description = AppResources.AndroidNotificationChannelDescription,
                    LockscreenVisibility = NotificationVisibility.Public,
                    Importance = NotificationImportance.Max
                };
                // On Android 8 and later, this pattern and the sound below, not the builder's,
                // control how alert notifications vibrate and sound.
                notificationChannel.SetVibrationPattern(ALERT_VIBRATE_PATTERN);

                // Sound
                var uri = Android.Net.Uri.Parse($"android.resource://{Platform.AppContext.PackageName}/{Resource.Raw.alert}");
                var audioAttributes = new AudioAttributes.Builder()
                    .SetContentType(AudioContentType.Sonification)
                    .SetUsage(AudioUsageKind.Alarm)
                    .Build();
                notificationChannel.SetSound(uri, audioAttributes);

                notificationManager.CreateNotificationChannel(notificationChannel);
            }
        }

        private void CreateNormalNotificationChannel()
        {
            // Notification channels are a new feature in Android 8.0 that allow context developers
            // to group notification requests and allow users to control global notification settings.
            if (Build.VERSION.SdkInt < BuildVersionCodes.O)
                return;

            // Every channel must have a channel ID. Any post notification with that ID
            // will be displayed with the notification channel's behavior. If an ID is given
            // that does not match any channel, the notification will not be shown.
            var notificationManager = (NotificationManager)Platform.AppContext.GetSystemService(Context.NotificationService);
            var channel = notificationManager.GetNotificationChannel(NORMAL_CHANNEL_ID);
            if (channel == null)
            {
                // Also maximum importance, but unlike the alert channel it keeps the default sound
                // and vibration and sets no lockscreen visibility.
                var notificationChannel = new NotificationChannel(NORMAL_CHANNEL_ID, AppResources.AndroidNotificationChannel, NotificationImportance.Max)
                {
                    Description = AppResources.AndroidNotificationChannelDescription
                };
                notificationManager.CreateNotificationChannel(notificationChannel);
            }
        }
    }
}
