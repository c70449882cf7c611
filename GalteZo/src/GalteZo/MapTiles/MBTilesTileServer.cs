/*
 * Chooses which MBTiles tiles cover a view and passes them to a loader for their images.
 * ServeTiles estimates a zoom level from the view's width and longitude span. It then steps down
 * one level at a time until the file has tiles in the view's tile range, and returns that level's
 * tiles with north-counted rows. LoadTiles starts background loading, while LoadTilesSync fills in
 * the images before returning.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Globalization;
using System.Windows;
using LorroZo.Core.Geo.Geometry;

namespace GalteZo.MapTiles
{
    public class MBTilesTileServer
    {
        private readonly        MbTiles           _mbtiles;
        protected MBTilesTileLoader _tile_loader;

        public void LoadTiles(List<MBTilesTile> tiles)
        {
            _tile_loader.CancelGetTiles();
            _tile_loader.BeginGetTiles(tiles);
        }

        public void LoadTilesSync(List<MBTilesTile> tiles)
        {
            _tile_loader.LoadTilesSync(tiles);
        }

        public MBTilesTileServer(MBTilesTileLoader loader, MbTiles mbtiles)
        {
            _tile_loader = loader;
            _mbtiles     = mbtiles;
        }

        /// <summary>
        /// Returns an empty list when the file did not open, when the extent is null, or when no
        /// level from the estimate down to 1 has tiles in range.
        /// </summary>
        public List<MBTilesTile> ServeTiles(GeographicExtent extent, Size render_size)
        {
            var ret = new List<MBTilesTile>();
            if (_mbtiles?.Db == null || extent == null) return ret;

            double tileSize = 256;
            // zoom = round(log2(width / longitude span * 400 / 256)). For example, a 1024-pixel
            // view of the full 360 degrees gives log2(4.44) = 2.15, and adding 0.5 then truncating
            // gives 2; the result is clamped to 1 through 22.
            var    zoom     = (int) (0.5 + Math.Log(render_size.Width / (extent.MaxLongitude - extent.MinLongitude) * 400 / tileSize, 2));
            var    zoomLevelForExtent     = Math.Max(1, Math.Min(zoom, 22));
            using (var conn = new SQLiteConnection(_mbtiles.Db.dbConnection, true))
            {
                conn.Open();

                for (var z = zoomLevelForExtent; z >= 1; z--)
                {

                    // The north-west corner gives the smallest X and Y and the south-east corner
                    // the largest, because Y grows southwards.
                    Tile.LocationToTileIndex(extent.MinLongitude, extent.MaxLatitude, z, out var min_x, out var min_y);
                    Tile.LocationToTileIndex(extent.MaxLongitude, extent.MinLatitude, z, out var max_x, out var max_y);
                    var min_x_string = min_x.ToString(CultureInfo.InvariantCulture);
                    var max_x_string = max_x.ToString(CultureInfo.InvariantCulture);
                    // Flipping reverses the order, so the largest Y gives the smallest tile_row
                    // and the smallest Y the largest.
                    var min_row      = MbTiles.OSM_column_to_MBTiles_row(z, max_y);
                    var min_row_str  = min_row.ToString(CultureInfo.InvariantCulture);
                    var max_row      = MbTiles.OSM_column_to_MBTiles_row(z, min_y);
                    var max_row_str  = max_row.ToString(CultureInfo.InvariantCulture);
                    var zoom_str     = z.ToString(CultureInfo.InvariantCulture);
                    var cmd          = new SQLiteCommand(string.Format("SELECT zoom_level, tile_row, tile_column FROM tiles where tile_column between {0} and {1} and tile_row  between {2} and {3} and zoom_level={4};", min_x_string, max_x_string,  min_row_str, max_row_str, zoom_str), conn);
                    var reader       = cmd.ExecuteReader();
                    if (reader.HasRows)
                    {
                        while (reader.Read()) ret.Add(new MBTilesTile(_mbtiles.Filename, z, reader.GetInt32(2), MbTiles.MBTiles_column_to_OSM_row(z, reader.GetInt32(1))));
                        // Stops at the first, deepest level that returned rows; lower levels are
                        // not queried.
                        break;
                    }
                }
            }

            return ret;
        }
    }
}
