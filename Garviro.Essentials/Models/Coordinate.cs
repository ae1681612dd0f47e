using System;

namespace Garviro.Essentials.Models
{
    /// <summary>
    /// One accelerometer reading in units of g, stamped with the time it was taken.
    /// </summary>
    public struct Coordinate
    {
        public Coordinate(double x, double y, double z, TimeSpan timestamp)
        {
            X = x;
            Y = y;
            Z = z;
            Timestamp = timestamp;
        }

        public double X { get; }
        public double Y { get; }
        public double Z { get; }
        public TimeSpan Timestamp { get; }
    }
}
