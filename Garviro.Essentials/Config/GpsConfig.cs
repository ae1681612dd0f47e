/*
 * Plain settings object for GPS requests: identifier, minimum horizontal distance, request
 * interval and priority.
 */
namespace Garviro.Essentials.Config
{
    public class GpsConfig
    {
        public string Id { get; set; }
        public double MinimumHorizontalDistanceInMeters { get; set; }
        public long LocationRequestIntervalInMilliseconds { get; set; }
        public int Priority { get; set; }
    }
}
