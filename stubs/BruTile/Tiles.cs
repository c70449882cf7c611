// Stand-in for BruTile core (Extent, TileIndex, TileInfo, Resolution, YAxis, ITileSchema, ITileSource, TileSchema, Utilities): tile grid maths.
using System;
using System.Collections.Generic;
using System.Linq;

namespace BruTile
{
    /// <summary>Axis order of tile rows: OSM counts rows down from the top, TMS up from the bottom.</summary>
    public enum YAxis { TMS, OSM }

    public struct Extent
    {
        public Extent(double minX, double minY, double maxX, double maxY)
        {
            MinX = minX; MinY = minY; MaxX = maxX; MaxY = maxY;
        }

        public double MinX { get; }
        public double MinY { get; }
        public double MaxX { get; }
        public double MaxY { get; }
        public double Width => MaxX - MinX;
        public double Height => MaxY - MinY;

        public override string ToString() => $"{MinX},{MinY},{MaxX},{MaxY}";
    }

    public struct TileIndex
    {
        public TileIndex(int col, int row, int level)
        {
            Col = col; Row = row; Level = level;
        }

        public int Col { get; }
        public int Row { get; }
        public int Level { get; }
    }

    public class TileInfo
    {
        public TileIndex Index { get; set; }
        public Extent Extent { get; set; }
    }

    /// <summary>One zoom level of a tile grid: its size in map units per pixel and the matrix of tiles.</summary>
    public class Resolution
    {
        public Resolution(int level, double unitsPerPixel, int tileWidth = 256, int tileHeight = 256,
            double left = 0, double top = 0, long matrixWidth = 1, long matrixHeight = 1)
        {
            Level = level; UnitsPerPixel = unitsPerPixel; TileWidth = tileWidth; TileHeight = tileHeight;
            Left = left; Top = top; MatrixWidth = matrixWidth; MatrixHeight = matrixHeight;
        }

        public int Level { get; }
        public double UnitsPerPixel { get; }
        public int TileWidth { get; }
        public int TileHeight { get; }
        public double Left { get; }
        public double Top { get; }
        public long MatrixWidth { get; }
        public long MatrixHeight { get; }
    }

    public interface ITileSchema
    {
        string Name { get; }
        string Srs { get; }
        string Format { get; }
        Extent Extent { get; }
        YAxis YAxis { get; }
        IDictionary<int, Resolution> Resolutions { get; }
        IEnumerable<TileInfo> GetTileInfos(Extent extent, int level);
    }

    public interface ITileSource
    {
        ITileSchema Schema { get; }
        string Name { get; }
        byte[] GetTile(TileInfo tileInfo);
    }

    /// <summary>A grid whose levels each carry their own origin (top-left corner) and matrix size.</summary>
    public class TileSchema : ITileSchema
    {
        public string Name { get; set; }
        public string Srs { get; set; }
        public string Format { get; set; }
        public Extent Extent { get; set; }
        public YAxis YAxis { get; set; } = YAxis.OSM;
        public IDictionary<int, Resolution> Resolutions { get; } = new SortedDictionary<int, Resolution>();

        /// <summary>The tiles of a level that overlap the extent, clipped to the level's matrix.</summary>
        public IEnumerable<TileInfo> GetTileInfos(Extent extent, int level)
        {
            if (!Resolutions.TryGetValue(level, out var r)) yield break;
            double spanX = r.UnitsPerPixel * r.TileWidth, spanY = r.UnitsPerPixel * r.TileHeight;
            double bottom = r.Top - r.MatrixHeight * spanY;
            int minCol = Clamp(Math.Floor((extent.MinX - r.Left) / spanX + Eps), r.MatrixWidth);
            int maxCol = Clamp(Math.Ceiling((extent.MaxX - r.Left) / spanX - Eps) - 1, r.MatrixWidth);
            // Row counted from the top (OSM) or from the bottom (TMS).
            double rowA = YAxis == YAxis.OSM ? (r.Top - extent.MaxY) / spanY : (extent.MinY - bottom) / spanY;
            double rowB = YAxis == YAxis.OSM ? (r.Top - extent.MinY) / spanY : (extent.MaxY - bottom) / spanY;
            int minRow = Clamp(Math.Floor(rowA + Eps), r.MatrixHeight);
            int maxRow = Clamp(Math.Ceiling(rowB - Eps) - 1, r.MatrixHeight);
            if (extent.MaxX <= r.Left || extent.MinX >= r.Left + r.MatrixWidth * spanX ||
                extent.MaxY <= bottom || extent.MinY >= r.Top)
                yield break;

            for (var row = minRow; row <= maxRow; row++)
                for (var col = minCol; col <= maxCol; col++)
                {
                    var minX = r.Left + col * spanX;
                    var minY = YAxis == YAxis.OSM ? r.Top - (row + 1) * spanY : bottom + row * spanY;
                    yield return new TileInfo
                    {
                        Index = new TileIndex(col, row, level),
                        Extent = new Extent(minX, minY, minX + spanX, minY + spanY)
                    };
                }
        }

        private const double Eps = 1e-9; // tiles that only touch the extent's edge are left out

        private static int Clamp(double value, long count) => (int)Math.Max(0, Math.Min(count - 1, value));
    }

    public static class Utilities
    {
        /// <summary>The level whose units-per-pixel is nearest to the wanted one (compared on a log scale).</summary>
        public static int GetNearestLevel(IDictionary<int, Resolution> resolutions, double unitsPerPixel)
        {
            if (resolutions == null || resolutions.Count == 0)
                throw new ArgumentException("No resolutions", nameof(resolutions));
            var wanted = Math.Log(unitsPerPixel);
            return resolutions.OrderBy(r => Math.Abs(Math.Log(r.Value.UnitsPerPixel) - wanted)).First().Key;
        }
    }
}
