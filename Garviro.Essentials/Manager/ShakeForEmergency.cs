/*
 * Counts acceleration peaks above the shake threshold and raises ShakeToEmergency on the fourth
 * counted peak. Peaks closer than 300 ms to the last counted one are ignored, a gap over 2 s
 * restarts the count, and any reading under 1 clears it.
 */
using System;
using Garviro.Essentials.Events;
using Garviro.Essentials.Helpers;
using Garviro.Essentials.Models;

namespace Garviro.Essentials.Manager
{
    class ShakeForEmergency : IMotionAlgorithm
    {
        readonly double _gravityThresholdShake = 2.7;
        readonly TimeSpan _shakeSlopTime = TimeSpan.FromMilliseconds(300);
        readonly TimeSpan _shakeCountResetTime = TimeSpan.FromMilliseconds(2000);
        TimeSpan _shakeTimestamp = TimeSpan.FromTicks(0);

        int _shakeCount = 0;
        const int ShakeThreshold = 3;
        event EventHandler<MotionEventArgs> MotionEventDetected;


        public ShakeForEmergency(double gravityThresholdShake, EventHandler<MotionEventArgs> motionEventDetected)
        {
            _gravityThresholdShake = gravityThresholdShake;
            MotionEventDetected = motionEventDetected;
        }

        public void ProcessCoordinates(Coordinate coordinate)
        {
            var acceleration = AngleHelper.VectorLength(coordinate.X, coordinate.Y, coordinate.Z);
            if (acceleration > _gravityThresholdShake)
            {
                var now = coordinate.Timestamp;

                // ignore shake events too close to each other (300ms)
                if (_shakeTimestamp + _shakeSlopTime > now)
                {
                    // Ignored peaks leave the timestamp alone, so a sustained peak counts at most
                    // once per 300 ms.
                    return;
                }

                // reset the shake count after (2s)
                if (_shakeTimestamp + _shakeCountResetTime < now)
                {
                    _shakeCount = 0;
                }

                _shakeTimestamp = now;
                _shakeCount++;


                // Greater than 3 means the fourth peak. Peaks at 0, 0.5, 1.0 and 1.5 s, with no
                // reading under 1 between them, count 1 to 4 and raise the event, and the count
                // then restarts.
                if (_shakeCount > ShakeThreshold)
                {
                    MotionEventDetected?.Invoke(this, new MotionEventArgs(MotionType.ShakeToEmergency));
                    _shakeCount = 0;
                }
            }
            else if (acceleration < 1)
            {
                _shakeCount = 0;
            }
        }
    }
}
