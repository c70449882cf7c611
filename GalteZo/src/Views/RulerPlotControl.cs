/*
 * Draws a sonar plot turned sideways, with time running down the screen (Position at the top edge,
 * Position - Width_ms at the bottom) and offset running across between UpperLimit and LowerLimit.
 * Screen points become (time, offset) pairs through ScreenYToTime and ScreenXToOffset. Those pairs
 * become geographic points by projecting sideways from the track position at that time. Pinch and
 * drag gestures change the scale settings and the playback position. In ruler mode, a button press
 * captures the mouse and anchors a left or right ruler overlay, mouse moves stretch its end point,
 * and button-up releases the capture.
 */
using LorroZo.Core.Geo.Operations;
using LorroZo.Core.Utils;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using GeoPoint = LorroZo.Core.Geo.Geometry.Point;

namespace Views
{
    public sealed class RulerPlotControl : SonarPlotterBase
    {
        /// <summary>
        /// At most one of the two rulers exists at a time, because both button-down handlers call
        /// ClearRulers before creating one.
        /// </summary>
        private LeftRulerOverlay leftRuler;

        private RightRulerOverlay rightRuler;

        /// <summary>
        /// Anchor of the current ruler as a (time, offset) pair, not in screen pixels.
        /// </summary>
        private Point? rulerStart;

        public RulerPlotControl()
        {
            // Releases the capture that OnMouseRightButtonDown takes in ruler mode.
            base.MouseRightButtonUp += new MouseButtonEventHandler(OnRightButtonUp);
        }

        /// <summary>
        /// Scales the time span and the offset span by factor about origin (X = time, Y = offset),
        /// so the origin keeps its relative place. Example: Width_ms 1000, factor 2, origin at
        /// Position - 500 gives ratio -0.5 and a new top of Position + 500 with width 2000, so the
        /// origin stays mid-window.
        /// </summary>
        protected override void ZoomAt(double factor, Point origin)
        {
            base.GetScaleSettings().AutoFit = false;
            double widthChange = base.GetScaleSettings().Width_ms * factor - base.GetScaleSettings().Width_ms;
            double horizontalRatio = (origin.X - base.Position) / base.GetScaleSettings().Width_ms;
            double heightChange = base.GetScaleSettings().Height * factor - base.GetScaleSettings().Height;
            double verticalRatio = (origin.Y - base.GetScaleSettings().UpperLimit) / base.GetScaleSettings().Height;
            Rect candidate = new Rect
            {
                X = base.Position - widthChange * horizontalRatio,
                Width = base.GetScaleSettings().Width_ms + widthChange,
                Y = base.GetScaleSettings().UpperLimit - heightChange * verticalRatio,
                Height = base.GetScaleSettings().Height + heightChange
            };
            Rect area = candidate;
            base.GetScaleSettings().GetDepthLimits(out double maxDepth, out double minDepth);
            double newWidth = area.Width;
            Size renderSize = RenderSize;
            // The new time span is kept only if its ratio to the pixel height stays between
            // MinHorizontalScale and MaxHorizontalScale; otherwise position and horizontal scale
            // stay unchanged.
            if ((newWidth / renderSize.Height >= PlotScaleSettings.MinHorizontalScale))
            {
                double width = area.Width;
                renderSize = RenderSize;
                if ((width / renderSize.Height <= PlotScaleSettings.MaxHorizontalScale))
                {
                    GetPlaybackModel().Position = area.Left;
                    PlotScaleSettings settings = base.GetScaleSettings();
                    double scaledWidth = area.Width;
                    renderSize = RenderSize;
                    settings.HorizontalScale = scaledWidth / renderSize.Height;
                }
            }
            // Zooming out past the full depth range snaps the offset span to exactly minDepth to
            // maxDepth and turns AutoFit back on.
            if (area.Height > maxDepth - minDepth)
            {
                candidate = new Rect
                {
                    X = base.Position - widthChange * horizontalRatio,
                    Width = base.GetScaleSettings().Width_ms + widthChange,
                    Y = minDepth,
                    Height = maxDepth - minDepth
                };
                area = candidate;
                base.GetScaleSettings().AutoFit = true;
            }
            // Offset limits change only for a height within the allowed range, and LowerLimit
            // stays at least MinimumHeight below UpperLimit.
            if ((area.Height >= PlotScaleSettings.MinimumHeight()) && (area.Height <= maxDepth - minDepth))
            {
                base.GetScaleSettings().UpperLimit = area.Top;
                base.GetScaleSettings().LowerLimit = Math.Max(area.Top + PlotScaleSettings.MinimumHeight(), area.Bottom);
            }
        }

