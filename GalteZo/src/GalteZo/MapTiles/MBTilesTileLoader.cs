/*
 * Reads tile images from an MBTiles file and hands them to RasterTile objects, either on the
 * calling thread or in the background. The background path copies the tiles still lacking an
 * image, queues them, and starts up to MAX_PARALLEL_DOWNLOADS worker threads that drain the shared
 * queue. Each lookup opens its own SQLite connection and decodes the blob into a frozen bitmap. On
 * the background path, the bitmap reaches the tile through the element's dispatcher, so TileLoaded
 * handlers run on that element's thread.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace GalteZo.MapTiles
{
    public class MBTilesTileLoader
    {
        /// <summary>
        /// Number of workers currently draining _pending_tiles; it is changed only through
        /// Interlocked.
        /// </summary>
        private int _active_thread_count;
        /// <summary>
        /// Supplies the Dispatcher that delivers images from worker threads.
        /// </summary>
        private readonly FrameworkElement _element;
        private readonly MbTiles _mb_tiles;
        /// <summary>
        /// With a value of 1, a single worker drains the queue, so tiles are read one after
        /// another.
        /// </summary>
        private const int MAX_PARALLEL_DOWNLOADS = 1;
        private readonly ConcurrentQueue<RasterTile> _pending_tiles = new ConcurrentQueue<RasterTile>();

        internal MBTilesTileLoader(FrameworkElement element, MbTiles tiles)
        {
            _element = element;
            _mb_tiles = tiles;
        }

        public void LoadTilesSync(IEnumerable<RasterTile> tiles)
        {
            foreach (var tile in tiles)
            {
                load_tile_image_sync(tile);
            }
        }

        public void BeginGetTiles(IEnumerable<RasterTile> tiles)
        {
            // Tiles that already have an image are filtered out, and the list is copied before
            // queuing, so later changes to the caller's sequence do not affect the work.
            ThreadPool.QueueUserWorkItem(begin_get_tiles_async, new List<RasterTile>(tiles.Where(t => t.ImageSource == null)));
        }

        public void CancelGetTiles()
        {

        }

        private void begin_get_tiles_async(object new_tiles_list)
        {
            foreach (var t in new_tiles_list as List<RasterTile>)
                _pending_tiles.Enqueue(t);

            // Starts no worker when the queue is empty and none beyond the limit; a worker that is
            // already running picks up the new tiles from the shared queue.
            while (_active_thread_count < Math.Min(_pending_tiles.Count, MAX_PARALLEL_DOWNLOADS))
            {
                Interlocked.Increment(ref _active_thread_count);
                ThreadPool.QueueUserWorkItem(download_tiles);
            }
        }

        private void download_tiles(object o)
        {
            // Runs until the queue is empty, including tiles added while it runs, and then
            // releases its slot.
            while (_pending_tiles.TryDequeue(out var tile))
                load_tile_image(tile);

            Interlocked.Decrement(ref _active_thread_count);
        }

        /// <summary>
        /// Same lookup as load_tile_image, but sets the image directly on the calling thread.
        /// Returns true even when no row matches, leaving the tile without an image; errors are
        /// shown in a message box and return false.
        /// </summary>
        private bool load_tile_image_sync(RasterTile rasterTile)
        {
            try
            {
                using (var conn = new SQLiteConnection(_mb_tiles.Db.dbConnection, true))
                {
                    conn.Open();

                    // Y is flipped to MBTiles' south-counted tile_row before querying; for
                    // example, at zoom 2, Y 1 queries tile_row 2.
                    var cmd =
                        new SQLiteCommand(
                            string.Format(
                                "SELECT tile_data from tiles where zoom_level={0} and tile_column={1} and tile_row={2};",
                                rasterTile.ZoomLevel.ToString(CultureInfo.InvariantCulture),
                                rasterTile.X.ToString(CultureInfo.InvariantCulture),
                                MbTiles.OSM_column_to_MBTiles_row(rasterTile.ZoomLevel, rasterTile.Y)
                                    .ToString(CultureInfo.InvariantCulture)), conn);

                    var reader = cmd.ExecuteReader();
                    while (reader.Read())
                    {
                        var bitmap = new BitmapImage();
                        bitmap.BeginInit();
                        bitmap.StreamSource =
                            new MemoryStream((byte[]) reader["tile_data"]);
                        bitmap.EndInit();
                        // Freezing makes the bitmap usable from threads other than the one that
                        // decoded it.
                        bitmap.Freeze();
                        rasterTile.SetImageSource(bitmap);
                    }

                    return true;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                return false;
            }
        }

        private bool load_tile_image(RasterTile rasterTile)
        {
            try
            {
                using (var conn = new SQLiteConnection(_mb_tiles.Db.dbConnection, true))
                {
                    conn.Open();

                    var cmd =
                        new SQLiteCommand(
                            string.Format(
                                "SELECT tile_data from tiles where zoom_level={0} and tile_column={1} and tile_row={2};",
                                rasterTile.ZoomLevel.ToString(CultureInfo.InvariantCulture),
                                rasterTile.X.ToString(CultureInfo.InvariantCulture),
                                MbTiles.OSM_column_to_MBTiles_row(rasterTile.ZoomLevel, rasterTile.Y)
                                    .ToString(CultureInfo.InvariantCulture)), conn);
                    
                    var reader = cmd.ExecuteReader();
                    while (reader.Read())
                    {
                        var bitmap = new BitmapImage();
                        bitmap.BeginInit();
                        bitmap.StreamSource =
                            new MemoryStream((byte[]) reader["tile_data"]);
                        bitmap.EndInit();
                        bitmap.Freeze();
                        // The frozen bitmap goes to the element's dispatcher at Background
                        // priority, so SetImageSource and the TileLoaded event run on that thread
                        // instead of the worker.
                        _element.Dispatcher.BeginInvoke(new Action<RasterTile>(t => t.SetImageSource(bitmap)),
                            DispatcherPriority.Background, rasterTile);
                    }

                    return true;

                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                return false;
            }
        }
    }
}
