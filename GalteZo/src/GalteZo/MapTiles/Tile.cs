/*
 * Identifies a web Mercator tile by zoom level and X/Y index, with Y counted from the north, and
 * converts between coordinates and tile indices.
 */
using LorroZo.Core.Geo.Geometry;
using System;

namespace GalteZo.MapTiles
{
    public class Tile
    {
        public readonly int ZoomLevel;
        public readonly int X;
        public readonly int Y;

        public Tile(int zoomLevel, int x, int y)
        {
            ZoomLevel = zoomLevel;
            X = x;
            Y = y;
            // The geographic extent is computed once here and kept with the tile.
            Extent = ExtentForTileIndex(zoomLevel, x, y);
        }

        public GeographicExtent Extent { get; }

        /// <summary>
        /// Truncates toward zero to get the index of the tile that contains the point. For example,
        /// longitude 0 and latitude 0 at zoom 2 give X = 180/360*4 = 2 and Y = (1 - 0)/2*4 = 2.
        /// </summary>
        public static void LocationToTileIndex(double longitude, double latitude, int zoom, out int tileX,
            out int tileY)
        {
            tileX = (int)((longitude + 180) / 360 * (1 << zoom));
            tileY = (int)((1 - Math.Log(Math.Tan(latitude * Math.PI / 180) +
                                       1 / Math.Cos(latitude * Math.PI / 180)) / Math.PI) / 2 * (1 << zoom));
        }

        /// <summary>
        /// Same calculation as MbTiles.ExtentForTile: the longitude edges are tileX/2^zoom of the
        /// 360-degree span, and the latitude edges come from the inverse Mercator projection of the
        /// tile's top and bottom rows.
        /// </summary>
        public static GeographicExtent ExtentForTileIndex(int zoom, int tileX, int tileY)
        {
            var minLatitude = Math.Asin(Math.Tanh(Math.PI - 2 * Math.PI * (tileY + 1) / Math.Pow(2.0, zoom)));
            var maxLatitude = Math.Asin(Math.Tanh(Math.PI - 2 * Math.PI * tileY / Math.Pow(2.0, zoom)));
            var minLatitudeDecimalDegs = minLatitude / (Math.PI / 180);
            var maxLatitudeDecimalDegs = maxLatitude / (Math.PI / 180);
            var minLongitude = tileX / Math.Pow(2.0, zoom) * 360.0 - 180.0;
            var maxLongitude = (tileX + 1) / Math.Pow(2.0, zoom) * 360.0 - 180.0;
            return new GeographicExtent()
            {
                MinLongitude = minLongitude,
                MaxLatitude = maxLatitudeDecimalDegs,
                MaxLongitude = maxLongitude,
                MinLatitude = minLatitudeDecimalDegs
            };
        }
    }
}
