/*
 * Draws a route being built from a trail: the route line through the base class's cached geometry,
 * plus a red dot of radius 5 at each route point inside the view. The constructor builds that
 * geometry from RoutePoints and rebuilds it whenever the view model raises PropertyChanged for
 * RoutePoints. Render therefore only draws what is cached and never rebuilds the path itself.
 * Mouse events are switched off for this visual.
 */
using LorroZo.Core.Geo.Geometry;
using LorroZo.Models.GPSAssets.Trails;
using GalteZo.ViewModels;
using System;
using System.Windows;
using System.Windows.Media;


namespace GalteZo.GeoPlotter.DrawingVisuals
{
    public class DrawingVisualTrailToRoute : DrawingVisualRouteBase
    {
        private readonly RouteFromTrailViewModel _route;
        private static Pen _pen;
        private static Brush _brush;

        static DrawingVisualTrailToRoute()
        {
            _brush = DrawingVisualHelpers.CreateFrozenBrush(Colors.Red, 0.5);
            _pen = DrawingVisualHelpers.CreateFrozenPen(Colors.Red, 3, 1d, PenLineJoin.Bevel);
        }

        public DrawingVisualTrailToRoute(RouteFromTrailViewModel route) : base(route)
        {
            _route = route;
            CreateRouteGeometry(route.RoutePoints);
            AcceptsMouseEvents = false;

            // The handler captures the constructor's route argument, which is the same object as
            // _route.
            _route.PropertyChanged += (sender, args) =>
            {
                if (args.PropertyName == nameof(RouteFromTrailViewModel.RoutePoints)) CreateRouteGeometry(route.RoutePoints);
            };
        }

        public override void Render(GeoPlotterVisual renderTo)
        {
            // With no view extent, no route extent, or no overlap, the visual is emptied by
            // opening and closing it with nothing drawn.
            if (renderTo.RenderExtent == null || _route.Extent == null || !renderTo.RenderExtent.Overlaps(_route.Extent))
            {
                RenderOpen().Close();
                return;
            }
            using (var context = RenderOpen())
            {
                RenderRouteGeometry(renderTo, context, _pen);
                foreach (var routePoint in _route.RoutePoints)
                {
                    if (renderTo.RenderExtent.Contains(routePoint))
                    {
                        var location = renderTo.MapCoordsToControlCoords(routePoint.Longitude, routePoint.Latitude);
                        // A point that cannot be mapped stops the remaining dots; the using block
                        // still closes the context, so the line and the dots drawn so far are
                        // kept.
                        if (!location.HasValue) return;
                        location = new System.Windows.Point(Math.Round(location.Value.X), Math.Round(location.Value.Y));
                        context.DrawEllipse(_brush, _pen, location.Value, 5, 5);
                    }
                }
            }
        }
    }       
}
