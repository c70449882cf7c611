/*
 * Presents a sonar channel with time running up the control, newest at the top, and a depth value
 * running across it, mirrored left to right when hardware graphics are in use. Screen points
 * become a time and a depth value; the value is reduced from slant to horizontal distance using
 * the track depth and projected sideways from the track position along a heading turned a quarter
 * turn. Zoom and touch manipulation update the shared viewer position and the channel's limits and
 * scales. Left and right presses in Ruler mode start a ruler or a height measure, and mouse moves
 * extend it while the control holds capture.
 */
using LorroZo.Core.Geo.Geometry;
using LorroZo.Core.Geo.Operations;
using LorroZo.Core.Utils;
using GalteZo.GeoPlotter;
using GalteZo.ViewModels;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Point = System.Windows.Point;
using GeoPoint = LorroZo.Core.Geo.Geometry.Point;


namespace GalteZo.SonarViewer {
  public class VerticalSonarViewerVisual : SonarViewerVisual {

    private SonarViewerMeasureHeightVisual _measure_height_visual;
    private SonarViewerRulerVisual _ruler_visual;
    private Point? _start_measure;

    /// <summary>
    /// Right-button release is handled here to end the capture taken by a Ruler-mode right press.
    /// </summary>
    public VerticalSonarViewerVisual() : base() {
      MouseRightButtonUp += VerticalSonarViewerVisual_MouseRightButtonUp;
    }


    /// <summary>
    /// centre_of_zoom is in data units (time, depth), and the new window is scaled about it so the
    /// centre keeps its relative place. Example: Position 10000, Width_ms 5000 and centre time 8000
    /// give proportion -0.4; a factor of 2 adds 5000, so the end moves to 12000 with width 10000,
    /// and 8000 still sits 60% along the window.
    /// </summary>
    protected override void zoom(double zoom_factor, Point centre_of_zoom) {
      _visual_view_model.AutoFit = false;
      double width_change = _visual_view_model.Width_ms * zoom_factor - _visual_view_model.Width_ms;
      double width_centre_proportion = (centre_of_zoom.X - Position) / _visual_view_model.Width_ms;
      double height_change = _visual_view_model.Height * zoom_factor - _visual_view_model.Height;
      double height_centre_proportion = (centre_of_zoom.Y - _visual_view_model.UpperLimit) / _visual_view_model.Height;

      Rect new_d_rect = new Rect {
        X = Position - width_change * width_centre_proportion,
        Width = _visual_view_model.Width_ms + width_change,
        Y = _visual_view_model.UpperLimit - height_change * height_centre_proportion,
        Height = _visual_view_model.Height + height_change
      };

      double max_height, min_height;

      // With no displayed limits nothing changes beyond AutoFit being turned off.
      if(!_visual_view_model.get_displayed_limits(out max_height, out min_height)) {
        return;
      }

      // Time runs along the height, so the scale divides by RenderSize.Height; a scale outside the
      // allowed range leaves position and scale unchanged.
      double new_h_scale = new_d_rect.Width / RenderSize.Height;
      if(new_h_scale >= SonarViewerChannelDisplayViewModel.MinHorizontalScale && new_h_scale <= SonarViewerChannelDisplayViewModel.MaxHorizontalScale) {
        _viewer_view_model.Position = new_d_rect.Left;
        _visual_view_model.HorizontalScale = new_h_scale;
      }


      // Zooming out past the full displayed range snaps to that range and turns AutoFit back on.
      if(new_d_rect.Height > (max_height - min_height)) {
        new_d_rect = new Rect {
          X = Position - width_change * width_centre_proportion,
          Width = _visual_view_model.Width_ms + width_change,
          Y = min_height,
          Height = max_height - min_height
        };
        _visual_view_model.AutoFit = true;
      }

      // LowerLimit stays at least MinVerticalDistance below UpperLimit.
      if(new_d_rect.Height >= SonarViewerChannelDisplayViewModel.MinVerticalDistance && new_d_rect.Height <= (max_height- min_height)) {
        _visual_view_model.UpperLimit = new_d_rect.Top;
        _visual_view_model.LowerLimit = Math.Max(new_d_rect.Top + SonarViewerChannelDisplayViewModel.MinVerticalDistance, new_d_rect.Bottom);
      }
    }

