// The phone's accelerometer for the host: single readings, or short recorded motions (a shake, a
// fall, lying still) fed at the sensor's pace.
using System;
using System.Threading;
using Android;

namespace LanriNo.AndroidHost
{
    internal static class Motion
    {
        private const double G = 9.81;

        /// <summary>
        /// X Y Z [N] (m/s², N readings 50 ms apart), or shake|fall|still [SECONDS].
        /// </summary>
        public static void Feed(string[] args)
        {
            double seconds = args.Length > 1 ? double.Parse(args[1]) : 0;
            switch (args[0])
            {
                case "shake":
                    // Hard swings of 4 g along x, five a second.
                    for (int i = 0; i < Math.Max(seconds, 2) * 5; i++)
                    {
                        Repeat(1, 200, i % 2 == 0 ? 4 * G : -4 * G, 0, 0);
                    }
                    break;
                case "fall":
                    // Upright, a short free fall, an impact of about 4 g, then lying flat and still.
                    Repeat(15, 50, 0, G, 0);
                    Repeat(3, 50, 0, 0.2, 0);
                    Repeat(1, 50, 0, -4 * G, 2 * G);
                    Repeat((int)(Math.Max(seconds, 4) * 10), 100, 0, -G, 0.5);
                    break;
                case "still":
                    Repeat((int)(Math.Max(seconds, 1) * 10), 100, 0, 0, G);
                    break;
                default:
                    Repeat(args.Length > 3 ? int.Parse(args[3]) : 1, 50, double.Parse(args[0]), double.Parse(args[1]), double.Parse(args[2]));
                    break;
            }
        }

        private static void Repeat(int count, int pauseMilliseconds, double x, double y, double z)
        {
            for (int i = 0; i < count; i++)
            {
                DeviceFeed.FeedAccelerometer(x, y, z);
                Thread.Sleep(pauseMilliseconds);
            }
        }
    }
}
