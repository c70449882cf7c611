/*
 * Chooses the tiles that cover a screen extent and passes them to a BruTileMapTileLoader.
 * ServeTiles awaits the current source's tile source and converts the WGS84 screen extent into the
 * schema's units. It picks the level nearest the screen's units per pixel and returns tiles for
 * that level plus each coarser level, coarsest first, so finer tiles stack on top. Any failure
 * yields an empty list.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using LorroZo.Core.Geo.Geometry;
using BruTile;

namespace GalteZo.MapTiles
{
    public class BruTileMapTileServer
    {
        private BruTileMapTileSource _bruTileMapTileSource;
        private readonly BruTileMapTileLoader _tileLoader;

        public string Name { get; set; }

        public BruTileMapTileServer(BruTileMapTileSource tileSource)
        {
            _bruTileMapTileSource = tileSource;
            _tileLoader = new BruTileMapTileLoader(Application.Current.MainWindow);
        }

        public void SetMapSource(BruTileMapTileSource tileSource)
        {
            _bruTileMapTileSource = tileSource;
            // Drops tiles of the previous source that are still waiting in the queue.
            _tileLoader.CancelGetTiles();
        }
        
        public void LoadTiles(List<BruTileMapTile> tiles)
        {
            // Cancelling first means that, once the old queue is drained, only this request's
            // tiles are fetched.
            _tileLoader.CancelGetTiles();
            _tileLoader.BeginGetTiles(tiles);
        }

        public void LoadTilesSync(List<BruTileMapTile> tiles)
        {
        }

        public async Task<List<BruTileMapTile>> ServeTiles(GeographicExtent screenExtent, double pixelWidth)
        {
            try
            {
                var tileSource = await _bruTileMapTileSource.BruTileTileSource.Value.ConfigureAwait(false);

                if (tileSource == null)
                    return new List<BruTileMapTile>();

                var reprojectedTileExtent = MapTileProjections.ReProjectExtent(screenExtent, tileSource.Schema);
                // Example: an extent 2000 units wide over 1000 pixels gives 2 units per pixel, and
                // the level whose resolution is nearest to that is chosen.
                var unitsPerPixel = reprojectedTileExtent.Width / pixelWidth;
                var level = Utilities.GetNearestLevel(tileSource.Schema.Resolutions, unitsPerPixel);
                var results = new List<BruTileMapTile>(tileSource.Schema.GetTileInfos(reprojectedTileExtent, level).Select(tileInfo => new BruTileMapTile(tileInfo, tileSource, _bruTileMapTileSource.CacheId)));

                var overlap = false;
                // Finest to coarsest: overlap turns on at the chosen level, so only coarser levels
                // are appended. With levels 0–3 (0 coarsest) and level 2 chosen, results hold L2,
                // L1, L0, and Reverse makes that L0, L1, L2.
                foreach (var resolution in tileSource.Schema.Resolutions.OrderBy(r => r.Value.UnitsPerPixel))
                {
                    // Properly stack overlapping tiles
                    {
                        if (overlap)
                        {
                            var tileInfos = tileSource.Schema.GetTileInfos(reprojectedTileExtent, resolution.Key);
                            results.AddRange(tileInfos.Select(tileInfo => new BruTileMapTile(tileInfo, tileSource, _bruTileMapTileSource.CacheId)));
                        }

                        if (resolution.Key == level)
                            overlap = true;
                    }

                }
                results.Reverse();

                return results;
            }
            catch (System.Exception)
            {
            }
            return new List<BruTileMapTile>();
        }
    }
}
