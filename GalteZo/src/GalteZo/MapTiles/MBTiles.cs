/*
 * Opens an MBTiles SQLite file and works out the geographic area its tiles cover. MBTiles counts
 * rows from the south, so the two row helpers flip between that numbering and the north-counted
 * rows the rest of the code uses. Extent is computed from the deepest zoom level present on first
 * read and then kept.
 */
using System;
using System.Data.SQLite;
using System.Globalization;
using System.IO;
using LorroZo.Core.Geo.Geometry;
using LorroZo.FileHandling.SQLite;

namespace GalteZo.MapTiles
{
    public class MbTiles
    {
        private readonly SQLiteDatabase _db;
        private GeographicExtent _extent;
        public SQLiteDatabase Db => _db;
        public string Filename { get; }

        public MbTiles(string dbFilename)
        {
            Filename = dbFilename;
            try
            {
                // A missing file or an open failure leaves _db null; Extent and tile queries then
                // yield nothing instead of throwing from here.
                if (File.Exists(dbFilename)) _db = new SQLiteDatabase(dbFilename);
            }
            catch (Exception e)
            {
                _db = null;
            }
        }       

        public GeographicExtent Extent
        {
            get
            {
                // A failed calculation leaves _extent null, so it is attempted again on each read.
                if (_extent == null) _extent = calculate_extent();
                return _extent;
            }
        }

        /// <summary>
        /// At zoom z there are 2^z rows, so the flip is 2^z - y - 1. For example, at zoom 2, row 0
        /// maps to 3 and row 3 maps to 0. Both helpers use the same formula because it is its own
        /// inverse.
        /// </summary>
        public static int MBTiles_column_to_OSM_row(int zoom, int mbtilesY)
        {
            return (int) (Math.Pow(2.0, zoom) - mbtilesY - 1);
        }

        public static int OSM_column_to_MBTiles_row(int zoom, int osmY)
        {
            return (int) (Math.Pow(2.0, zoom) - osmY - 1);
        }

        /// <summary>
        /// Inverse spherical Mercator: each horizontal tile edge lies at latitude asin(tanh(pi -
        /// 2*pi*y/2^z)). For example, at zoom 1, tile (0,0) spans longitude -180 to 0 and latitude
        /// 0 to about 85.05.
        /// </summary>
        public GeographicExtent ExtentForTile(int x, int y, int zoomLevel)
        {
            var minLatitude            = Math.Asin(Math.Tanh(Math.PI - 2 * Math.PI * (y + 1) / Math.Pow(2.0, zoomLevel)));
            var maxLatitude            = Math.Asin(Math.Tanh(Math.PI - 2 * Math.PI * y / Math.Pow(2.0, zoomLevel)));
            var minLatitudeDecimalDegs = minLatitude / (Math.PI / 180);
            var maxLatitudeDecimalDegs = maxLatitude / (Math.PI / 180);
            var minLongitude           = x / Math.Pow(2.0, zoomLevel) * 360.0 - 180.0;
            var maxLongitude           = (x + 1) / Math.Pow(2.0, zoomLevel) * 360.0 - 180.0;
            return new GeographicExtent
            {
                MinLongitude = minLongitude,
                MaxLatitude  = maxLatitudeDecimalDegs,
                MaxLongitude = maxLongitude,
                MinLatitude  = minLatitudeDecimalDegs
            };
        }

        /// <summary>
        /// Takes the highest zoom level and the column and row bounds at that level, converts the
        /// rows to north-counted numbers, and unions the extents of the four corner tiles. An empty
        /// table gives a NULL maximum that fails the Int64 cast, and a null _db fails the first
        /// query; both end in the catch and return null.
        /// </summary>
        private GeographicExtent calculate_extent()
        {
            try
            {
                var table = _db.GetDataTable("select max(zoom_level) as max_zoom from tiles;");
                if (table.Rows.Count != 1) return null;
                var maxZoom = (Int64) table.Rows[0]["max_zoom"];
                table = _db.GetDataTable(
                    string.Format(
                        "select min(tile_column) as min_x, max(tile_column) as max_x, min(tile_row) as min_y, max(tile_row) as max_y from tiles where zoom_level={0};",
                        maxZoom.ToString(CultureInfo.InvariantCulture)));
                if (table.Rows.Count != 1) return null;
                var minX  = (Int64) table.Rows[0]["min_x"];
                var maxX  = (Int64) table.Rows[0]["max_x"];
                var minY  = MBTiles_column_to_OSM_row((int) maxZoom, (int) (Int64) table.Rows[0]["min_y"]);
                var maxY  = MBTiles_column_to_OSM_row((int) maxZoom, (int) (Int64) table.Rows[0]["max_y"]);
                var ext_1 = ExtentForTile((int) minX, (int) minY, (int) maxZoom);
                var ext_2 = ExtentForTile((int) maxX, (int) minY, (int) maxZoom);
                var ext_3 = ExtentForTile((int) maxX, (int) maxY, (int) maxZoom);
                var ext_4 = ExtentForTile((int) minX, (int) maxY, (int) maxZoom);
                return ext_1.Union(ext_2).Union(ext_3).Union(ext_4);
            }
            catch (Exception e)
            {
                return null;
            }
        }
    }
}
