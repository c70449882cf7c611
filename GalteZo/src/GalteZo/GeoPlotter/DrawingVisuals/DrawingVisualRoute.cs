/*
 * Draws a saved route as a line plus an icon at each route point, and shows a route tooltip while
 * the mouse is over it. The constructor builds the route geometry once and rebuilds it whenever
 * the route raises PropertyChanged for RoutePoints. Render clears the visual when the route is out
 * of view, being edited, or hidden by the settings. Otherwise it strokes the geometry, then draws
 * each visible point. A waypoint point is drawn as its symbol's outline, and an anonymous point as
 * a triangle or a circle sized by the current State.
 */
using System.Linq;
using System.Windows;
using System.Windows.Media;
using GalteZo.Controls.ToolTips;
using GalteZo.ViewModels;
using Point = System.Windows.Point;

namespace GalteZo.GeoPlotter.DrawingVisuals;

public class DrawingVisualRoute : DrawingVisualRouteBase
{
    private readonly RouteViewModel _route;
    private readonly DrawingVisualToolTip _toolTip;

    public DrawingVisualRoute(RouteViewModel route) : base(route)
    {
        _route = route;
        AcceptsMouseEvents = true;

        // Only a RoutePoints change triggers a rebuild; other property changes are ignored. The
        // handler captures this visual, so the route holds a reference to it while it stays
        // subscribed.
        _route.PropertyChanged += (sender, args) =>
        {
            if (args.PropertyName == "RoutePoints")
            {
                // Points are built from each route point's waypoint, latitude first.
                CreateRouteGeometry(_route.RoutePoints.Select(p => new LorroZo.Core.Geo.Geometry.Point(p.WaypointViewModel.Latitude, p.WaypointViewModel.Longitude)));
            }
        };
        
        CreateRouteGeometry(_route.RoutePoints.Select(p => new LorroZo.Core.Geo.Geometry.Point(p.WaypointViewModel.Latitude, p.WaypointViewModel.Longitude)));
        _toolTip = new DrawingVisualToolTip(route);
    }
    
    public override void MouseLeave()
    {
        base.MouseLeave();
        _toolTip.MouseLeave();
    }
    
    public override VisualAsset MouseOver(Point latLon)
    {
        // The tooltip gets a new RouteToolTip bound to this route before the base class handles
        // the hover.
        _toolTip.MouseOver(new RouteToolTip { DataContext = _route });
        return base.MouseOver(latLon);
    }
    
    public override void Render(GeoPlotterVisual renderTo)
    {
        // Because && binds tighter than ||, the last clause reads as (not Visible and not
        // ShowHiddenAssets): a hidden route is still drawn when hidden assets are shown. An empty
        // drawing clears whatever was shown before.
        if (renderTo.RenderExtent == null || _route.Extent == null || !renderTo.RenderExtent.Overlaps(_route.Extent) || _route.IsEditing ||
            !ViewModels.ApplicationSettingsViewModel.Instance.ShowRoutes ||
            !_route.Visible && !ViewModels.ApplicationSettingsViewModel.Instance.ShowHiddenAssets)
        {
            RenderOpen().Close();
            return;
        }

        using DrawingContext drawingContext = RenderOpen();
        
        // Render the route geometry
        Pen penToUse = State == VisualAsset.SelectedState.Normal && !_route.Visible ? HiddenPens[State] : Pens[State];
        RenderRouteGeometry(renderTo, drawingContext, penToUse);
        
        // Render the routepoint icons
        foreach (RoutePointViewModel routePoint in _route.RoutePoints)
        {
            // Points outside the visible extent are skipped, while the line itself was still drawn
            // whole.
            if (!renderTo.RenderExtent.Contains(new LorroZo.Core.Geo.Geometry.Point(routePoint.Latitude, routePoint.Longitude))) continue;

            Point? maybeBoatPosition = renderTo.MapCoordsToControlCoords(routePoint.Longitude, routePoint.Latitude);
            if (maybeBoatPosition == null) return;
            // The int cast truncates toward zero, so 12.7 becomes 12, where the other visuals
            // round.
            maybeBoatPosition = new Point((int)maybeBoatPosition.Value.X, (int)maybeBoatPosition.Value.Y);

            if (!routePoint.WaypointViewModel.IsRoutePointOnly)
            {
                // The outline shape comes from the waypoint's symbol and is stroked with the same
                // pen as the route line.
                var shape = WaypointImageServer.ShapeForWaypoint(routePoint.WaypointViewModel.Symbol);
                WaypointRenderer.RenderWaypointOutline(drawingContext, maybeBoatPosition.Value, penToUse, shape);
            }
            else
            {
                // Render the anonymous nodes
                if (routePoint.DistanceNextPointMetres >= 0)
                {
                    // Moving by half the triangle size and rotating about (size/2, size/2) keeps
                    // the rotation centre on the point's pixel. The size here follows the current
                    // State.
                    drawingContext.PushTransform(new TranslateTransform(maybeBoatPosition.Value.X - TriangleSizes[State] / 2, maybeBoatPosition.Value.Y - TriangleSizes[State] / 2));
                    drawingContext.PushTransform(new RotateTransform(routePoint.BearingNextPoint, TriangleSizes[State] / 2 , TriangleSizes[State] / 2 ));
                    drawingContext.DrawGeometry(Brushes[State], penToUse, Triangles[State]);
                    drawingContext.Pop();
                    drawingContext.Pop();
                }
                else
                {
                    // A negative distance to the next point draws a circle with the radius for the
                    // current State instead of a direction triangle.
                    drawingContext.DrawEllipse(Brushes[State], penToUse, maybeBoatPosition.Value, NodeRadii[State], NodeRadii[State]);
                }
                
            }
        }
    }
    
}
