/*
 * Reports stillness. For each reading it compares every axis with the previous reading, and once
 * all axes have stayed within the sensitivity for longer than the interval it raises NoMotion.
 * With interval 3 s and sensitivity 0.3, 3 s of changes under 0.3 on each axis raise the event,
 * while a 0.4 step on Z restarts the count.
 */
using System;
using System.Diagnostics;
using Garviro.Essentials.Events;
using Garviro.Essentials.Models;

namespace Garviro.Essentials.Manager
{
    class ManDown : IMotionAlgorithm
    {
        readonly double _sensitivity;
        readonly TimeSpan _interval;

        Coordinate? _firstCoordinate;
        Coordinate? _previousCoordinate;

        event EventHandler<MotionEventArgs> MotionEventDetected;


        public ManDown(TimeSpan interval, double sensitivity, EventHandler<MotionEventArgs> motionEventDetected)
        {
            _interval = interval;
            _sensitivity = sensitivity;
            MotionEventDetected = motionEventDetected;

            _firstCoordinate = null;
            _previousCoordinate = null;
        }

        public void ProcessCoordinates(Coordinate coordinate)
        {
            // After construction, Reset or movement, the current reading becomes both the start of
            // the still period and the comparison point.
            if (!_firstCoordinate.HasValue || !_previousCoordinate.HasValue)
            {
                _firstCoordinate = coordinate;
                _previousCoordinate = coordinate;
            }

            var span = coordinate.Timestamp - _firstCoordinate.Value.Timestamp;
            Trace.WriteLine($"{span}");
            if (Math.Abs(_previousCoordinate.Value.X - coordinate.X) > _sensitivity ||
                Math.Abs(_previousCoordinate.Value.Y - coordinate.Y) > _sensitivity ||
                Math.Abs(_previousCoordinate.Value.Z - coordinate.Z) > _sensitivity)
            {
                _firstCoordinate = null;
            }
            else if (span > _interval)
            {
                MotionEventDetected?.Invoke(this, new MotionEventArgs(MotionType.NoMotion));
                // Restarting from this reading means continued stillness reports again after each
                // further interval.
                _firstCoordinate = coordinate;
            }

            _previousCoordinate = coordinate;
        }

        public void Reset()
        {
            _firstCoordinate = null;
            _previousCoordinate = null;
        }
    }
}
