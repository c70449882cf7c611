/*
 * A raster tile whose Uri points at the MBTiles file it was found in, not at a separate image per
 * tile.
 */
using System;
using System.Data.SQLite;

namespace GalteZo.MapTiles
{
    public class MBTilesTile : RasterTile
    {
        public MBTilesTile(string imageFilename, int zoomLevel, int x, int y) : base(zoomLevel, x, y)
        {
            Uri = new Uri(imageFilename);
        }
    }
}
