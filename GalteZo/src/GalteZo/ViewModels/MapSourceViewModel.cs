/*
 * Wraps a map tile source for display in lists and grids, exposing its friendly name and type; the
 * DisplayName attributes label the columns, and ToString returns the name for plain list views.
 */
using GalteZo.Core;
using GalteZo.MapTiles;
using System.ComponentModel;

namespace GalteZo.ViewModels
{
    public class MapSourceViewModel : ObservableObject
    {
        public MapSourceViewModel(BruTileMapTileSource tileSource)
        {
            BruTileMapTileSource = tileSource;
        }

        /// <summary>
        /// A null display name keeps the wrapped source from appearing under its own label.
        /// </summary>
        [DisplayName(null)]
        public BruTileMapTileSource BruTileMapTileSource { get; }

        [DisplayName("Name")]
        public string LayerName => BruTileMapTileSource.FriendlyName;

        [DisplayName("Type")]
        public BruTileMapTileSource.eBrutileMapSourceType Type => BruTileMapTileSource.Type;

        public override string ToString()
        {
            return LayerName;
        }
    }
}
