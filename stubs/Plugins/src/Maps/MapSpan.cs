// Stands in for Xamarin.Forms.Maps' MapSpan: the center the map is moved to. The radius only
// zooms the map, and nothing is drawn here.
namespace Xamarin.Forms.Maps
{
    public class MapSpan
    {
        private MapSpan(Position center)
        {
            Center = center;
        }

        public Position Center { get; }

        public static MapSpan FromCenterAndRadius(Position center, Distance radius)
        {
            return new MapSpan(center);
        }
    }
}
