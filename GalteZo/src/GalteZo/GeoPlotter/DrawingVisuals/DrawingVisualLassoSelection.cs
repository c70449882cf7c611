/*
 * Shows a lasso selection. The visible area outside the lasso is greyed and the lasso edge is
 * outlined with a dashed red line. Render first builds a polygon whose outer ring is the render
 * extent and whose only hole is the lasso. RenderPolygon fills that polygon with even-odd filling,
 * so the inside of the lasso stays clear. The lasso outline is then stroked on top. The grey brush
 * and the dashed pen are frozen statics shared by all instances.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using GalteZo.GeoPlotter.VisualLayers;
using LorroZo.Core.Geo.Geometry;
using Point = System.Windows.Point;

namespace GalteZo.GeoPlotter.DrawingVisuals;

public class DrawingVisualLassoSelection : DrawingVisualComponent
{
    private readonly Lasso _lasso;
    
    private static readonly Brush InverseHighlightBrush;
    private static readonly Pen LassoPen;
    
    static DrawingVisualLassoSelection()
    {
        InverseHighlightBrush = DrawingVisualHelpers.CreateFrozenBrush(Colors.DarkGray, 0.30);
        LassoPen = DrawingVisualHelpers.CreateFrozenPen(Colors.Red, thickness: 2, lineJoin: PenLineJoin.Bevel, dashStyle: DashStyles.Dash);
    }
    
    public DrawingVisualLassoSelection(Lasso lasso)
    {
        _lasso = lasso;
    }
    
    private void RenderPolygon(Polygon polygon, GeoPlotterVisual renderTo, DrawingContext dc)
    {
        // EvenOdd fill makes each inner ring cut a hole in the outer ring, so only the area
        // between the extent edge and the lasso is shaded.
        StreamGeometry streamGeometry = new StreamGeometry() { FillRule = FillRule.EvenOdd };

        List<List<Point>> geoPoints = new List<List<Point>>();
        geoPoints.Add(polygon.Shell.Select(p => renderTo.MapCoordsToControlCoords(p.Longitude, p.Latitude).Value).ToList());
        geoPoints.AddRange(polygon.Holes.Select(polyLine => polyLine.Select(p => renderTo.MapCoordsToControlCoords(p.Longitude, p.Latitude).Value).ToList()));

        using (StreamGeometryContext ctx = streamGeometry.Open())
        {
            // Rings with no points are skipped. Each other ring starts a filled figure at its
            // first point, and filling closes it.
            foreach (var polyline in geoPoints.Where(plist => plist.Count > 0))
            {
                ctx.BeginFigure(polyline[0], true, isClosed: false);
                ctx.PolyLineTo(polyline, true, true);
            }
        }

        // The null pen means the shaded area has no border; the border is drawn separately as the
        // lasso outline.
        dc.DrawGeometry(InverseHighlightBrush, null, streamGeometry);
    }

    public override void Render(GeoPlotterVisual renderTo)
    {
        using (DrawingContext drawingContext = RenderOpen())
        {
            var geoPoints = _lasso.Polygon.Shell?.Select(p => renderTo.MapCoordsToControlCoords(p.Longitude, p.Latitude).Value).ToList();
            // Returning inside the using block still closes the context, so a lasso with fewer
            // than three points leaves the visual empty.
            if (geoPoints?.Count < 3) return;

            // The outer ring is the current render extent as a polygon, and the lasso shell is its
            // only hole.
            var inverseLayersPolygon = new Polygon(renderTo.RenderExtent.ExtentAsPolygon.Shell, new List<PolyLine> { _lasso.Polygon.Shell });
            RenderPolygon(inverseLayersPolygon, renderTo, drawingContext);
            
            StreamGeometry streamGeometry = new StreamGeometry();

            using (StreamGeometryContext ctx = streamGeometry.Open())
            {
                // isClosed true joins the last lasso point back to the first, so the outline is a
                // closed loop.
                ctx.BeginFigure(geoPoints[0], isFilled: false, isClosed: true);
                ctx.PolyLineTo(geoPoints, true, true);
            }

            drawingContext.DrawGeometry(null, LassoPen, streamGeometry);
        }
    }
}
