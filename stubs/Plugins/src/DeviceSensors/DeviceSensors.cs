// Stands in for Plugin.DeviceSensors: the accelerometer, whose readings are the ones the host
// feeds the device (DeviceFeed.FeedAccelerometer), passed on while reading is started.
using System;
using Android;
using Plugin.DeviceSensors.Shared;

namespace Plugin.DeviceSensors.Shared
{
    public class VectorReading
    {
        public VectorReading(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public double X { get; }
        public double Y { get; }
        public double Z { get; }
    }

    public class DeviceSensorReadingEventArgs<TReading> : EventArgs
    {
        public DeviceSensorReadingEventArgs(TReading reading)
        {
            Reading = reading;
        }

        public TReading Reading { get; }
    }

    public interface IDeviceSensor<TReading>
    {
        bool IsSupported { get; }

        event EventHandler<DeviceSensorReadingEventArgs<TReading>> OnReadingChanged;

        void StartReading(int readingRate = -1);

        void StopReading();
    }
}

namespace Plugin.DeviceSensors
{
    public interface IDeviceSensors
    {
        IDeviceSensor<VectorReading> Accelerometer { get; }
    }

    public static class CrossDeviceSensors
    {
        public static IDeviceSensors Current { get; } = new DeviceSensorsImplementation();

        private sealed class DeviceSensorsImplementation : IDeviceSensors
        {
            public IDeviceSensor<VectorReading> Accelerometer { get; } = new AccelerometerSensor();
        }

        private sealed class AccelerometerSensor : IDeviceSensor<VectorReading>
        {
            private bool _reading;

            public AccelerometerSensor()
            {
                DeviceFeed.AccelerometerFed += (x, y, z) =>
                {
                    if (_reading)
                    {
                        OnReadingChanged?.Invoke(this, new DeviceSensorReadingEventArgs<VectorReading>(new VectorReading(x, y, z)));
                    }
                };
            }

            public bool IsSupported => DeviceFeed.HasAccelerometer;

            public event EventHandler<DeviceSensorReadingEventArgs<VectorReading>> OnReadingChanged;

            /// <summary>
            /// readingRate is ignored here, so readings arrive only as often as the host feeds
            /// them, whereas Plugin.DeviceSensors uses it to set how often the platform sensor
            /// reports.
            /// </summary>
            public void StartReading(int readingRate = -1) => _reading = true;

            public void StopReading() => _reading = false;
        }
    }
}
