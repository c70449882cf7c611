/*
 * Draws the route being edited as an unfilled aqua polyline through its points in list order,
 * mapped to control pixels on each Render.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using GalteZo.ViewModels;

namespace GalteZo.GeoPlotter.DrawingVisuals;

public class DrawingVisualEditingRoute : DrawingVisualComponentAsset
{
    private readonly EditingRouteViewModel _route;

    public DrawingVisualEditingRoute(EditingRouteViewModel asset) : base(asset)
    {
        _route = asset;
    }

    public override void Render(GeoPlotterVisual renderTo)
    {
        // A missing render extent, a missing route extent, or extents that do not overlap give an
        // empty drawing. Opening and closing the context with nothing drawn clears what was shown
        // before.
        if (renderTo.RenderExtent == null || _route.Extent == null || !renderTo.RenderExtent.Overlaps(_route.Extent))
        {
            RenderOpen().Close();
            return;
        }

        using DrawingContext drawingContext = RenderOpen();

        List<Point> routePoints = _route.RoutePoints.Select(p => renderTo.MapCoordsToControlCoords(p.Longitude, p.Latitude).Value).ToList();

        if (routePoints.Any())
        {
            StreamGeometry polylineGeometry = new StreamGeometry();

            using (StreamGeometryContext sgc = polylineGeometry.Open())
            {
                // The figure starts at the first point. PolyLineTo is given the whole list, first
                // point included, so the first segment has zero length and the visible line still
                // runs through the points in order.
                sgc.BeginFigure(routePoints[0], isFilled: false, isClosed: false);
                sgc.PolyLineTo(routePoints, true, true);
            }

            // A new 3-pixel aqua pen is made on each call, and a null brush leaves the line
            // unfilled.
            drawingContext.DrawGeometry(null, new Pen(Brushes.Aqua, 3), polylineGeometry);
        }
    }
}
