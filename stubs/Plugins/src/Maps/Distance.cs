// Stands in for Xamarin.Forms.Maps' Distance: a length kept in meters.
namespace Xamarin.Forms.Maps
{
    public struct Distance
    {
        private const double METERS_PER_MILE = 1609.344;

        public Distance(double meters)
        {
            Meters = meters;
        }

        public double Meters { get; }

        public static Distance FromMiles(double miles)
        {
            return new Distance(miles * METERS_PER_MILE);
        }
    }
}
