/*
 * Runs two phases on each reading. While no free-fall window is open, readings fill a one-second
 * queue whose average becomes the upright reference. A reading whose magnitude falls below the
 * acceleration threshold opens a window, and readings inside it go to an inner ManDown instead.
 * When ManDown reports stillness through the inner event, the handler compares the reference with
 * the latest reading. It raises the caller's event if the tilt is large enough, then resets so the
 * queue refills.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Garviro.Essentials.Events;
using Garviro.Essentials.Helpers;
using Garviro.Essentials.Models;

namespace Garviro.Essentials.Manager
{
    /// <summary>
    /// Fall detection: a reading below the acceleration threshold opens a window in which ManDown
    /// watches for stillness; stillness combined with a tilt from the pre-fall average raises
    /// FallAndImpact.
    /// </summary>
    class FallDetection : IMotionAlgorithm
    {
        double _acceleration;
        readonly double _accelerationThreshold;
        readonly double _angleThreshold;
        readonly double _manDownTimeThreshold;
        readonly Queue<Coordinate> _storedCoordinates;
        readonly ManDown _manDown;
        Coordinate _currentCoordinate;
        /// <summary>
        /// Average of the queue: the orientation before the fall that the tilt is measured against.
        /// </summary>
        Coordinate _firstCoordinate;
        Coordinate _accelerationCoordinate;

        event EventHandler<MotionEventArgs> MotionEventDetected;
        event EventHandler<MotionEventArgs> InnerMotionEventDetected;

        public FallDetection(double accelerationThreshold, double angleThreshold, double manDownTimeThreshold, double manDownSensitivity, EventHandler<MotionEventArgs> motionEventDetected)
        {
            _accelerationThreshold = accelerationThreshold;
            MotionEventDetected = motionEventDetected;
            _angleThreshold = angleThreshold;
            _manDownTimeThreshold = manDownTimeThreshold;
            _storedCoordinates = new Queue<Coordinate>();


            // Subscribing before building ManDown matters: ManDown keeps the delegate
            // InnerMotionEventDetected holds at that moment, so subscribing afterwards would leave
            // it with none.
            InnerMotionEventDetected += FallDetection_InnerMotionEventDetected;

            _manDown = new ManDown(TimeSpan.FromMilliseconds(manDownTimeThreshold), manDownSensitivity, InnerMotionEventDetected);

            //start with unreachable date
            _accelerationCoordinate = new Coordinate(0, 0, 0, TimeSpan.FromTicks(0));
        }

        void FallDetection_InnerMotionEventDetected(object sender, MotionEventArgs e)
        {
            var angle = AngleHelper.CalculateAngle(_firstCoordinate, _currentCoordinate);

            if (NormalizeAngle(angle) > _angleThreshold)
            {
                Trace.WriteLine($"Man Down: angle={angle}");
                MotionEventDetected?.Invoke(this, new MotionEventArgs(MotionType.FallAndImpact));
            }
            // Reset runs whether or not the tilt passed, closing the window and clearing the
            // reference so the next readings rebuild it.
            ResetAlgorithm();
        }

        public void ProcessCoordinates(Coordinate coordinate)
        {
            _currentCoordinate = coordinate;

            _acceleration = AngleHelper.VectorLength(coordinate.X, coordinate.Y, coordinate.Z);

            // A free-fall reading (below the threshold) opens the window from its timestamp;
            // later readings keep it open until it runs out.
            if (_acceleration < _accelerationThreshold)
            {
                _accelerationCoordinate = coordinate;
                // Each further free-fall reading moves the window start and restarts ManDown's
                // stillness timing.
                _manDown.Reset();
            }

            // The window lasts the stillness time plus 2 s, so 3000 ms gives 5 s in ticks. It is
            // compared with the current clock; MotionManager stamps readings with
            // DateTimeOffset.Now ticks, so both values are on one scale.
            var intervalTime = TimeSpan.FromSeconds(_manDownTimeThreshold / 1000 + 2).Ticks;
            if (DateTimeOffset.Now.Ticks - _accelerationCoordinate.Timestamp.Ticks < intervalTime)
            {
                _manDown.ProcessCoordinates(coordinate);
            }
            else
            {
                StoreCoordinate(coordinate);
            }
        }

        void StoreCoordinate(Coordinate coordinate)
        {
            _storedCoordinates.Enqueue(coordinate);
            // The loop stops at the latest at the newest reading, whose own difference is zero, so
            // the queue is never empty and MovingAverage never divides by zero. Readings at 0.0,
            // 0.6 and 1.2 s leave only those at 0.6 and 1.2 s.
            while (coordinate.Timestamp - _storedCoordinates.First().Timestamp > TimeSpan.FromSeconds(1))
            {
                _storedCoordinates.Dequeue();
            }
            _firstCoordinate = MovingAverage(_storedCoordinates);
        }

        Coordinate MovingAverage(Queue<Coordinate> collection)
        {
            var sumX = 0.0;
            var sumY = 0.0;
            var sumZ = 0.0;
            foreach (var item in collection)
            {
                sumX += item.X;
                sumY += item.Y;
                sumZ += item.Z;
            }
            var count = collection.Count;
            return new Coordinate((sumX / count), (sumY / count), (sumZ / count), collection.First().Timestamp);
        }

        void ResetAlgorithm()
        {
            _storedCoordinates.Clear();
            _accelerationCoordinate = new Coordinate(0, 0, 0, TimeSpan.FromTicks(0));
        }

        double NormalizeAngle(double angle)
        {
            return angle % 360;
        }
    }
}
