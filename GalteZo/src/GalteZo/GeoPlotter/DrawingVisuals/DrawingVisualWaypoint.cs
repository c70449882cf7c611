/*
 * Draws one waypoint pin and handles its hover tooltip and dragging. Render stores the pin's
 * screen rectangle as a geographic extent in _pinExtent, and MouseOver hit-tests against it, so
 * hovering only works after a render has reached that step. DragStart records the model position
 * only when waypoints are unlocked, and Dragging moves the view model by the delta from that
 * start. DragEnd then issues an undoable MoveWaypointCommand with the start position. Rendering
 * also draws a proximity-alarm circle, and a lock image when a locked waypoint is dragged.
 */
using LorroZo.Core.Geo.Geometry;
using LorroZo.Models.GPSAssets.Waypoints;
using GalteZo.Controls.ToolTips;
using GalteZo.ViewModels;
using GalteZo.ViewModels.Commands;
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Point = System.Windows.Point;

namespace GalteZo.GeoPlotter.DrawingVisuals
{
    public class DrawingVisualWaypoint : DrawingVisualComponentAsset
    {
        public WaypointViewModel WaypointViewModel { get; set; }

        private static Brush AlarmRadiusBrush;
        private static Pen AlarmRadiusPen;
        private static readonly Pen NormalPen;
        private static readonly Pen SelectedPen;
        private static readonly Pen MouseOverPen;
        private static readonly Brush LockBrush;
        /// <summary>
        /// Model longitude in X and latitude in Y at drag start; null when no drag is running or
        /// waypoints were locked.
        /// </summary>
        private Point? _dragStart;
        /// <summary>
        /// Written by Render and read by MouseOver; it stays null until a render gets past all the
        /// early exits.
        /// </summary>
        private GeographicExtent _pinExtent;
        private WaypointImage _waypointImageInfo;    
        private readonly WaypointRenderer WaypointRenderer;
        private DrawingVisualToolTip _toolTip;

        static DrawingVisualWaypoint()
        {
            SelectedPen = DrawingVisualHelpers.CreateFrozenPen(Colors.Yellow, 2, 1d, PenLineJoin.Bevel);
            NormalPen = DrawingVisualHelpers.CreateFrozenPen(Colors.DarkGray, 1, 1d, PenLineJoin.Bevel);
            MouseOverPen = DrawingVisualHelpers.CreateFrozenPen(Colors.Aqua, 2, 1d, PenLineJoin.Bevel);
            AlarmRadiusBrush = DrawingVisualHelpers.CreateFrozenBrush(Colors.Red, 0.3);
            AlarmRadiusPen = DrawingVisualHelpers.CreateFrozenPen(Colors.Red, 1, 1d, PenLineJoin.Bevel);

            // Loaded from the application's resources at 40% opacity and frozen so every instance
            // can share it.
            LockBrush = new ImageBrush(new BitmapImage(new Uri("pack://application:,,,/Resources/Images/Locked200.png")))
            {
                Opacity = 0.4,
            };
            LockBrush.Freeze();
        }

        public DrawingVisualWaypoint(WaypointViewModel waypoint) : base(waypoint)
        {
            AcceptsMouseEvents = true;
            WaypointViewModel = waypoint;
            WaypointRenderer = new WaypointRenderer();
            _toolTip = new DrawingVisualToolTip(waypoint);
        }

        public override void MouseLeave()
        {
            base.MouseLeave();
            _toolTip.MouseLeave();
        }

        public override VisualAsset MouseOver(Point latLon)
        {
            // latLon carries longitude in X and latitude in Y, while the geometry Point takes
            // latitude first, matching the Contains call in Render.
            if (_pinExtent == null ||
                !_pinExtent.Contains(new LorroZo.Core.Geo.Geometry.Point(latLon.Y, latLon.X)))
                return null;
            // The tooltip is raised before the base class handles the hover.
            _toolTip.MouseOver(new WaypointToolTip() {DataContext = WaypointViewModel});
           
            return base.MouseOver(latLon);
        }

        public override void Dragging(Point deltaLatLon)
        {
            if (_dragStart.HasValue)
            {
                // The delta is added to the fixed start rather than to the current position, so
                // repeated calls do not accumulate; e.g. start (10, 50) with delta (0.2, -0.1)
                // gives longitude 10.2 and latitude 49.9.
                WaypointViewModel.Latitude = _dragStart.Value.Y + deltaLatLon.Y;
                WaypointViewModel.Longitude = _dragStart.Value.X + deltaLatLon.X;
            }
        }

        public override void DragStart()
        {
            // The lock is checked only here, so locking during a drag does not stop it; while
            // locked, Dragging does nothing.
            if (!WaypointViewModel.WaypointCollectionViewModel.LockWaypoints)
                _dragStart = new Point(WaypointViewModel.Model.Longitude, WaypointViewModel.Model.Latitude);
            base.DragStart();
        }

        public override void DragEnd()
        {
            // The move goes through the undo manager with the starting position so it can be
            // undone; the drag start is only set when waypoints were unlocked at DragStart.
            if (_dragStart.HasValue)
                UndoManager.Instance.ExecuteCommand(
                    new MoveWaypointCommand(WaypointViewModel, _dragStart.Value.X, _dragStart.Value.Y));
            // Clearing the start makes later Dragging calls no-ops until the next DragStart.
            _dragStart = null;
            base.DragEnd();
        }

