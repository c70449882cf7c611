/*
 * Wraps one ITileSource as a row of read-only text values, each labelled through DisplayName.
 */
using System.ComponentModel;
using System.Reflection;
using BruTile;

namespace GalteZo.ViewModels
{
    [Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    public class TileSourceRow
    {
        private readonly ITileSource _tileSource;

        public TileSourceRow(ITileSource tileSource)
        {
            _tileSource = tileSource;
        }

        [DisplayName("Layer")]
        public string LayerName => _tileSource?.Name;

        /// <summary>
        /// Only this getter guards against a null Schema; the getters below read Schema without a
        /// null check.
        /// </summary>
        [DisplayName("Tile Matrix")]
        public string TileMatrix => _tileSource?.Schema?.Name;

        [DisplayName("SRS")]
        public string SRS => _tileSource?.Schema.Srs;

        [DisplayName("Format")]
        public string Format => _tileSource?.Schema.Format;

        /// <summary>
        /// Filled only when the schema is a WMTS schema; any other schema gives null.
        /// </summary>
        [DisplayName("Abstract")]
        public string Abstract => (_tileSource?.Schema as BruTile.Wmts.WmtsTileSchema)?.Abstract;

        public ITileSource TileSource { get { return _tileSource; } }
    }
}