    protected override void SonarViewerVisual_ManipulationDelta(object sender, ManipulationDeltaEventArgs e) {
      // A pinch that grows the scale gives a factor below 1, which narrows the window and zooms
      // in.
      if(e.DeltaManipulation.Scale.X != 1) {

        zoom(1 / e.DeltaManipulation.Scale.X, new Point(position_to_time(e.ManipulationOrigin), position_to_depth(e.ManipulationOrigin)));
      }
      if(e.DeltaManipulation.Translation.Length != 0) {
        // Axes are swapped: horizontal drag moves the depth window and vertical drag moves time,
        // each converted by the data span across that screen dimension.
        double vert_pan_m = e.DeltaManipulation.Translation.X * ((_visual_view_model.Height) / this.RenderSize.Width);
        double time_pan_ms = e.DeltaManipulation.Translation.Y * ((_visual_view_model.Width_ms) / this.RenderSize.Height);

        _visual_view_model.VerticalPosition += vert_pan_m;
        _viewer_view_model.Position += time_pan_ms;
      }

      e.Handled = true;

      if(e.IsInertial) {
        // During inertia, boundary feedback is reported once Position reaches either time limit.
        if(Position >= _viewer_view_model.MaxTimePosition || Position <= _viewer_view_model.MinTimePosition) {
          e.ReportBoundaryFeedback(e.DeltaManipulation);
        }
      }
    }


    /// <summary>
    /// Same derivation as the down-looking view with width and height swapped, since depth runs
    /// across the control and time runs along it.
    /// </summary>
    protected override double horizontal_scale_for_depth() {

      double depth_screen_scale = RenderSize.Width / (LowerLimit - UpperLimit);
      double horz_scale_at_one_metre_depth = RenderSize.Height / depth_screen_scale;
      double speed_m_per_s_1 = _visual_view_model.SonarLogChannel.TrackMetrics.SpeedAtTime((int)(Position - Width_ms));
      double speed_m_per_s_2 = _visual_view_model.SonarLogChannel.TrackMetrics.SpeedAtTime((int)Position);
      double speed_m_per_s = (speed_m_per_s_1 + speed_m_per_s_2) / 2;
      double width_ms = horz_scale_at_one_metre_depth * speed_m_per_s * 1000;

      return width_ms / this.RenderSize.Height;

    }

    /// <summary>
    /// The locations already carry the sideways offset taken from the depth value, so ground
    /// distance alone covers both axes.
    /// </summary>
    public override double distance_screen_point_to_point_m(Point StartPosition, Point EndPosition) {
      GeoPoint location_start = control_position_to_location(StartPosition);
      GeoPoint location_end = control_position_to_location(EndPosition);

      return DistanceCalculations.DistancePointToPointMetres(location_start, location_end);
    }


    /// <summary>
    /// Both measure visuals are cleared here, and each press calls this before creating one, so at
    /// most one exists at a time.
    /// </summary>
    protected override void RemoveRulerVisuals() {
      if(_ruler_visual != null) {
        VisualComponents.Remove(_ruler_visual);
        _ruler_visual = null;
      }
      if(_measure_height_visual != null) {
        VisualComponents.Remove(_measure_height_visual);
        _measure_height_visual = null;
      }

    }


