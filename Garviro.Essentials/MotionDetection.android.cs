/*
 * Exposes man-down inactivity, shake and fall-impact detection as static calls that forward to one
 * shared broadcast receiver created in the static constructor. Each public Start or Stop method
 * calls a private platform method, which calls the matching receiver method, so every feature acts
 * on the same receiver object. Motion events from the receiver are raised again through the static
 * MotionEventDetected event, with the receiver kept as sender.
 */
using System;
using Garviro.Essentials.Events;
using Garviro.Essentials.Manager;
using Garviro.Essentials.PlatformSpecificAndroid;

namespace Garviro.Essentials
{
    public static class MotionDetection
    {
        /// <summary>
        /// Created once per type initialization; stopping one feature or all services goes through
        /// this same instance that the other features use.
        /// </summary>
        private static readonly MotionDetectionBroadcastReceiver s_broadcastReceiver;

        static MotionDetection()
        {
            s_broadcastReceiver = new MotionDetectionBroadcastReceiver();
            // Subscribed once and never removed, so handlers on MotionEventDetected receive events
            // from any feature started later.
            s_broadcastReceiver.MotionEventDetected += BroadcastReceiver_MotionEventDetected;
        }

        /// <summary>
        /// The null-conditional invoke drops events that arrive while nothing is subscribed.
        /// </summary>
        public static event EventHandler<MotionEventArgs> MotionEventDetected;

        public static void StartManDown(TimeSpan inactivePeriod, double sensitivity = 0.15)
        {
            StartManDownPlatform(inactivePeriod, sensitivity);
        }

        public static void StopManDown()
        {
            StopManDownPlatform();
        }

        public static void StartShakeForEmergency(double gravityThresholdShake = 3d)
        {
            StartShakeForEmergencyPlatform(gravityThresholdShake);
        }

        public static void StopShakeForEmergency()
        {
            StopShakeForEmergencyPlatform();
        }

        public static void StartFallDetection(double gravityThresholdFall = 0.05, double angleThreshold = 120d)
        {
            StartFallDetectionPlatform(gravityThresholdFall, angleThreshold);
        }

        public static void StopFallDetection()
        {
            StopFallDetectionPlatform();
        }

        /// <summary>
        /// Forwards to the receiver's own StopAllServices rather than calling the three separate
        /// Stop methods.
        /// </summary>
        public static void StopAllServices()
        {
            StopAllServicesPlatform();
        }

        public static MotionManager RetrieveManager()
        {
            return RetrieveManagerPlatform();
        }

        private static void StartManDownPlatform(TimeSpan interval, double sensitivity)
        {
            s_broadcastReceiver.StartNoMotion(interval, sensitivity);
        }

        private static void StopManDownPlatform()
        {
            s_broadcastReceiver.StopNoMotion();
        }

        private static void StartShakeForEmergencyPlatform(double gravityThreshold)
        {
            s_broadcastReceiver.StartShake(gravityThreshold);
        }

        private static void StopShakeForEmergencyPlatform()
        {
            s_broadcastReceiver.StopShake();
        }

        private static void StartFallDetectionPlatform(double gravityThresholdFall, double angleThreshold)
        {
            s_broadcastReceiver.StartFallImpact(gravityThresholdFall, angleThreshold);
        }

        private static void StopFallDetectionPlatform()
        {
            s_broadcastReceiver.StopFallImpact();
        }

        private static void StopAllServicesPlatform()
        {
            s_broadcastReceiver.StopAllServices();
        }

        private static MotionManager RetrieveManagerPlatform()
        {
           // RetrieveManager never returns a manager here; every call ends in this
           // NotSupportedException.
           throw new NotSupportedException();
        }

        private static void BroadcastReceiver_MotionEventDetected(object sender, MotionEventArgs e)
        {
            MotionEventDetected?.Invoke(sender, e);
        }
    }
}