        protected override void OnManipulationDelta(object sender, ManipulationDeltaEventArgs e)
        {
            // A spread gesture gives a scale above 1 and so a factor below 1, which zooms in.
            if (e.DeltaManipulation.Scale.X != 1.0)
            {
                ZoomAt(1.0 / e.DeltaManipulation.Scale.X, new Point(ScreenYToTime(e.ManipulationOrigin), ScreenXToOffset(e.ManipulationOrigin)));
            }

            // The axes are swapped: horizontal finger motion pans the offset, scaled by offset
            // units per pixel of width, and vertical motion pans time, scaled by milliseconds per
            // pixel of height.
            if (e.DeltaManipulation.Translation.Length != 0.0)
            {
                double verticalShift = e.DeltaManipulation.Translation.X * (base.GetScaleSettings().Height / base.RenderSize.Width);
                double timeShift = e.DeltaManipulation.Translation.Y * (base.GetScaleSettings().Width_ms / RenderSize.Height);
                base.GetScaleSettings().VerticalPosition += verticalShift;
                GetPlaybackModel().Position += timeShift;
            }

            e.Handled = true;
            // Inertial motion that reaches either end of the playback time range reports boundary
            // feedback.
            if (e.IsInertial && ((Position >= GetPlaybackModel().MaxTimePosition) || (Position <= GetPlaybackModel().MinTimePosition)))
            {
                e.ReportBoundaryFeedback(e.DeltaManipulation);
            }
        }

        /// <summary>
        /// Takes pixels per offset unit from the width, expresses the pixel height in those units,
        /// multiplies by 1000 and the mean track speed at the bottom and top times, then divides by
        /// the height. Example: width 500 over range 50, height 400, speeds 1 and 3 give 80000 /
        /// 400 = 200.
        /// </summary>
        protected override double GetDistancePerPixel()
        {
            Size renderSize = RenderSize;
            double pixelsPerUnit = renderSize.Width / (LowerLimit - UpperLimit);
            renderSize = RenderSize;
            double span = renderSize.Height / pixelsPerUnit;
            double startSpeed = base.GetScaleSettings().TrackChannel.track_metrics.speed_mps_at_time((int)(Position - Width_ms));
            double endSpeed = base.GetScaleSettings().TrackChannel.track_metrics.speed_mps_at_time((int)Position);
            double distance = 1000.0 * span * ((startSpeed + endSpeed) / 2.0);
            renderSize = RenderSize;
            return (distance / renderSize.Height);
        }

        public override double MeasureDistance(Point start, Point end)
        {
            GeoPoint startPosition = ScreenToGeoPoint(start);
            GeoPoint endPosition = ScreenToGeoPoint(end);
            // Both screen points go through the same projection, so the result is the ground
            // distance in metres between the two projected positions.
            return DistanceCalculations.distance_point_to_point_metres(startPosition.Latitude, startPosition.Longitude, endPosition.Latitude, endPosition.Longitude);
        }

        protected override void ClearRulers()
        {
            // Nulling the fields as well as removing the overlays stops OnMouseMove from updating
            // a ruler that is no longer shown.
            if (rightRuler != null)
            {
                GetOverlays().Remove(rightRuler);
                rightRuler = null;
            }

            if (leftRuler != null)
            {
                GetOverlays().Remove(leftRuler);
                leftRuler = null;
            }
        }

