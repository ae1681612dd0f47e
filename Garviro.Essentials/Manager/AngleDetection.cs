using System;
using Garviro.Essentials.Helpers;
using Garviro.Essentials.Models;

namespace Garviro.Essentials.Manager
{
    /// <summary>
    /// Flags a tilt larger than AngleTreshold degrees that happens within IntervalTreshold of
    /// FirstCoordinate.
    /// </summary>
    class AngleDetection
    {
        public double AngleTreshold { get; set; }
        public TimeSpan IntervalTreshold { get; set; }
        public Coordinate FirstCoordinate { get; set; }
        public bool TresholdReached { get; set; }



        public AngleDetection(double angleTreshold, TimeSpan intervalTreshold)
        {
            // A zero timestamp makes the interval check fail until FirstCoordinate is replaced, so
            // the flag stays false at first.
            FirstCoordinate = new Coordinate(0, 0, 0, TimeSpan.FromTicks(0));

            AngleTreshold = angleTreshold;
            IntervalTreshold = intervalTreshold;
            TresholdReached = false;
        }

        public void ProcessCoordinates(Coordinate currentCoordinate)
        {
            // Both conditions must hold; a large tilt reached too slowly resets the flag to false.
            if (currentCoordinate.Timestamp - FirstCoordinate.Timestamp < IntervalTreshold &&
               AngleHelper.CalculateAngle(FirstCoordinate, currentCoordinate) > AngleTreshold)
            {
                TresholdReached = true;
            }
            else
            {
                TresholdReached = false;
            }
        }
    }
}
