/*
 * Drives MotionDetectionService for three modes (no motion, shake and fall) by sending it intents
 * that carry an action and the mode's parameters. It also receives the service's broadcasts and
 * raises MotionEventDetected on the main thread. Each Start method builds a fresh intent with the
 * mode's thresholds plus the notification title and description. It then registers this receiver
 * on the application context the first time any mode starts. Stop methods send action-only intents
 * the same way. LocalizeAndroidService must run before a Start call for its texts to reach that
 * call's intent.
 */
using System;

using Android.App;
using Android.Content;
using Garviro.Essentials.Events;
using Garviro.Essentials.Manager;
using Xamarin.Essentials;

namespace Garviro.Essentials.PlatformSpecificAndroid
{
    [BroadcastReceiver(Enabled = true)]
    [IntentFilter(new[] { MotionDetectionConstants.BROADCASTRECEIVER_NAME })]
    internal class MotionDetectionBroadcastReceiver : BroadcastReceiver
    {
        // Captured when the receiver is constructed; all intents and the registration go through
        // it, so the receiver needs a current activity at creation.
        private readonly Activity _activity = Platform.CurrentActivity;
        private Intent _startServiceIntent;
        private Intent _stopServiceIntent;

        // Default notification texts, replaced by LocalizeAndroidService and read only when a
        // Start method builds its intent.
        private string _serviceTitle = MotionDetectionConstants.APPTITLE;
        private string _serviceDescription = MotionDetectionConstants.DESCRIPTION;
        // Set by RegisterOnce and never reset, so one instance registers at most once.
        private bool _isRegistered;

        public event EventHandler<MotionEventArgs> MotionEventDetected;

        public override void OnReceive(Context context, Intent intent)
        {
            // The event is posted to the main thread and runs after OnReceive returns. A missing
            // motion-type extra falls back to DEFAULT_MOTIONTYPE, cast to MotionType.
            MainThread.BeginInvokeOnMainThread(() =>
            {
                MotionEventDetected?.Invoke(this, new MotionEventArgs((MotionType)intent.GetIntExtra(MotionDetectionConstants.INTENT_MOTIONTYPE, MotionDetectionConstants.DEFAULT_MOTIONTYPE)));
            });
        }

        public void StartNoMotion(TimeSpan interval, double sensitivity)
        {
            _startServiceIntent = new Intent(_activity.ApplicationContext, typeof(MotionDetectionService));

            _startServiceIntent.SetAction(MotionDetectionConstants.ACTION_START_NOMOTION);
            // The interval travels as a tick count in 100-nanosecond units, so a 30-second
            // interval is sent as 300000000.
            _startServiceIntent.PutExtra(MotionDetectionConstants.INTENT_INTERVAL, interval.Ticks);
            _startServiceIntent.PutExtra(MotionDetectionConstants.INTENT_SENSITIVITY, sensitivity);

            _startServiceIntent.PutExtra(MotionDetectionConstants.INTENT_TITLE, _serviceTitle);
            _startServiceIntent.PutExtra(MotionDetectionConstants.INTENT_DESCRIPTION, _serviceDescription);


            _activity.StartService(_startServiceIntent);
            // Every start calls RegisterOnce; later starts reuse the first registration.
            RegisterOnce();
        }

        public void StartShake(double gravityThresholdShake)
        {
            _startServiceIntent = new Intent(_activity.ApplicationContext, typeof(MotionDetectionService));

            _startServiceIntent.SetAction(MotionDetectionConstants.ACTION_START_SHAKE);
            _startServiceIntent.PutExtra(MotionDetectionConstants.INTENT_GRAVITY_THRESHOLD_SHAKE, gravityThresholdShake);

            _startServiceIntent.PutExtra(MotionDetectionConstants.INTENT_TITLE, _serviceTitle);
            _startServiceIntent.PutExtra(MotionDetectionConstants.INTENT_DESCRIPTION, _serviceDescription);


            _activity.StartService(_startServiceIntent);
            RegisterOnce();
        }

        public void StartFallImpact(double gravityThresholdFall, double angleThreshold)
        {
            _startServiceIntent = new Intent(_activity.ApplicationContext, typeof(MotionDetectionService));

            _startServiceIntent.SetAction(MotionDetectionConstants.ACTION_START_FALL);
            _startServiceIntent.PutExtra(MotionDetectionConstants.INTENT_GRAVITY_THRESHOLD_FALL, gravityThresholdFall);
            // The gravity and angle thresholds travel in the same intent, so the fall mode
            // receives both together.
            _startServiceIntent.PutExtra(MotionDetectionConstants.INTENT_ANGLE_THRESHOLD_FALL, angleThreshold);

            _startServiceIntent.PutExtra(MotionDetectionConstants.INTENT_TITLE, _serviceTitle);
            _startServiceIntent.PutExtra(MotionDetectionConstants.INTENT_DESCRIPTION, _serviceDescription);


            _activity.StartService(_startServiceIntent);
            RegisterOnce();
        }

        /// <summary>
        /// Registers on the application context, which outlives the activity, and once only, so
        /// each detection is received once.
        /// </summary>
        private void RegisterOnce()
        {
            if (!_isRegistered)
            {
                _activity.ApplicationContext.RegisterReceiver(this, new IntentFilter(MotionDetectionConstants.BROADCASTRECEIVER_NAME));
                _isRegistered = true;
            }
        }

        public void StopNoMotion()
        {
            // Stopping goes through StartService with a stop action, so the service handles the
            // stop itself; the receiver stays registered and keeps receiving broadcasts.
            _stopServiceIntent = new Intent(_activity.ApplicationContext, typeof(MotionDetectionService));
            _stopServiceIntent.SetAction(MotionDetectionConstants.ACTION_STOP_NOMOTION);
            _activity.StartService(_stopServiceIntent);
            _activity.StartService(_stopServiceIntent);
        }
        public void StopShake()
        {
            _stopServiceIntent = new Intent(_activity.ApplicationContext, typeof(MotionDetectionService));
            _stopServiceIntent.SetAction(MotionDetectionConstants.ACTION_STOP_SHAKE);
            _activity.StartService(_stopServiceIntent);
            _activity.StartService(_stopServiceIntent);
        }

        public void StopFallImpact()
        {
            _stopServiceIntent = new Intent(_activity.ApplicationContext, typeof(MotionDetectionService));
            _stopServiceIntent.SetAction(MotionDetectionConstants.ACTION_STOP_FALL);
            _activity.StartService(_stopServiceIntent);
            _activity.StartService(_stopServiceIntent);
        }

        public void StopAllServices()
        {
            // Sends the stop intents for shake, no motion and fall in that order, each through its
            // own Stop method.
            StopShake();
            StopNoMotion();
            StopFallImpact();
        }

        public MotionManager RetrieveManager()
        {
            // Returns a new MotionManager on every call; this method shares nothing with the
            // receiver.
            return new MotionManager();
        }

        public void LocalizeAndroidService(string title, string description)
        {
            // Affects only intents built by later Start calls; a mode already running keeps the
            // texts it was started with.
            _serviceTitle = title;
            _serviceDescription = description;
        }
    }
}
