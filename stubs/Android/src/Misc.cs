// Stands in for Mono.Android's Android.Media (MediaRecorder), Android.Locations (Location),
// Android.Util (Log), Android.Runtime (RegisterAttribute) and AndroidX.Core.App
// (NotificationCompat).
using System;
using System.IO;

namespace Android.Media
{
    public enum AudioSource
    {
        Default = 0,
        Mic = 1
    }

    public enum OutputFormat
    {
        Default = 0,
        ThreeGpp = 1,
        Mpeg4 = 2
    }

    public enum AudioEncoder
    {
        Default = 0,
        AmrNb = 1,
        Aac = 3
    }

    /// <summary>
    /// Records what the device's microphone hears (DeviceFeed.MicrophoneInput, else silence: one
    /// byte a sample for the time recorded) into the output file between Start and Stop.
    /// </summary>
    public class MediaRecorder : Java.Lang.Object
    {
        private string _path;
        private bool _recording;
        private int _samplingRate = 8000;
        private DateTime _started;

        /// <summary>
        /// Source, format and encoder are all ignored, so the file holds the raw bytes with no
        /// container header, whatever format was asked for.
        /// </summary>
        public void SetAudioSource(AudioSource source)
        {
        }

        public void SetOutputFormat(OutputFormat format)
        {
        }

        public void SetAudioEncoder(AudioEncoder encoder)
        {
        }

        public void SetAudioSamplingRate(int samplingRate) => _samplingRate = samplingRate;

        public void SetOutputFile(string path) => _path = path;

        public void Prepare()
        {
            if (_path == null)
            {
                throw new InvalidOperationException("No output file set.");
            }
        }

        public void Start()
        {
            File.WriteAllBytes(_path, Array.Empty<byte>());
            _started = DateTime.UtcNow;
            _recording = true;
            DeviceFeed.Report("microphone", "recording");
        }

        public void Stop()
        {
            if (!_recording)
            {
                throw new InvalidOperationException("Stop called before Start.");
            }
            // Recording for 3 s at the default 8000 Hz writes 24,000 zero bytes. Android throws
            // IllegalStateException here rather than InvalidOperationException.
            File.WriteAllBytes(_path, DeviceFeed.MicrophoneInput ?? new byte[(int)((DateTime.UtcNow - _started).TotalSeconds * _samplingRate)]);
            _recording = false;
            DeviceFeed.Report("microphone", "stopped");
        }

        public void Reset()
        {
            // Only the path is cleared; a recording still in progress stays marked as recording.
            _path = null;
        }

        /// <summary>
        /// Frees the microphone, which a recorder still recording held.
        /// </summary>
        public void Release()
        {
            if (_recording)
            {
                _recording = false;
                DeviceFeed.Report("microphone", "released");
            }
        }
    }
}

namespace Android.Locations
{
    public class Location : Java.Lang.Object
    {
        public Location(string provider)
        {
            Provider = provider;
        }

        public string Provider { get; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public double Altitude { get; set; }
        public float Accuracy { get; set; }
        public float VerticalAccuracyMeters { get; set; }
        public float Speed { get; set; }
        public float Bearing { get; set; }

        /// <summary>
        /// Milliseconds since 1970-01-01 UTC.
        /// </summary>
        public long Time { get; set; }

        public override string ToString() => $"Location[{Provider} {Latitude:F6},{Longitude:F6} acc={Accuracy}]";
    }
}

namespace Android.Util
{
    public static class Log
    {
        public static int Debug(string tag, string msg) => Write("D", tag, msg);

        public static int Info(string tag, string msg) => Write("I", tag, msg);

        public static int Error(string tag, string msg) => Write("E", tag, msg);

        private static int Write(string level, string tag, string msg)
        {
            System.Diagnostics.Trace.WriteLine($"{level}/{tag}: {msg}");
            // This always returns 0, whereas Android's Log returns the number of bytes written.
            return 0;
        }
    }
}

namespace Android.Runtime
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface | AttributeTargets.Method)]
    public sealed class RegisterAttribute : Attribute
    {
        public RegisterAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }
}

namespace AndroidX.Core.App
{
    public static partial class NotificationCompat
    {
        public partial class Builder : Android.App.Notification.Builder
        {
            public Builder(Android.Content.Context context) : base(context)
            {
            }

            public Builder(Android.Content.Context context, string channelId) : base(context, channelId)
            {
            }
        }
    }
}
