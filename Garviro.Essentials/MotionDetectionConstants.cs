/*
 * Gathers the fixed values the motion-detection code shares: display text, standard gravity,
 * action strings, intent-extra key strings, default tuning numbers, a notification ID and
 * broadcast strings. Every member is a compile-time const in an internal static class, so the
 * values are visible only inside this assembly and cannot change at run time.
 */
using System;

namespace Garviro.Essentials
{
    internal static class MotionDetectionConstants
    {
		public const String APPTITLE = "SafetLine";
        public const String DESCRIPTION = "Motion Features are running.";
        /// <summary>
        /// Standard gravity in m/s².
        /// </summary>
        public const double GRAVITY = 9.80665;

        // Action names for Intents and BroadcastReceiver
        public const String BROADCASTRECEIVER_NAME = "Plugin.MotionDetection.Android.action.START_NOMOTION";
        public const String ACTION_MAIN_ACTIVITY = "Plugin.MotionDetection.Android.action.MAIN_ACTIVIT";
        /// <summary>
        /// The action strings come in START and STOP pairs for three motion kinds (no motion, shake
        /// and fall), matching the three MotionType members.
        /// </summary>
        public const String ACTION_START_NOMOTION = "Plugin.MotionDetection.Android.action.START_NOMOTION";
        public const String ACTION_START_SHAKE = "Plugin.MotionDetection.Android.action.START_SHAKE";
        public const String ACTION_START_FALL = "Plugin.MotionDetection.Android.action.START_FALL";
        public const String ACTION_STOP_NOMOTION = "Plugin.MotionDetection.Android.action.STOP_NOMOTION";
        public const String ACTION_STOP_SHAKE = "Plugin.MotionDetection.Android.action.STOP_SHAKE";
        public const String ACTION_STOP_FALL = "Plugin.MotionDetection.Android.action.STOP_FALL";

        // keys to exchange data vie Intents
        public const String INTENT_INTERVAL = "Plugin.MotionDetection.Android.intent.INTERVAL";
        public const String INTENT_SENSITIVITY = "Plugin.MotionDetection.Android.intent.SENSITIVITY";
        public const String INTENT_GRAVITY_THRESHOLD_SHAKE = "Plugin.MotionDetection.Android3.intent.GRAVITY_TRESHOLD_SHAKEL";
        public const String INTENT_GRAVITY_THRESHOLD_FALL = "Plugin.MotionDetection.Android.intent.GRAVITY_TRESHOLD_FALL";
        public const String INTENT_ANGLE_THRESHOLD_FALL = "Plugin.MotionDetection.Android.intent.ANGLE_TRESHOLD_FALL";
        public const String INTENT_MOTIONTYPE = "Plugin.MotionDetection.Android.intent.MOTIONTYPE";
        public const String INTENT_TITLE = "Plugin.MotionDetection.Android.intent.TITLE";
        public const String INTENT_DESCRIPTION = "Plugin.MotionDetection.Android.intent.DESCRIPTION";

        /// <summary>
        /// This has to be a long because 6000000000 exceeds int.MaxValue (2147483647), so an int
        /// constant could not hold it.
        /// </summary>
        public const long DEFAULT_INTERVAL = 6000000000;
        /// <summary>
        /// This has the same 0.15 value as DEFAULT_GRAVITY_THRESHOLD_FALL but is a separate
        /// constant, so each can change on its own.
        /// </summary>
        public const double DEFAULT_SENSITIVITY = 0.15;
        public const double DEFAULT_ANGLE_THRESHOLD = 90;
        public const double DEFAULT_GRAVITY_THRESHOLD_SHAKE = 3;
        public const double DEFAULT_GRAVITY_THRESHOLD_FALL = 0.15;
        /// <summary>
        /// 0 is the underlying value of MotionType.NoMotion, the first member of that enum.
        /// </summary>
        public const int DEFAULT_MOTIONTYPE = 0;

        public const int SERVICE_RUNNING_NOTIFICATION_ID = 10000;

        public const String BROADCAST_MESSAGE_KEY = "broadcast_message";
        public const String NOTIFICATION_BROADCAST_ACTION = "Plugin.MotionDetection.Android.Notification.Action";
    }
}
