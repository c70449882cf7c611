/*
 * Converts extents between WGS84 longitude/latitude and the projected system named by a tile
 * schema's Srs string, using DotSpatial. Each conversion projects just the minimum and maximum
 * corners, in place, in a four-element array.
 */
using BruTile;
using BruTile.Wmts;
using DotSpatial.Projections;
using DotSpatial.Projections.Transforms;
using LorroZo.Core.Geo.Geometry;
using System;

namespace GalteZo.MapTiles
{
    public static class MapTileProjections
    {
        public static GeographicExtent ReProjectExtent(Extent bruTileExtent, ITileSchema schema)
        {
            double[] points = { bruTileExtent.MinX, bruTileExtent.MinY, bruTileExtent.MaxX, bruTileExtent.MaxY };
            Reproject.ReprojectPoints(points, null, ProjectionFromSchema(schema), KnownCoordinateSystems.Geographic.World.WGS1984, 0, 2);
            return new GeographicExtent(points[0], points[1], points[2], points[3]);
        }

        private static ProjectionInfo ProjectionFromSchema(ITileSchema schema)
        {
            try
            {
                // The fragment "6.18:3" is rewritten as "6.18.3" before parsing; a parse or lookup
                // failure yields null.
                if (CrsIdentifier.TryParse(schema.Srs.Replace("6.18:3", "6.18.3"), out var identifier))
                {
                    var code = int.Parse(identifier.Identifier);
                    // 900913 is the unofficial Web Mercator code, mapped to the registered 3857.
                    if (code == 900913)
                        code = 3857;
                    return ProjectionInfo.FromAuthorityCode(identifier.Authority, code);
                }

            }
            catch (Exception)
            {
                return null;
            }
            return null;
        }

        public static Extent ReProjectExtent(GeographicExtent extent, ITileSchema schema)
        {
            // Clamping keeps the corners within WGS84 range before projecting, e.g. a minimum
            // latitude of -95 becomes -90.
            double[] points =
            {
        Math.Max( extent.MinLongitude, -180 ),
        Math.Max( extent.MinLatitude, -90 ),
        Math.Min( extent.MaxLongitude, 180 ),
        Math.Min( extent.MaxLatitude, 90 )
      };
            Reproject.ReprojectPoints(points, null, KnownCoordinateSystems.Geographic.World.WGS1984, ProjectionFromSchema(schema), 0, 2);

            // A NaN corner means the projection failed; ServeTiles catches the resulting exception
            // and returns no tiles.
            if (!double.IsNaN(points[0]) &&
                !double.IsNaN(points[1]) &&
                !double.IsNaN(points[2]) &&
                !double.IsNaN(points[3]))
                return new Extent(points[0], points[1], points[2], points[3]);
            throw new Exception("Could not reproject extent");
        }
    }
}
