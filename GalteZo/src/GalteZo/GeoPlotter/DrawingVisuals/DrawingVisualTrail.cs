/*
 * Draws a trail as one or more polylines coloured from a fixed palette. A wider highlight stroke
 * goes underneath while the trail is hovered, selected or dragged. The constructor builds a
 * multi-scale geometry for each trail segment on worker threads and adds the results on the UI
 * thread, which then redraws with the last render target. Render picks the geometry for the
 * current zoom, positions it with its transform, and clears the visual when the trail is out of
 * view or switched off in settings. Hovering also drives a delayed tooltip.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using LorroZo.Core.Geo.Geometry;
using GalteZo.Annotations;
using GalteZo.ViewModels;
using Timer = System.Threading.Timer;
using Point = System.Windows.Point;

namespace GalteZo.GeoPlotter.DrawingVisuals
{
    public class DrawingVisualTrail : DrawingVisualComponentAsset
    {
        private readonly List<PolyLineGeometryMultiScaler> _geometries;
        private static readonly Pen MouseOverPen;
        private static readonly Pen SelectedPen;
        private readonly TrailViewModel _trail;
        /// <summary>
        /// One frozen pen per palette colour, in TrailViewModel.Colours order, so a trail's
        /// ColourId indexes it directly. The hidden list matches it index for index, using brushes
        /// at 0.4 opacity.
        /// </summary>
        private static List<Pen> _trailPens;
        private static List<Pen> _hiddenTrailPens;
        private DrawingVisualToolTip _toolTip;
        /// <summary>
        /// The last target passed to Render. The geometry-build continuation uses it to redraw once
        /// the segments are ready.
        /// </summary>
        private GeoPlotterVisual _renderTo;

        static DrawingVisualTrail()
        {
            _trailPens = new List<Pen>();
            _hiddenTrailPens = new List<Pen>();
            foreach (var colour in TrailViewModel.Colours)
            {
                var brush = new SolidColorBrush(colour);
                brush.Freeze();
                var pen = new Pen(brush, 3) {LineJoin = PenLineJoin.Round};
                pen.Freeze();
                _trailPens.Add(pen);

                var hbrush = new SolidColorBrush(colour) {Opacity = 0.4};
                hbrush.Freeze();
                var hpen = new Pen(hbrush, 3) {LineJoin = PenLineJoin.Round};
                hpen.Freeze();
                _hiddenTrailPens.Add(hpen);
            }

            // The highlight pens are wider than the 3-wide trail pen, so when drawn first they
            // show as a border around the coloured line.
            MouseOverPen = new Pen(Brushes.DimGray, 5) {LineJoin = PenLineJoin.Round};
            MouseOverPen.Freeze();
            SelectedPen = new Pen(Brushes.Yellow, 7) {LineJoin = PenLineJoin.Round};
            SelectedPen.Freeze();
        }

        public DrawingVisualTrail([NotNull] TrailViewModel trail) : base(trail)
        {
            _trail = trail;
            _geometries = new List<PolyLineGeometryMultiScaler>();
            GenerateMultiscaleGeometries();
            AcceptsMouseEvents = true;
            _toolTip = new DrawingVisualToolTip(trail);
        }

        public override VisualAsset MouseOver(Point latLon)
        {
            // Only entering the hover state starts the tooltip. Further moves while already
            // hovered go straight to the base class.
            if (State == VisualAsset.SelectedState.MouseOver)
                return base.MouseOver(latLon);
            _toolTip.MouseOver(new Controls.ToolTips.TrailToolTip {DataContext = _trail});
            return base.MouseOver(latLon);
        }

        public override void MouseLeave()
        {
            base.MouseLeave();
            _toolTip?.MouseLeave();
        }

        private void GenerateMultiscaleGeometries()
        {
            // The bag is filled in parallel, so _geometries does not keep the order of the trail's
            // segments.
            var multiscalers = new ConcurrentBag<PolyLineMultiScaler>();
            Task.Run(() =>
            {
                // Segments are converted in parallel, off the UI thread, each into its own
                // PolyLine and multi-scaler.
                Parallel.ForEach(_trail.TrailSegments, segment =>
                {
                    multiscalers.Add(new PolyLineMultiScaler(new PolyLine(segment)));
                });
            }).ContinueWith(p =>
            {
                // The continuation is scheduled on the synchronization context captured when the
                // build started. Adding to _geometries and redrawing therefore happen on that
                // thread rather than alongside Render.
                foreach (var multiscaler in multiscalers)
                {
                    _geometries.Add(new PolyLineGeometryMultiScaler(multiscaler));
                }
                // The map drew this trail empty while the geometries were being built.
                if (_renderTo != null) Render(_renderTo);
            }, TaskScheduler.FromCurrentSynchronizationContext());
        }

        public override void Render(GeoPlotterVisual renderTo)
        {
            _renderTo = renderTo;
            // Clears the visual when there is nothing to show: no view extent, no trail extent, no
            // overlap between them, trails switched off, or a hidden trail while hidden assets are
            // not shown.
            if (_geometries == null ||
                renderTo.RenderExtent == null ||
                _trail.Extent == null ||
                !renderTo.RenderExtent.Overlaps(_trail.Extent) ||
                !ApplicationSettingsViewModel.Instance.ShowTrails ||
                (!ApplicationSettingsViewModel.Instance.ShowHiddenAssets && !_trail.Visible))
            {
                // Opening and closing a context at once empties the visual.
                RenderOpen().Close();
                return;
            }

            using (var dc = RenderOpen())
            {
                foreach (var geometry in _geometries)
                {
                    var mgeom = geometry.GeometryForScale(renderTo.RenderExtent.Height, renderTo.RenderSize.Height);
                    // A null result means no geometry was returned for this scale, and that
                    // segment is skipped.
                    if (mgeom == null) continue;
                    var centre = renderTo.MapCoordsToControlCoords(mgeom.Extent.Center.Longitude,
                        mgeom.Extent.Center.Latitude);
                    var point = renderTo.MapCoordsToControlCoords(mgeom.Extent.MinLongitude,
                        mgeom.Extent.MaxLatitude);
                    if (centre != null && point != null)
                    {
                        mgeom.Transform.Update(centre.Value, point.Value);

                        // An out-of-range ColourId falls back to the first palette colour. With a
                        // palette of five colours, for example, an id of 7 or -1 uses index 0.
                        var trailColourIndex = _trail.ColourId >= 0 && _trail.ColourId < _trailPens.Count
                            ? _trail.ColourId
                            : 0;

                        var pen = _trail.Visible ? _trailPens[trailColourIndex] : _hiddenTrailPens[trailColourIndex];

                        // The highlight is drawn before the trail pen, so the narrower coloured
                        // line sits on top. The Normal state draws no highlight.
                        switch (_trail.State)
                        {
                            case VisualAsset.SelectedState.MouseOver:
                                dc.DrawGeometry(null, MouseOverPen, mgeom.Geometry);
                                break;
                            case VisualAsset.SelectedState.Selected:
                            case VisualAsset.SelectedState.Dragging:
                                dc.DrawGeometry(null, SelectedPen, mgeom.Geometry);
                                break;
                        }

                        dc.DrawGeometry(null, pen, mgeom.Geometry);
                    }
                }
            }
        }
    }
}
