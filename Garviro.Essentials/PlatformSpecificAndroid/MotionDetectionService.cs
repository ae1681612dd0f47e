/*
 * Android service that hosts a MotionManager and relays its events to the app. OnStartCommand
 * reads an action and parameters from each intent. Start actions put the service in the foreground
 * with a notification when no detection is running yet, then start the matching detection. Stop
 * actions end it and, once none remain, leave the foreground and stop the service. Each motion
 * event is sent as a broadcast carrying the motion type as an int.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Garviro.Essentials.Events;
using Garviro.Essentials.Manager;
using Xamarin.Essentials;

namespace Garviro.Essentials.PlatformSpecificAndroid
{
    [Service]
    class MotionDetectionService : Service
    {
        /// <summary>
        /// Created in OnCreate and released in OnDestroy; shared by all commands, so detections
        /// started by separate intents run side by side.
        /// </summary>
        MotionManager _motionManager;
        const string CHANNEL_ID = "motiondetection_channel_01";
        const string MOTIONDETECTION_CHANNEL_NAME = "MotionDetection Notification Channel";
        const string ICON_NAME = "ic_stat_icon";
        const string DRAWABLE_FOLDER_NAME = "drawable";
        const string MOTIONDETECTION_NAME = "Motion";
        const string IS_RUNNING_TEXT = "The motion service is running.";


        public override IBinder OnBind(Intent intent)
        {
            // Binding is not supported; the service is driven only through started intents.
            return null;
        }

        public override void OnCreate()
        {
            base.OnCreate();

            _motionManager = new MotionManager();

            _motionManager.MotionEventDetected += MotionManager_MotionEventDetected;
        }

        private void MotionManager_MotionEventDetected(object sender, MotionEventArgs e)
        {
            // The broadcast is queued to the main thread, so the thread that raised the event
            // returns without waiting on the send.
            MainThread.BeginInvokeOnMainThread(() =>
        {
            var intent = new Intent(MotionDetectionConstants.BROADCASTRECEIVER_NAME);
            // Receivers read the motion type as the int value of the MotionType enum.
            intent.PutExtra(MotionDetectionConstants.INTENT_MOTIONTYPE, (int)e.Motion);
            this.SendBroadcast(intent);
        });
        }

        public override void OnDestroy()
        {
            base.OnDestroy();

            // Detaching the handler stops further broadcasts from this manager once the service is
            // being destroyed.
            _motionManager.MotionEventDetected -= MotionManager_MotionEventDetected;

            _motionManager = null;

            NotificationManager notificationManager = (NotificationManager)this.GetSystemService(Context.NotificationService);
            // Removes the foreground notification, which carries the same ID StartForeground was
            // given.
            notificationManager.Cancel(MotionDetectionConstants.SERVICE_RUNNING_NOTIFICATION_ID);

            base.OnDestroy();
        }

        [Obsolete]
        void RegisterForegroundService(string title, string description)
        {
            CreateNotificationChannel(description);
            Notification notification;
            // Below API 26 the builder takes no channel, and from API 26 on the notification must
            // name CHANNEL_ID. The small icon is looked up by name among the app's drawables, and
            // GetIdentifier gives 0 when it is missing.
            if (Build.VERSION.SdkInt < BuildVersionCodes.O)
            {
                notification = new Notification.Builder(this)
                 .SetContentTitle(MOTIONDETECTION_NAME)
                 .SetContentText(IS_RUNNING_TEXT)
                 .SetOngoing(true)
                 .SetSmallIcon(Platform.AppContext.Resources.GetIdentifier(ICON_NAME, DRAWABLE_FOLDER_NAME, this.PackageName))
                 .Build();
            }
            else
            {
                notification = new Notification.Builder(this, CHANNEL_ID)
                 .SetContentTitle(MOTIONDETECTION_NAME)
                 .SetContentText(IS_RUNNING_TEXT)
                 .SetOngoing(true)
                 .SetSmallIcon(Platform.AppContext.Resources.GetIdentifier(ICON_NAME, DRAWABLE_FOLDER_NAME, this.PackageName))
                 .Build();
            }

            // Enlist this instance of the service as a foreground service
            StartForeground(MotionDetectionConstants.SERVICE_RUNNING_NOTIFICATION_ID, notification);
        }

        void CreateNotificationChannel(string description)
        {
            if (Build.VERSION.SdkInt < BuildVersionCodes.O)
            {
                // Notification channels are new in API 26 (and not a part of the
                // support library). There is no need to create a notification
                // channel on older versions of Android.
                return;
            }

            var notificationManager = (NotificationManager)GetSystemService(NotificationService);
            if (notificationManager.GetNotificationChannel(MotionDetectionConstants.APPTITLE) == null)
            {
                var channel = new NotificationChannel(CHANNEL_ID, MOTIONDETECTION_CHANNEL_NAME, NotificationImportance.Max)
                {
                    Description = description
                };

                notificationManager.CreateNotificationChannel(channel);
            }
        }

        [Obsolete]
        public override StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
        {
            var title = intent.GetStringExtra(MotionDetectionConstants.INTENT_TITLE);
            var description = intent.GetStringExtra(MotionDetectionConstants.INTENT_DESCRIPTION);

            // Each intent is handled with one action; an unknown action falls through to the
            // return with nothing started or stopped.
            if (intent.Action.Equals(MotionDetectionConstants.ACTION_START_NOMOTION))
            {
                // Foreground registration comes before starting the detection, because
                // StartBackgroundService only acts while IsListening is still false.
                StartBackgroundService(title, description);
                // The interval extra is read as ticks, so a caller wanting 3 s must send
                // 30,000,000; missing extras fall back to the defaults.
                _motionManager.StartNoMotion(
                                TimeSpan.FromTicks(intent.GetLongExtra(MotionDetectionConstants.INTENT_INTERVAL, MotionDetectionConstants.DEFAULT_INTERVAL)),
                                intent.GetDoubleExtra(MotionDetectionConstants.INTENT_SENSITIVITY, MotionDetectionConstants.DEFAULT_SENSITIVITY)
                            );
            }
            else if (intent.Action.Equals(MotionDetectionConstants.ACTION_START_SHAKE))
            {
                StartBackgroundService(title, description);
                _motionManager.StartShake(intent.GetDoubleExtra(MotionDetectionConstants.INTENT_GRAVITY_THRESHOLD_SHAKE, MotionDetectionConstants.DEFAULT_GRAVITY_THRESHOLD_SHAKE));
            }
            else if (intent.Action.Equals(MotionDetectionConstants.ACTION_START_FALL))
            {
                StartBackgroundService(title, description);
                _motionManager.StartFallImpact(
                                intent.GetDoubleExtra(MotionDetectionConstants.INTENT_GRAVITY_THRESHOLD_FALL, MotionDetectionConstants.DEFAULT_GRAVITY_THRESHOLD_FALL),
                                intent.GetDoubleExtra(MotionDetectionConstants.INTENT_ANGLE_THRESHOLD_FALL, MotionDetectionConstants.DEFAULT_ANGLE_THRESHOLD)
                            );
            }
            else if (intent.Action.Equals(MotionDetectionConstants.ACTION_STOP_NOMOTION))
            {
                // The detection stops first so that StopBackgroundService sees whether any other
                // detection is still active.
                _motionManager.StopNoMotion();
                StopBackgroundService();
            }
            else if (intent.Action.Equals(MotionDetectionConstants.ACTION_STOP_SHAKE))
            {
                _motionManager.StopShake();
                StopBackgroundService();
            }
            else if (intent.Action.Equals(MotionDetectionConstants.ACTION_STOP_FALL))
            {
                _motionManager.StopFallImpact();
                StopBackgroundService();
            }

            // RedeliverIntent asks Android to restart the service after its process is killed and
            // deliver the last intent again, which reruns that intent's action.
            return StartCommandResult.RedeliverIntent;
        }

        [Obsolete]
        void StartBackgroundService(string titleService, string descriptionService)
        {
            if (!_motionManager.IsListening)
            {
                // Registers only for the first detection; later start actions find the service
                // already in the foreground.
                RegisterForegroundService(titleService, descriptionService);
            }
        }

        void StopBackgroundService()
        {
            if (!_motionManager.IsListening)
            {
                // Leaves the foreground, removing the notification, and stops the service only
                // when no detection remains; otherwise it keeps running for the others.
                StopForeground(true);
                StopSelf();
            }
        }
    }
}
