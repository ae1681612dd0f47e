// Stands in for Xamarin.Forms.Maps' Map: a plain view that keeps the region it was moved to; nothing is drawn.
namespace Xamarin.Forms.Maps
{
    public class Map : View
    {
        public Map(MapSpan region)
        {
            MoveToRegion(region);
        }

        public bool IsShowingUser { get; set; }

        public bool HasZoomEnabled { get; set; }

        public MapSpan VisibleRegion { get; private set; }

        public void MoveToRegion(MapSpan mapSpan)
        {
            VisibleRegion = mapSpan;
        }
    }
}