        protected override void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // In ruler mode the press anchors a new left ruler and clears the ContextMenu; in
            // other modes the base behaviour runs.
            if (MapViewModel.Instance.VisualPlotterMouseMode == PlotterMouseMode.Ruler)
            {
                Mouse.Capture(this);
                ClearRulers();
                rulerStart = new Point?(new Point(ScreenYToTime(e.GetPosition(this)), ScreenXToOffset(e.GetPosition(this))));
                leftRuler = new LeftRulerOverlay(this, rulerStart.Value, null);
                GetOverlays().Add(leftRuler);
                base.ContextMenu = null;
            }
            else
            {
                base.OnMouseLeftButtonDown(sender, e);
            }
        }

        private void OnRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (this == Mouse.Captured)
            {
                ReleaseMouseCapture();
            }
        }

        protected override void OnMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (MapViewModel.Instance.VisualPlotterMouseMode == PlotterMouseMode.Ruler)
            {
                Mouse.Capture(this);
                ClearRulers();
                rulerStart = new Point?(new Point(ScreenYToTime(e.GetPosition(this)), ScreenXToOffset(e.GetPosition(this))));
                rightRuler = new RightRulerOverlay(this, rulerStart.Value, null);
                GetOverlays().Add(rightRuler);
            }

            // The base handler also runs in ruler mode, and is skipped only in draw mode.
            if (MapViewModel.Instance.VisualPlotterMouseMode != PlotterMouseMode.Draw)
            {
                base.OnMouseRightButtonDown(sender, e);
            }
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            // Releasing the left button always makes this plot's channel the selected one.
            GetPlaybackModel().SonarChannelList.SelectChannel(base.GetScaleSettings().Channel);
            if (this == Mouse.Captured)
            {
                ReleaseMouseCapture();
            }

            if (DragTracker != null)
            {
                // A flick faster than 20 turns vertical velocity times 8 into time through
                // milliseconds per pixel. Example: velocity Y 50, Width_ms 2000, height 400 gives
                // 400 × 5 = 2000 of momentum.
                if (DragTracker.GetVelocity().Length > 20.0)
                {
                    double momentum = DragTracker.GetVelocity().Y * 8.0;
                    double timePerPixel = Width_ms / RenderSize.Height;
                    GetPlaybackModel().ApplyMomentum(timePerPixel * momentum);
                }
            }
            DragTracker = null;
            base.OnMouseLeftButtonUp(e);
        }

        protected override void OnMouseMove(object sender, MouseEventArgs e)
        {
            // Rulers follow the pointer only while this control holds the capture taken on
            // button-down.
            if (MapViewModel.Instance.VisualPlotterMouseMode == PlotterMouseMode.Ruler && this == Mouse.Captured)
            {
                if (rightRuler != null)
                {
                    rightRuler.UpdateEndPoint(new Point(ScreenYToTime(e.GetPosition(this)), ScreenXToOffset(e.GetPosition(this))));
                    rightRuler.Refresh();
                }
                else if (leftRuler != null)
                {
                    leftRuler.UpdateEndPoint(new Point(ScreenYToTime(e.GetPosition(this)), ScreenXToOffset(e.GetPosition(this))));
                    leftRuler.Refresh();
                }
            }

            base.OnMouseMove(sender, e);
        }

        public override Point? TimeDepthToPoint(int time, double depth)
        {
            if (base.GetScaleSettings() != null)
            {
                // Depth at UpperLimit maps to the left edge, or the right edge when reversed. Time
                // at Position maps to the top edge and Position - Width_ms to the bottom edge.
                return new Point
                {
                    X = base.IsReversed
                        ? RenderSize.Width - RenderSize.Width / (LowerLimit - UpperLimit) * (depth - UpperLimit)
                        : RenderSize.Width / (LowerLimit - UpperLimit) * (depth - UpperLimit),
                    Y = RenderSize.Height - (time - (Position - Width_ms)) / Width_ms * RenderSize.Height
                };
            }

            // Callers get null when there are no scale settings yet.
            return null;
        }

        public override GeoPoint ProjectOffsetPosition(double offset, int time)
        {
            double projectedX = 0.0;
            double projectedY = 0.0;
            try
            {
                GeoPoint trackPosition = base.GetScaleSettings().TrackChannel.track_metrics.position_at_time(time, obtain_interpolated: true);
                // Adding 270 and wrapping turns the heading 90 degrees to one side, perpendicular
                // to the track: a heading of 90 gives 0 and 10 gives 280.
                double bearing = MathUtils.to_radians((base.GetScaleSettings().TrackChannel.track_metrics.bearing_at_time(time) + 270.0) % 360.0);
                offset = AdjustOffsetForDepth(offset, time);
                DistanceCalculations.position_at_distance_and_bearing(trackPosition, offset, bearing, out projectedX, out projectedY);
            }
            catch (Exception)
            {
            }
            // Any exception in the lookup or projection leaves both coordinates at 0.0 instead of
            // propagating.
            return new GeoPoint(projectedX, projectedY);
        }

        public override GeoPoint ScreenToGeoPoint(Point screenPoint)
        {
            int time = (int)ScreenYToTime(screenPoint);
            double offset = ScreenXToOffset(screenPoint);
            return ProjectOffsetPosition(offset, time);
        }

        /// <summary>
        /// Treats the offset as a slant range and the track depth (divided by 100) as one leg,
        /// returning the other leg with the original sign. Example: offset -5, depth 3 gives -4;
        /// any offset whose magnitude is at most the depth gives 0.
        /// </summary>
        public double AdjustOffsetForDepth(double offset, int time)
        {
            double adjusted = offset;
            int sign = Math.Sign(offset);
            double depth = base.GetScaleSettings().TrackChannel.track_metrics.depth_at_time(time) / 100.0;
            if (Math.Abs(offset) <= depth)
            {
                adjusted = 0.0;
            }
            else
            {
                adjusted = sign * Math.Sqrt(offset * offset - depth * depth);
            }

            return adjusted;
        }

        /// <summary>
        /// Returns the offset unchanged, without the depth correction of AdjustOffsetForDepth.
        /// </summary>
        public double KeepOffset(double offset, int time)
        {
            return offset;
        }

        /// <summary>
        /// Inverse of the X mapping in TimeDepthToPoint: unreversed, x = 0 gives UpperLimit and the
        /// right edge gives LowerLimit; reversed, the ends swap.
        /// </summary>
        public override double ScreenXToOffset(Point screenPoint)
        {
            if (!base.IsReversed)
            {
                return LowerLimit - (RenderSize.Width - screenPoint.X) / RenderSize.Width * (LowerLimit - UpperLimit);
            }

            return UpperLimit + (RenderSize.Width - screenPoint.X) / RenderSize.Width * (LowerLimit - UpperLimit);
        }

        /// <summary>
        /// y = 0 gives Position, and the bottom edge gives Position - Width_ms.
        /// </summary>
        public override double ScreenYToTime(Point screenPoint)
        {
            return Position - Width_ms + (RenderSize.Height - screenPoint.Y) / RenderSize.Height * Width_ms;
        }

        protected override PlotInteractionHandler CreateInteractionHandler()
        {
            return new DefaultInteractionHandler(this);
        }

        protected override void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(sender, e);
            // Only a change to the one property named by this resource string forces a redraw.
            if (e.PropertyName == StringResources.GetString(997664064))
            {
                InvalidateVisual();
            }
        }

        /// <summary>
        /// Both conversions express a pixel amount as a fraction of the current render size.
        /// </summary>
        protected override double ValueToHeight(double value)
        {
            return value / RenderSize.Height;
        }

        protected override double ValueToWidth(double value)
        {
            return value / RenderSize.Width;
        }
    }
}