        public Rect PinRect(Point drawingCoords)
        {
            // The pin's top-left is 30 pixels above the location plus the renderer's hot-spot
            // offset, and its size comes from PinSize.
            return new Rect(
                new Point(
                    drawingCoords.X + WaypointRenderer.HotSpotOffset.X,
                    drawingCoords.Y - 30 + WaypointRenderer.HotSpotOffset.Y), WaypointRenderer.PinSize);
        }

        public override void Render(GeoPlotterVisual renderTo)
        {
            Point? location = renderTo.MapCoordsToControlCoords(WaypointViewModel.Model.Longitude, WaypointViewModel.Model.Latitude);
            // An unmappable position returns without clearing, leaving the last drawing in place.
            if (!location.HasValue) return;
            if (!ApplicationSettingsViewModel.Instance.ShowWaypoints || 
                (!ApplicationSettingsViewModel.Instance.ShowHiddenAssets && WaypointViewModel.DisplayStatus == Waypoint.WaypointDisplayStatus.Hidden))
            {
                RenderOpen().Close();
                return;
            }

            // Rounds to whole pixels so the pin is drawn at an integer position.
            location  = new Point(Math.Round(location.Value.X), Math.Round(location.Value.Y));
            using (var context = RenderOpen())
            {
                if (!renderTo.RenderExtent.Contains(
                        new LorroZo.Core.Geo.Geometry.Point(WaypointViewModel.Model.Latitude, WaypointViewModel.Model.Longitude)) ||
                    WaypointViewModel.HideDuringRouteEditing ||
                    WaypointViewModel.IsRoutePointOnly)
                {
                    context.Close();
                    return;
                }

                // Same scale formula as the cluster visual: degrees of view height times about 111
                // km, over the pixel height.
                double metresPerPixel = renderTo.RenderExtent.Height * 111000d / renderTo.RenderSize.Height;
                // With clustering on, the pin is hidden once the scale is coarser than its
                // parent's MetresPerPixel.
                if (ApplicationSettingsViewModel.Instance.UseWaypointClustering && WaypointViewModel.Parent != null &&
                    metresPerPixel > WaypointViewModel.Parent.MetresPerPixel)
                {
                    context.Close();
                    return;
                }

                var pinRect = PinRect(location.Value);
                // Converts pin corners back to map coordinates; control Y grows downward, so
                // BottomLeft gives the minimum latitude and TopRight the maximum.
                _pinExtent = new GeographicExtent()
                {
                    MinLongitude = renderTo.ControlToMapCoords(pinRect.BottomLeft).Value.X,
                    MinLatitude = renderTo.ControlToMapCoords(pinRect.BottomLeft).Value.Y,
                    MaxLongitude = renderTo.ControlToMapCoords(pinRect.TopRight).Value.X,
                    MaxLatitude = renderTo.ControlToMapCoords(pinRect.TopRight).Value.Y
                };


                // Alarm radius in pixels is metres divided by metres per pixel; e.g. 100 m at 20 m
                // per pixel gives a 5-pixel radius. The circle is drawn only when the alarm
                // exceeds 15.
                double alarmRadius = WaypointViewModel.ProximityAlarm / metresPerPixel;
                if (WaypointViewModel.ProximityAlarm > 15)
                {
                    // Sets edge mode for the whole visual, and nothing here sets it back.
                    VisualEdgeMode = EdgeMode.Unspecified;
                    context.DrawEllipse(AlarmRadiusBrush, AlarmRadiusPen, location.Value, alarmRadius, alarmRadius);
                }

                // Normal and MouseOver differ only in the pen; Selected and Dragging share one
                // branch, which uses the single-selection drawing unless several waypoints are
                // selected.
                switch (State)
                {
                    
                    case VisualAsset.SelectedState.Normal:
                        WaypointRenderer.DrawWaypoint(context, renderTo, location.Value, WaypointViewModel, NormalPen, WaypointViewModel.DisplayStatus == Waypoint.WaypointDisplayStatus.Hidden);
                        break;
                    case VisualAsset.SelectedState.MouseOver:
                        WaypointRenderer.DrawWaypoint(context, renderTo, location.Value, WaypointViewModel, MouseOverPen, WaypointViewModel.DisplayStatus == Waypoint.WaypointDisplayStatus.Hidden);
                        break;
                    case VisualAsset.SelectedState.Selected:
                    case VisualAsset.SelectedState.Dragging:
                        if (WaypointViewModel.MultipleSelections)
                        {
                            WaypointRenderer.DrawWaypoint(context, renderTo, location.Value, WaypointViewModel, SelectedPen,  WaypointViewModel.DisplayStatus == Waypoint.WaypointDisplayStatus.Hidden);
                        }
                        else
                        {
                            WaypointRenderer.DrawSingleSelectedWaypoint(context, renderTo, location.Value, WaypointViewModel, SelectedPen);
                        }

                        if (State == VisualAsset.SelectedState.Dragging && WaypointViewModel.WaypointCollectionViewModel.LockWaypoints)
                        {
                            // A 150 × 150 lock image centred on the control marks a drag attempt
                            // on a locked waypoint.
                            var ellipseRect = new Rect(new Point(renderTo.RenderSize.Width / 2 - 75, renderTo.RenderSize.Height / 2 - 75), new Size(150, 150));
                            context.DrawRectangle(LockBrush, null, ellipseRect);
                        }
                        break;
                }
            }
        }
    }
}
