// The phone's accelerometer for the host: single readings, or short recorded motions (a shake, a
// fall, lying still) fed at the sensor's rate.
using System;
using System.Threading;
using Android;

namespace LanriNo.AndroidHost
{
    internal static class Motion
    {
        private const double Gravity = 9.81;

        /// <summary>
        /// X Y Z [N] (m/s², N readings 20 ms apart), or shake|fall|still [SECONDS].
        /// </summary>
        public static void Feed(string[] args)
        {
            double seconds = args.Length > 1 ? double.Parse(args[1]) : 0;
            switch (args[0])
            {
                case "shake":
                    // A hard shake: about 3 g back and forth along x, four swings a second.
                    Repeat(Math.Max(seconds, 2), t => (3 * Gravity * Math.Sin(t * 8 * Math.PI), 0, Gravity));
                    break;
                case "fall":
                    // Free fall for 0.4 s, an impact of about 6 g, then lying flat and still.
                    Repeat(0.4, t => (0, 0, 0.3));
                    Repeat(0.1, t => (2 * Gravity, 1 * Gravity, 6 * Gravity));
                    Repeat(Math.Max(seconds, 2), t => (0, 0, Gravity));
                    break;
                case "still":
                    Repeat(Math.Max(seconds, 1), t => (0, 0, Gravity));
                    break;
                default:
                    double x = double.Parse(args[0]), y = double.Parse(args[1]), z = double.Parse(args[2]);
                    int count = args.Length > 3 ? int.Parse(args[3]) : 1;
                    Repeat(count * 0.02, t => (x, y, z));
                    break;
            }
        }

        private static void Repeat(double seconds, Func<double, (double X, double Y, double Z)> reading)
        {
            for (double t = 0; t < seconds - 1e-9; t += 0.02)
            {
                (double x, double y, double z) = reading(t);
                DeviceFeed.FeedAccelerometer(x, y, z);
                Thread.Sleep(20);
            }
        }
    }
}
