/*
 * Turns multi-scale sets of polylines and polygons into one WPF StreamGeometry per scale level.
 * Each level is projected with FastMercatorProjection onto a fixed 100000 × 100000 canvas relative
 * to its own extent. Each level also carries a VisualTransformProvider built around the projected
 * extent centre and assigned as the geometry's Transform. Callers can therefore reposition and
 * rescale the cached path through the provider instead of rebuilding it. GeometryForScale picks a
 * level from metres per pixel through GeometryMultiScaler<PolyLine>.IndexForScale, and export
 * takes level 0. Levels without an extent are stored as null, so list positions still line up with
 * the source scaler's levels.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using LorroZo.Core.Geo.Geometry;
using Point = LorroZo.Core.Geo.Geometry.Point;

namespace GalteZo.GeoPlotter.DrawingVisuals
{
    /// <summary>
    /// Holds one scale level; the provider's TransformGroup is also the geometry's Transform, so
    /// updating the provider moves the drawn geometry.
    /// </summary>
    public class MultiScaleGeometry
    {
        public MultiScaleGeometry(VisualTransformProvider transform, GeographicExtent extent, StreamGeometry geometry)
        {
            Transform = transform;
            Extent = extent;
            Geometry = geometry;
        }

        public StreamGeometry Geometry { get; }
        public GeographicExtent Extent { get; }
        public VisualTransformProvider Transform { get; }
    }

    public class GeometryMultiScaler
    {
        /// <summary>
        /// One virtual canvas size shared by all levels and both subclasses; the coordinates are
        /// not real screen pixels.
        /// </summary>
        protected static Size RenderSize;

        static GeometryMultiScaler()
        {
            RenderSize = new Size(100000, 100000);
        }

        public List<MultiScaleGeometry> Geometries { get; protected set; }

        /// <summary>
        /// The returned entry can be null for a level that had no extent.
        /// </summary>
        public MultiScaleGeometry GeometryForScale(double extentHeight, double renderHeight, bool forExport = false)
        {
            if (forExport)
                return Geometries[0];
            // e.g. 0.05° of view height over 555 px gives 10 metres per pixel, which IndexForScale
            // maps to a level.
            var metresPerPixel = extentHeight * 111000d / renderHeight;

            return Geometries[GeometryMultiScaler<PolyLine>.IndexForScale(metresPerPixel)];
        }
    }

    public class PolyLineGeometryMultiScaler : GeometryMultiScaler
    {
        public PolyLineGeometryMultiScaler(PolyLineMultiScaler polyLines)
        {
            Geometries = CreateMultiScaleGeometries(polyLines);
        }



        static List<MultiScaleGeometry> CreateMultiScaleGeometries(PolyLineMultiScaler multiScalePolyLines)
        {
            var geometries = new List<MultiScaleGeometry>();
            var polyLines = multiScalePolyLines.Geometries;
            
            foreach (var polyLineList in polyLines)
            {
                // The combined extent of every polyline at this level; null adds a null
                // placeholder to keep indexes aligned.
                var extent = (GeographicExtent) new CompositeGeographicExtent(polyLineList).Extent;
                if (extent == null)
                {
                    geometries.Add(null);
                }
                else
                {
                    // The corner radians come from this level's extent, so each level has its own
                    // projection frame on the virtual canvas.
                    FastMercatorProjection.ExtentToRenderCorners(extent, out var northWestRadians, out var southEastRadians);
                    var geometry = new StreamGeometry();

                    using (var streamGeometryContext = geometry.Open())
                    {
                        foreach (var polyLine in polyLineList)
                        {
                            var polyPoints = polyLine
                                .Select(p => FastMercatorProjection.PositionToPixelLocation(RenderSize,
                                        northWestRadians, southEastRadians, new System.Windows.Point(p.Longitude, p.Latitude)))
                                .ToList();
                            // Each polyline becomes an open, unfilled figure; PolyLineTo strokes
                            // its segments without smooth joins.
                            streamGeometryContext.BeginFigure( polyPoints[0], false, false);
                            streamGeometryContext.PolyLineTo( polyPoints, true, false);
                        }
                    }

                    // The projected extent centre serves as the provider's original centre; with a
                    // top-left of (0, 0), the original distances equal the centre's coordinates.
                    var rightHanded = FastMercatorProjection.PositionToPixelLocation(RenderSize,
                        northWestRadians,
                        southEastRadians,  new System.Windows.Point(extent.Center.Longitude , extent.Center.Latitude ));
                    var transform = new VisualTransformProvider(rightHanded, new System.Windows.Point(0, 0));
                    geometry.Transform = transform.Transform;
                    geometries.Add(new MultiScaleGeometry(transform, extent, geometry));
                }
            }

            return geometries;
        }
    }

    public class PolygonGeometryMultiScaler : GeometryMultiScaler
    {
        public PolygonGeometryMultiScaler(PolygonMultiScaler polygons)
        {
            // With null or empty input, Geometries is never assigned and stays null.
            if (polygons != null && polygons.Geometries.Any())
            {
                Geometries = CreateMultiScaleGeometries(polygons);
            }
        }

        static List<MultiScaleGeometry> CreateMultiScaleGeometries(PolygonMultiScaler multiScalePolygons)
        {
            var geometries = new List<MultiScaleGeometry>();
            var polyGons = multiScalePolygons.Geometries;
            foreach (var polyList in polyGons)
            {

                var extent = (GeographicExtent)new CompositeGeographicExtent(polyList).Extent;
                if (extent == null)
                {
                    geometries.Add(null);
                }
                else
                {
                    FastMercatorProjection.ExtentToRenderCorners(extent, out var northWestRadians, out var southEastRadians);
                    // EvenOdd fill makes the holes, added as separate figures, cut out of their
                    // shells.
                    var geometry = new StreamGeometry() { FillRule = FillRule.EvenOdd };

                    // Each polygon contributes its shell followed by its holes, all projected with
                    // this level's corners.
                    var pointLists = new List<List<System.Windows.Point>>();
                    foreach (var polygon in polyList)
                    {
                        pointLists.Add( polygon.Shell
                            .Select(p => FastMercatorProjection.PositionToPixelLocation( RenderSize,
                                    northWestRadians, southEastRadians, new System.Windows.Point(p.Longitude, p.Latitude)))
                            .ToList());
                        pointLists.AddRange(polygon.Holes.Select(polyLine => polyLine.Select(p => FastMercatorProjection.PositionToPixelLocation(RenderSize,
                                northWestRadians, southEastRadians, new System.Windows.Point(p.Longitude, p.Latitude))).ToList()));
                    }

                    using (var streamGeometryContext = geometry.Open())
                    {
                        // Empty rings are skipped; each remaining ring becomes a filled, closed
                        // figure.
                        foreach (var polyPoints in pointLists.Where(plist => plist.Count > 0))
                        {
                            streamGeometryContext.BeginFigure(polyPoints[0], true, true);
                            streamGeometryContext.PolyLineTo(polyPoints, true, true);
                        }
                    }

                    var rightHanded = FastMercatorProjection.PositionToPixelLocation(RenderSize,
                        northWestRadians,
                        southEastRadians, new System.Windows.Point(extent.Center.Longitude, extent.Center.Latitude));
                    var transform = new VisualTransformProvider(rightHanded, new System.Windows.Point(0, 0));
                    geometry.Transform = transform.Transform;
                    geometries.Add(new MultiScaleGeometry(transform, extent, geometry));
                }
            }

            return geometries;
        }
    }


}
