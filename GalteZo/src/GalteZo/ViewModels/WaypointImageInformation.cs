/*
 * Describes where one symbol's images are stored. The name is the enum member's text, and both
 * pack-URI resource paths are built from it each time they are read.
 */
using static LorroZo.Models.GPSAssets.Waypoints.WaypointSymbols;

namespace GalteZo.ViewModels
{
    public class WaypointImageInformation
    {
        private const string ResourceBase = "pack://application:,,,/Resources/Images/Waypoints/";
        public string Name { get; }
        /// <summary>
        /// For a symbol whose name is N, this gives …/Waypoints/30PX/N30.png, and the small one
        /// gives …/16PX/N16.png.
        /// </summary>
        public string ResourceNameLarge { get { return ResourceBase + "30PX/" +  Name + "30.png"; } }
        public string ResourceNameSmall { get { return ResourceBase + "16PX/" + Name + "16.png"; } }
        public eLowranceWaypointSymbol Symbol { get; }
        public readonly WaypointImage.eWaypointShape Shape;

        public WaypointImageInformation(eLowranceWaypointSymbol symbol, WaypointImage.eWaypointShape shape)
        {
            Symbol = symbol;
            Name = symbol.ToString();
            Shape = shape;
        }
    }
}
