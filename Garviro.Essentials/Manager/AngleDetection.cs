/*
 * Keeps one reference reading and a flag, and recomputes the flag on each reading from the time
 * elapsed since the reference and the turn AngleHelper.CalculateAngle measures; nothing in this
 * class moves the reference after construction.
 */
using System;
using Garviro.Essentials.Helpers;
using Garviro.Essentials.Models;

namespace Garviro.Essentials.Manager
{
    /// <summary>
    /// Flags a tilt larger than AngleThreshold degrees that happens within IntervalThreshold of
    /// FirstCoordinate.
    /// </summary>
    class AngleDetection
    {
        public double AngleThreshold { get; set; }
        public TimeSpan IntervalThreshold { get; set; }
        public Coordinate FirstCoordinate { get; set; }
        public bool ThresholdReached { get; set; }



        public AngleDetection(double angleThreshold, TimeSpan intervalThreshold)
        {
            FirstCoordinate = new Coordinate(0, 0, 0, TimeSpan.FromTicks(0));

            AngleThreshold = angleThreshold;
            IntervalThreshold = intervalThreshold;
            ThresholdReached = false;
        }

        public void ProcessCoordinates(Coordinate currentCoordinate)
        {
            // The && skips the angle computation once a reading is too late. A reading that fails
            // either test clears the flag, so the flag describes only the latest reading.
            if (currentCoordinate.Timestamp - FirstCoordinate.Timestamp < IntervalThreshold &&
               AngleHelper.CalculateAngle(FirstCoordinate, currentCoordinate) > AngleThreshold)
            {
                ThresholdReached = true;
            }
            else
            {
                ThresholdReached = false;
            }
        }
    }
}
