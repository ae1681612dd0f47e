/*
 * Turns accelerometer readings into motion events. Each Start method starts the sensor if no
 * algorithm runs yet and adds its algorithm unless one of that type is present. Each reading is
 * scaled on Android, stamped with the current time and passed to every active algorithm, whose
 * events surface through MotionEventDetected. Each Stop method removes its algorithm type and
 * stops the sensor once none remain, so IsListening tracks whether any algorithm is active.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Plugin.DeviceSensors;
using Plugin.DeviceSensors.Shared;
using Garviro.Essentials.Events;
using Garviro.Essentials.Models;
using Xamarin.Essentials;

namespace Garviro.Essentials.Manager
{
    public class MotionManager
    {
        /// <summary>
        /// At most one algorithm of each type, since the Start methods check for an existing one
        /// before adding.
        /// </summary>
        readonly List<IMotionAlgorithm> _algorithms;

        const double GRAVITY = 9.81;
        /// <summary>
        /// Stillness period in milliseconds and per-axis sensitivity for the ManDown that fall
        /// detection runs inside its window.
        /// </summary>
        const double ManDownTimeThreshold = 3000;
        const double ManDownSensitivity = 0.3;

        public MotionManager()
        {
            _algorithms = new List<IMotionAlgorithm>();
        }

        public bool IsListening => _algorithms.Count != 0;
        public event EventHandler<MotionEventArgs> MotionEventDetected;

        void AddCoordinates(double x, double y, double z)
        {
            // Timestamps are wall-clock ticks, the scale FallDetection compares against
            // DateTimeOffset.Now.
            var coordinates = new Coordinate(x, y, z, TimeSpan.FromTicks(DateTimeOffset.Now.Ticks));
            foreach (var algorithm in _algorithms)
            {
                algorithm.ProcessCoordinates(coordinates);
            }
        }

        public MotionManager RetrieveManager()
        {
            return this;
        }


        #region Start/Stop Api

        /// <summary>
        /// Start a fall detection service
        /// </summary>
        /// <param name="gravityThreshold"></param>
        /// <param name="angleThreshold"></param>
        public void StartFallImpact(double gravityThreshold, double angleThreshold)
        {
            // The check comes before the Add, because adding first would make IsListening true and
            // the sensor would never start.
            if (!IsListening)
            {
                StartAccelerometer();
            }

            if (!_algorithms.OfType<FallDetection>().Any())
            {
                // The algorithm raises through MotionEventDetected as it is when it raises, so
                // handlers added or removed later are followed.
                _algorithms.Add(new FallDetection(gravityThreshold, angleThreshold, ManDownTimeThreshold, ManDownSensitivity, (s, e) => MotionEventDetected?.Invoke(s, e)));
            }
        }

        /// <summary>
        /// Start no motion detection
        /// </summary>
        /// <param name="interval"></param>
        public void StartNoMotion(TimeSpan interval, double sensitivity)
        {
            if (!IsListening)
            {
                StartAccelerometer();
            }

            if (!_algorithms.OfType<ManDown>().Any())
            {
                _algorithms.Add(new ManDown(interval, sensitivity, (s, e) => MotionEventDetected?.Invoke(s, e)));
            }
        }

        /// <summary>
        /// Start ShakeDetection
        /// </summary>
        /// <param name="gravityThresholdShake"></param>
        public void StartShake(double gravityThresholdShake)
        {
            if (!IsListening)
            {
                StartAccelerometer();
            }

            if (!_algorithms.OfType<ShakeForEmergency>().Any())
            {
                _algorithms.Add(new ShakeForEmergency(gravityThresholdShake, (s, e) => MotionEventDetected?.Invoke(s, e)));
            }
        }

        public void StopAllServices()
        {
            StopFallImpact();
            StopNoMotion();
            StopShake();
            StopAccelerometer();
        }

        public void StopFallImpact()
        {
            if (_algorithms.OfType<FallDetection>().Any())
            {
                _algorithms.RemoveAll(x => x.GetType() == typeof(FallDetection));
            }

            // The sensor stops only when the last algorithm has gone, so stopping one service
            // leaves the others running.
            if (!IsListening)
            {
                StopAccelerometer();
            }
        }

        public void StopNoMotion()
        {
            if (_algorithms.OfType<ManDown>().Any())
            {
                _algorithms.RemoveAll(x => x.GetType() == typeof(ManDown));
            }

            if (!IsListening)
            {
                StopAccelerometer();
            }
        }

        public void StopShake()
        {
            if (_algorithms.OfType<ShakeForEmergency>().Any())
            {
                _algorithms.RemoveAll(x => x.GetType() == typeof(ShakeForEmergency));
            }

            if (!IsListening)
            {
                StopAccelerometer();
            }
        }

        #endregion

        #region Private Api

        void StartAccelerometer()
        {
            var accelerometer = CrossDeviceSensors.Current.Accelerometer;
            // On an unsupported device nothing is attached, yet the Start methods still add their
            // algorithm, so IsListening turns true without readings arriving.
            if (accelerometer.IsSupported)
            {
                accelerometer.OnReadingChanged += Accelerometer_OnReadingChanged;
                accelerometer.StartReading(-1);
            }
        }

        void StopAccelerometer()
        {
            var accelerometer = CrossDeviceSensors.Current.Accelerometer;
            if (accelerometer.IsSupported)
            {
                accelerometer.OnReadingChanged -= Accelerometer_OnReadingChanged;
                accelerometer.StopReading();
            }
        }

        void Accelerometer_OnReadingChanged(object sender, DeviceSensorReadingEventArgs<VectorReading> e)
        {
            NormalizeCoordinatesForAndroid(e.Reading);
        }

        void NormalizeCoordinatesForAndroid(VectorReading reading)
        {
            // Android readings are divided by 9.81, so (0, 0, 9.81) becomes (0, 0, 1), the scale
            // of one g. Other platforms pass through unchanged, and the detectors' thresholds
            // apply to the result.
            if (DeviceInfo.Platform == DevicePlatform.Android)
            {
                AddCoordinates(reading.X / GRAVITY, reading.Y / GRAVITY, reading.Z / GRAVITY);
            }
            else
            {
                AddCoordinates(reading.X, reading.Y, reading.Z);
            }
        }

        #endregion
    }
}
