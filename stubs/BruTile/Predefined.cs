// Stand-in for BruTile.Predefined.GlobalSphericalMercator: the web-mercator (EPSG:3857) 256-pixel tile grid.
namespace BruTile.Predefined
{
    public class GlobalSphericalMercator : TileSchema
    {
        private const double HalfWorld = 20037508.342789244;

        public GlobalSphericalMercator(int minZoomLevel = 0, int maxZoomLevel = 19, YAxis yAxis = YAxis.OSM, string format = "png", string name = "GlobalSphericalMercator")
        {
            Name = name;
            Srs = "EPSG:3857";
            Format = format;
            YAxis = yAxis;
            Extent = new Extent(-HalfWorld, -HalfWorld, HalfWorld, HalfWorld);
            // Level z: 2^z by 2^z tiles of 256 pixels across the world; level key = zoom number.
            for (var z = minZoomLevel; z <= maxZoomLevel; z++)
            {
                var count = 1L << z;
                var upp = 2 * HalfWorld / (256.0 * count);
                Resolutions[z] = new Resolution(z, upp, 256, 256, -HalfWorld, HalfWorld, count, count);
            }
        }
    }
}
