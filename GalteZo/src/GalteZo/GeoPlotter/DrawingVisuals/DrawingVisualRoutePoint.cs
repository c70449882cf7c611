/*
 * Draws one route point as a circle of fixed radius around the node's position in control
 * coordinates. Render maps the node's longitude and latitude onto the control and rounds the
 * centre to whole pixels. It leaves the visual empty when the node lies outside the current render
 * extent.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using LorroZo.Core.Geo.Geometry;
using GalteZo.Annotations;
using GalteZo.ViewModels;
using Point = System.Windows.Point;

namespace GalteZo.GeoPlotter.DrawingVisuals
{
    public class DrawingVisualRoutePoint : DrawingVisualComponentAsset
    {
        private readonly RoutePointViewModel _routeNode;
        private static readonly Dictionary<VisualAsset.SelectedState, Brush> Brushes;
        private static readonly Dictionary<VisualAsset.SelectedState, Pen> Pens;

        /// <summary>
        /// Circle radius in device-independent pixels, the same for every state.
        /// </summary>
        private static readonly double NodeRadius = 16;

        static DrawingVisualRoutePoint()
        {
            Brushes = new Dictionary<VisualAsset.SelectedState, Brush>
            {
                [VisualAsset.SelectedState.Normal] = DrawingVisualHelpers.CreateFrozenBrush(Colors.Yellow, 0.5),
                [VisualAsset.SelectedState.Selected] = DrawingVisualHelpers.CreateFrozenBrush(Colors.Aqua, 0.5)
            };

            Pens = new Dictionary<VisualAsset.SelectedState, Pen>
            {
                [VisualAsset.SelectedState.Normal] = DrawingVisualHelpers.CreateFrozenPen(Colors.Yellow, 3, 1.0, PenLineJoin.Bevel),
                [VisualAsset.SelectedState.Selected] = DrawingVisualHelpers.CreateFrozenPen(Colors.Aqua, 1, 1.0, PenLineJoin.Bevel)
            };
        }

        public DrawingVisualRoutePoint([NotNull] RoutePointViewModel routeNode) : base(routeNode)
        {
            _routeNode = routeNode;
        }

        public override void Render(GeoPlotterVisual renderTo)
        {
            // A null result means the position cannot be mapped. Returning here, before RenderOpen
            // is called, leaves the previous drawing in place.
            var centre = renderTo.MapCoordsToControlCoords(_routeNode.Longitude, _routeNode.Latitude);
            if (!centre.HasValue) return;
            // Snaps the centre to whole pixels; for example (120.6, 45.2) becomes (121, 45).
            centre = new Point(Math.Round(centre.Value.X), Math.Round(centre.Value.Y));

            using (var dc = RenderOpen())
            {
                // Closing the context without drawing empties the visual, so a node outside the
                // view leaves no stale circle.
                if (!renderTo.RenderExtent.Contains(new LorroZo.Core.Geo.Geometry.Point(_routeNode.Latitude, _routeNode.Longitude)))
                {
                    dc.Close();
                    return;
                }

                // Draws an unfilled outline with the Normal pen, using the same radius on both
                // axes.
                dc.DrawEllipse(null, Pens[VisualAsset.SelectedState.Normal], centre.Value, NodeRadius, NodeRadius);
            }
        }
    }
}