    protected override void OnMouseRightButtonDown(object sender, MouseButtonEventArgs e) {

      switch(MainDisplayViewModel.Instance.VisualPlotterMouseMode) {

        case eVisualPlotterMouseMode.Ruler:
          Mouse.Capture(this);
          RemoveRulerVisuals();

          _start_measure = new Point(position_to_time(e.GetPosition(this)), position_to_depth(e.GetPosition(this)));
          _measure_height_visual = new SonarViewerMeasureHeightVisual(this, _start_measure.Value, null);
          VisualComponents.Add(_measure_height_visual);
          // Clears the control's context menu when a height measure starts in Ruler mode.
          ContextMenu = null;

          break;

        default:
          base.OnMouseRightButtonDown(sender, e);
          break;
      }
    }


    private void VerticalSonarViewerVisual_MouseRightButtonUp(object sender, MouseButtonEventArgs e) {
      if(this == Mouse.Captured) {
        ReleaseMouseCapture();
      }
    }


    protected override void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e) {

      switch(MainDisplayViewModel.Instance.VisualPlotterMouseMode) {
        case eVisualPlotterMouseMode.Ruler:
          Mouse.Capture(this);
          RemoveRulerVisuals();

          _start_measure = new Point(position_to_time(e.GetPosition(this)), position_to_depth(e.GetPosition(this)));
          _ruler_visual = new SonarViewerRulerVisual(this, _start_measure.Value, null);
          VisualComponents.Add(_ruler_visual);
          break;


        default:
          break;
      }

      // In Draw mode the base left-press handling is skipped.
      if(MainDisplayViewModel.Instance.VisualPlotterMouseMode != eVisualPlotterMouseMode.Draw) {
        base.OnMouseLeftButtonDown(sender, e);
      }
    }


    protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e) {

      _viewer_view_model.SonarChannelList.SelectChannel(_visual_view_model.Channel);

      if(this == Mouse.Captured) {
        ReleaseMouseCapture();
      }



      if(_momentum_pan != null) {
        if(_momentum_pan.last_movement.Length > 20) {
          // Vertical movement drives time here and, unlike the down-looking view, is not negated;
          // the pan is 8 times the movement converted to milliseconds.
          double pan_const = _momentum_pan.last_movement.Y;
          double screen_scale = Width_ms / RenderSize.Height;
          pan_const *= 8;

          _viewer_view_model.animate_pan(screen_scale * pan_const);
        }
      }

      _momentum_pan = null;

      base.OnMouseLeftButtonUp(e);
    }


    protected override void OnMouseMove(object sender, MouseEventArgs e) {
      switch(MainDisplayViewModel.Instance.VisualPlotterMouseMode) {

        case eVisualPlotterMouseMode.Ruler:
          if(this == Mouse.Captured) {
            // The ruler is checked first; only one of the two visuals can exist, since each press
            // clears both.
            if(_ruler_visual != null) {
              _ruler_visual.EndPosition = new Point(position_to_time(e.GetPosition(this)), position_to_depth(e.GetPosition(this)));
              _ruler_visual.Render();
            }
            else if(_measure_height_visual != null) {
              _measure_height_visual.EndPosition = new Point(position_to_time(e.GetPosition(this)), position_to_depth(e.GetPosition(this)));

              _measure_height_visual.Render();
            }
          }
          break;

        default:
          break;
      }
      base.OnMouseMove(sender, e);

    }


    public override Point? position_depth_to_control_coords(int position, double depth) {

      _ = RenderSize;

      if(_visual_view_model != null) {
        // Hardware graphics mirror depth so UpperLimit sits at the right edge; time maps with the
        // window start at the bottom and Position at the top.
        return new Point {
          X = _usingHardwareGraphics ? RenderSize.Width - (RenderSize.Width / (LowerLimit - UpperLimit)) * (depth - UpperLimit)
            : (RenderSize.Width / (LowerLimit - UpperLimit)) * (depth - UpperLimit),
          Y = RenderSize.Height - ((position - (Position - Width_ms)) / Width_ms) * RenderSize.Height
        };
      }

      return null;
    }


    public override GeoPoint depth_time_to_location(double depth, int time_ms) {
      // Any exception during lookup or projection yields the point (0, 0).
      try {
        GeoPoint start_location = _visual_view_model.SonarLogChannel.TrackMetrics.PositionAtTime(time_ms);

        // Adding 270 degrees turns the heading a quarter turn to port, the side of positive
        // ranges with DirectX; the software drawing gives port negative ranges, so it adds 90 to
        // point to starboard and a port pick still lands to port. Modulo keeps it within 0 to 360.
        double angle_rad = MathUtils.to_radians((_visual_view_model.SonarLogChannel.TrackMetrics.HeadingOrCogAtTime(time_ms, false) + (_usingHardwareGraphics ? 270 : 90)) % 360);

        // The value is turned into a horizontal distance before it is projected from the track
        // position along the side bearing.
        depth = transducer_distance_to_geographic_distance(depth, time_ms);

        return DistanceCalculations.PositionAtDistanceAndBearing(start_location, depth, angle_rad);

      } catch(Exception) {
        return new GeoPoint(0, 0);
      }
    }


    public override GeoPoint control_position_to_location(Point position) {

      int time_ms = (int)position_to_time(position);
      double depth = position_to_depth(position);


      return depth_time_to_location(depth, time_ms);
    }


    /// <summary>
    /// Treats the value as a slant distance and the track depth at time_ms divided by 100 as the
    /// vertical leg, and returns the horizontal leg with the input's sign. Example: an offset of 3
    /// turns 5 into 4 and -5 into -4, and any magnitude up to 3 gives 0, which also keeps the
    /// square root's argument non-negative.
    /// </summary>
    public double transducer_distance_to_geographic_distance(double transducer_distance, int time_ms) {
      double geo_distance = transducer_distance;
      int multiplier = Math.Sign(transducer_distance);
      double offset = _visual_view_model.SonarLogChannel.TrackMetrics.DepthAtTime(time_ms)/100;
      if(Math.Abs(transducer_distance) <= offset) {
        geo_distance = 0;
      }
      else {
        geo_distance = multiplier * Math.Sqrt((transducer_distance * transducer_distance) - (offset * offset));
      }

      return geo_distance;
    }



    /// <summary>
    /// Returns screen_distance unchanged; time_ms is not read.
    /// </summary>
    public double screen_distance_to_transducer_distance(double screen_distance, int time_ms) {

      return screen_distance;

    }

    public override double position_to_depth(Point position) {

      // Software drawing puts UpperLimit at the left edge and hardware graphics put it at the
      // right, matching position_depth_to_control_coords.
      if(!_usingHardwareGraphics) {
        return LowerLimit - ((RenderSize.Width - position.X) / RenderSize.Width) * (LowerLimit - UpperLimit);
      }
      return UpperLimit + ((RenderSize.Width - position.X) / RenderSize.Width) * (LowerLimit - UpperLimit);
    }


    /// <summary>
    /// The bottom edge is the window start (Position - Width_ms) and the top edge is Position.
    /// </summary>
    public override double position_to_time(Point position) {
      return (Position - Width_ms) + ((RenderSize.Height - position.Y) / RenderSize.Height) * Width_ms;
    }


    protected override SonarDepthScaleVisual createSonarDepthScaleVisual() {
      return new HorizontalSonarDepthScaleVisual(this);
    }


    protected override void OnVisualViewModelPropertyChanged(object sender, PropertyChangedEventArgs args) {
      base.OnVisualViewModelPropertyChanged(sender, args);
      // A change to GainByDistCorrection forces a redraw.
      if(args.PropertyName == "GainByDistCorrection") {
        InvalidateVisual();
      }
    }


    /// <summary>
    /// Time runs down the height and depth across the width, so each scale divides by the opposite
    /// dimension to the down-looking view.
    /// </summary>
    protected override double horizontal_scale_from_width(double width) {
      return width / RenderSize.Height;
    }

    protected override double vertical_scale_from_height(double height) {
      return height / RenderSize.Width;
    }
  }
}
