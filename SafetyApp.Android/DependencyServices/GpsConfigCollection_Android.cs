/*
 * Holds a fixed table of six GPS settings and hands it to the GpsConfigCollection base. The
 * constructor is private, so Init is the only way to create the instance, and it stores that
 * instance in the static Current. Init must run before Current is read, because nothing else in
 * this class sets it. The table is a static field, so it is built before Init's constructor call
 * passes it on.
 */
namespace SafetyApp.Android.DependencyServices
{
    using System;
    using SafetyApp.Core.Services;
    using Garviro.Essentials.Config;

    public class GpsConfigCollection_Android : GpsConfigCollection
    {
        private GpsConfigCollection_Android() : base(s_configs)
        {
        }

        public static void Init()
        {
            Current = new GpsConfigCollection_Android();
        }

        /// <summary>
        /// Each entry is found by its Id string. Five entries ask for a location every 15 minutes
        /// (900,000 ms); only Default waits 30 minutes (1,800,000 ms). HighSpeed and Home have the
        /// same settings, and so do MediumSpeed and Away.
        /// </summary>
        private static readonly GpsConfig[] s_configs = new[]
        {
                new GpsConfig
                {
                    Id = "HighSpeed",
                    LocationRequestIntervalInMilliseconds = (Int64)TimeSpan.FromMinutes(15).TotalMilliseconds,
                    Priority = 104,
                },
                new GpsConfig
                {
                    Id = "MediumSpeed",
                    LocationRequestIntervalInMilliseconds = (Int64)TimeSpan.FromMinutes(15).TotalMilliseconds,
                    Priority = 102,
                },
                new GpsConfig
                {
                    Id = "LowSpeed",
                    LocationRequestIntervalInMilliseconds = (Int64)TimeSpan.FromMinutes(15).TotalMilliseconds,
                    Priority = 100,
                },
                new GpsConfig
                {
                    Id = "Home",
                    LocationRequestIntervalInMilliseconds = (Int64)TimeSpan.FromMinutes(15).TotalMilliseconds,
                    Priority = 104,
                },
                new GpsConfig
                {
                    Id="Away",
                    LocationRequestIntervalInMilliseconds = (Int64)TimeSpan.FromMinutes(15).TotalMilliseconds,
                    Priority=102,
                },
                new GpsConfig
                {
                    Id="Default",
                    LocationRequestIntervalInMilliseconds = (Int64)TimeSpan.FromMinutes(30).TotalMilliseconds,
                    Priority = 100,
                },
        };
    }
}
