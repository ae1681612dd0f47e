// Stands in for Xamarin.Forms.Maps' Distance: a map radius, which only zooms the map (MapSpan).
namespace Xamarin.Forms.Maps
{
    public struct Distance
    {
        public static Distance FromMiles(double miles)
        {
            return new Distance();
        }
    }
}
