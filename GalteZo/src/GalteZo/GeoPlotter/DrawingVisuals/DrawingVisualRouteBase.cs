/*
 * Provides the shared drawing resources and polyline rendering for route visuals on the geo
 * plotter. Static tables keyed by selection state hold a frozen brush, pen, faded pen, node radius
 * and triangle geometry for each state, so all route instances share one set of objects. A derived
 * class first calls CreateRouteGeometry with its points, which builds a multi-scale polyline. It
 * then calls RenderRouteGeometry from its render pass to stroke the version that suits the current
 * zoom.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using LorroZo.Core.Geo.Geometry;
using GalteZo.Annotations;
using GalteZo.ViewModels;
using GalteZo.WeakEventListeners;
using Point = System.Windows.Point;

namespace GalteZo.GeoPlotter.DrawingVisuals
{
    public abstract class DrawingVisualRouteBase : DrawingVisualComponentAsset
    {
        /// <summary>
        /// Null until CreateRouteGeometry runs. RenderRouteGeometry reads it without a check, so
        /// that call order is required.
        /// </summary>
        protected PolyLineGeometryMultiScaler _geometries;

        protected static readonly Dictionary<VisualAsset.SelectedState, Brush> Brushes;
        protected static readonly Dictionary<VisualAsset.SelectedState, Pen> Pens;

        /// <summary>
        /// Same colours as Pens. The only difference is the third argument passed to the helper,
        /// 0.4 here against 1.0 there.
        /// </summary>
        protected static readonly Dictionary<VisualAsset.SelectedState, Pen> HiddenPens;

        // Base triangle size for normal route; scales up for mouseover & selected
        public static readonly Dictionary<VisualAsset.SelectedState, double> NodeRadii = new()
        {
            [VisualAsset.SelectedState.Normal] = 10,
            [VisualAsset.SelectedState.MouseOver] = 15,
            [VisualAsset.SelectedState.Selected] = 15
        };

        /// <summary>
        /// Edge length of the square box each triangle is built in; mouse-over and selected are 1.5
        /// times the normal size. Static field initializers run in textual order, so this table
        /// must stay declared above Triangles, which reads it.
        /// </summary>
        public static readonly Dictionary<VisualAsset.SelectedState, double> TriangleSizes = new()
        {
            [VisualAsset.SelectedState.Normal] = 20,
            [VisualAsset.SelectedState.MouseOver] = 30,
            [VisualAsset.SelectedState.Selected] = 30
        };

        // Pre-generate triangle geometries per state
        public static readonly Dictionary<VisualAsset.SelectedState, StreamGeometry> Triangles =
            new()
            {
                [VisualAsset.SelectedState.Normal] = CreateTriangleGeometry(TriangleSizes[VisualAsset.SelectedState.Normal]),
                [VisualAsset.SelectedState.MouseOver] = CreateTriangleGeometry(TriangleSizes[VisualAsset.SelectedState.MouseOver]),
                [VisualAsset.SelectedState.Selected] = CreateTriangleGeometry(TriangleSizes[VisualAsset.SelectedState.Selected])
            };

        /// <summary>
        /// Builds a closed, filled triangle with its base along the bottom of a size-by-size box
        /// and its apex at the top centre. For size 20 the corners are (0,20), (10,0) and (20,20).
        /// </summary>
        private static StreamGeometry CreateTriangleGeometry(double size)
        {
            var geom = new StreamGeometry();
            using (var gc = geom.Open())
            {
                gc.BeginFigure(new Point(0, size), true, true);
                gc.LineTo(new Point(size / 2, 0), true, false);
                gc.LineTo(new Point(size, size), true, false);
            }
            // Freezing makes the geometry read-only, so the one static instance per state can be
            // shared by every visual and used across threads.
            geom.Freeze();
            return geom;
        }

        /// <summary>
        /// Runs after the field initializers above, and before any instance can be created, so
        /// Brushes, Pens and HiddenPens are already filled when a constructor runs.
        /// </summary>
        static DrawingVisualRouteBase()
        {
            Brushes = new Dictionary<VisualAsset.SelectedState, Brush>
            {
                [VisualAsset.SelectedState.Normal] = DrawingVisualHelpers.CreateFrozenBrush(Colors.GreenYellow, 0.5),
                [VisualAsset.SelectedState.MouseOver] = DrawingVisualHelpers.CreateFrozenBrush(Colors.GreenYellow, 0.5),
                [VisualAsset.SelectedState.Selected] = DrawingVisualHelpers.CreateFrozenBrush(Colors.Yellow, 0.5)
            };

            Pens = new Dictionary<VisualAsset.SelectedState, Pen>
            {
                [VisualAsset.SelectedState.Normal] = DrawingVisualHelpers.CreateFrozenPen(Colors.GreenYellow, 3, 1.0, PenLineJoin.Bevel),
                [VisualAsset.SelectedState.MouseOver] = DrawingVisualHelpers.CreateFrozenPen(Colors.GreenYellow, 3, 1.0, PenLineJoin.Bevel),
                [VisualAsset.SelectedState.Selected] = DrawingVisualHelpers.CreateFrozenPen(Colors.Yellow, 3, 1.0, PenLineJoin.Bevel)
            };

            HiddenPens = new Dictionary<VisualAsset.SelectedState, Pen>
            {
                [VisualAsset.SelectedState.Normal] = DrawingVisualHelpers.CreateFrozenPen(Colors.GreenYellow, 3, 0.4, PenLineJoin.Bevel),
                [VisualAsset.SelectedState.MouseOver] = DrawingVisualHelpers.CreateFrozenPen(Colors.GreenYellow, 3, 0.4, PenLineJoin.Bevel),
                [VisualAsset.SelectedState.Selected] = DrawingVisualHelpers.CreateFrozenPen(Colors.Yellow, 3, 0.4, PenLineJoin.Bevel)
            };
        }

        /// <summary>
        /// Sets AcceptsMouseEvents so that route visuals take part in the plotter's mouse handling.
        /// </summary>
        protected DrawingVisualRouteBase([NotNull] VisualAsset route) : base(route)
        {
            AcceptsMouseEvents = true;
        }

        /// <summary>
        /// Wraps the points in a PolyLine and a multi-scaler that serves geometry per scale.
        /// Calling it again replaces the previous geometry.
        /// </summary>
        protected void CreateRouteGeometry(IEnumerable<LorroZo.Core.Geo.Geometry.Point> points)
        {
            _geometries = new PolyLineGeometryMultiScaler(new PolyLineMultiScaler(new PolyLine(points)));
        }

        /// <summary>
        /// Draws nothing when no geometry is returned for the scale, or when either anchor cannot
        /// be mapped to control coordinates. The geometry's centre and its north-west corner are
        /// mapped to the screen and passed to its transform, which places and sizes the stored
        /// shape. Only the pen strokes it; there is no fill.
        /// </summary>
        protected void RenderRouteGeometry(GeoPlotterVisual renderTo, DrawingContext dc, Pen pen)
        {
            var geometry = _geometries.GeometryForScale(renderTo.RenderExtent.Height, renderTo.RenderSize.Height);
            if (geometry == null) return;
            var center = renderTo.MapCoordsToControlCoords(geometry.Extent.Center.Longitude, geometry.Extent.Center.Latitude);
            if (!center.HasValue) return;
            var corner = renderTo.MapCoordsToControlCoords(geometry.Extent.MinLongitude, geometry.Extent.MaxLatitude);
            if (!corner.HasValue) return;
            geometry.Transform.Update(center.Value, corner.Value);
            dc.DrawGeometry(null, pen, geometry.Geometry);
        }
    }
}
