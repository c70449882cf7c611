/*
 * Holds one waypoint symbol's display name, its large and small bitmaps, and the shape group it
 * belongs to. All four values are set once in the constructor and cannot change afterwards.
 */
using System.Windows.Media.Imaging;
using static LorroZo.Models.GPSAssets.Waypoints.WaypointSymbols;

namespace GalteZo.ViewModels
{
    public class WaypointImage
    {
        public string Name { get; }
        public BitmapSource ImageLarge { get; }
        public BitmapSource ImageSmall { get; }
        public eWaypointShape Shape { get; }
        public WaypointImage(string name, BitmapSource imageLarge, BitmapSource imageSmall, eWaypointShape shape)
        {
            Name = name;
            ImageSmall = imageSmall;
            ImageLarge = imageLarge;
            Shape = shape;
        }

        public enum eWaypointShape
        {
            LargeCircle,
            SmallCircle,
            Square,
            Diamond
        }
    }
}
