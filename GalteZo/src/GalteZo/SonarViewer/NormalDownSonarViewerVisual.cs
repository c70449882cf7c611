/*
 * Maps a sonar view with time running left to right and depth running down the control onto screen
 * points and geographic positions, and handles a ruler and momentum panning. The visible window
 * spans Width_ms milliseconds ending at Position, with UpperLimit at the top edge and LowerLimit
 * at the bottom. position_to_time and position_to_depth invert position_depth_to_control_coords. A
 * left press in Ruler mode captures the mouse and stores a start point, mouse moves update its end
 * while capture lasts, and release frees capture, selects the channel and may start an animated
 * pan.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Media;
using LorroZo.Core.Geo.Geometry;
using LorroZo.Core.Geo.Operations;
using GalteZo.GeoPlotter;
using GalteZo.ViewModels;
using System.Windows.Input;
using Point = System.Windows.Point;
using GeoPoint = LorroZo.Core.Geo.Geometry.Point;

namespace GalteZo.SonarViewer {
  public class NormalDownSonarViewerVisual : SonarViewerVisual {

    private SonarViewerRulerVisual _ruler_visual;
    private Point? _start_measure;

    /// <summary>
    /// Derives milliseconds per pixel from the depth scale and the mean of the track speeds at the
    /// window's two ends. Example: Height 500 over limits 0 to 50 gives 10 px per metre and Width
    /// 800 gives 80; speeds 2 and 2 average 2, so width_ms is 80 × 2 × 1000 = 160000 and the result
    /// is 200.
    /// </summary>
    protected override double horizontal_scale_for_depth() {
      double depth_screen_scale = RenderSize.Height / (LowerLimit - UpperLimit);
      double horz_scale_at_one_metre_depth = RenderSize.Width / depth_screen_scale;
      double speed_m_per_s_1 = _visual_view_model.SonarLogChannel.TrackMetrics.SpeedAtTime((int)(Position - Width_ms));
      double speed_m_per_s_2 = _visual_view_model.SonarLogChannel.TrackMetrics.SpeedAtTime((int)Position);
      double speed_m_per_s = (speed_m_per_s_1 + speed_m_per_s_2)/2;
      double width_ms = horz_scale_at_one_metre_depth * speed_m_per_s * 1000;

      return width_ms / this.RenderSize.Width;

    }

    /// <summary>
    /// Returns null until a visual view model is set. X treats HorizontalScale as milliseconds per
    /// pixel from the window start, and Y scales depth linearly between UpperLimit and LowerLimit.
    /// </summary>
    public override Point? position_depth_to_control_coords(int position, double depth) {

      _ = RenderSize;

      if(_visual_view_model != null) {
        return new Point {
          X = (position - (Position - Width_ms)) / HorizontalScale,
          Y = RenderSize.Height / (LowerLimit - UpperLimit) * (depth - UpperLimit)
        };
      }

      return null;
    }


    /// <summary>
    /// Depth is ignored, so every depth at a given time maps to the track position at that time.
    /// </summary>
    public override GeoPoint depth_time_to_location(double depth, int time_ms) {
      return _visual_view_model.SonarLogChannel.TrackMetrics.PositionAtTime(time_ms);
    }


    public override GeoPoint control_position_to_location(Point position) {
      return _visual_view_model.SonarLogChannel.TrackMetrics.PositionAtTime((int)position_to_time(position));
    }


    public override double position_to_depth(Point position) {
      return UpperLimit + (position.Y / RenderSize.Height) * (LowerLimit - UpperLimit);
    }


    /// <summary>
    /// The left edge is Position - Width_ms and the right edge is Position.
    /// </summary>
    public override double position_to_time(Point position) {
      return (Position - Width_ms) + (position.X / RenderSize.Width) * Width_ms;
    }


    protected override SonarDepthScaleVisual createSonarDepthScaleVisual() {
      return new VerticalSonarDepthScaleVisual(this);
    }

    protected override double horizontal_scale_from_width(double width) {
      return width / RenderSize.Width;
    }

    protected override double vertical_scale_from_height(double height) {
      return height / RenderSize.Height;
    }

    protected override void OnVisualViewModelPropertyChanged(object sender, PropertyChangedEventArgs args) {
      base.OnVisualViewModelPropertyChanged(sender, args);
    }


    protected override void OnViewerViewModelPropertyChanged(object sender, PropertyChangedEventArgs args) {
      base.OnViewerViewModelPropertyChanged(sender, args);
      // A mouse mode change drops any ruler left on screen.
      if(args.PropertyName == "VisualPlotterMouseMode") {
        RemoveRulerVisuals();
      }
    }


    protected override void RemoveRulerVisuals() {
      if(_ruler_visual != null) {
        VisualComponents.Remove(_ruler_visual);
        _ruler_visual = null;
      }

    }


    protected override void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e) {

      switch(MainDisplayViewModel.Instance.VisualPlotterMouseMode) {


        case eVisualPlotterMouseMode.Ruler:
          Mouse.Capture(this);
          RemoveRulerVisuals();

          // The start point holds data units, time in X and depth in Y, not screen pixels.
          _start_measure = new Point(position_to_time(e.GetPosition(this)), position_to_depth(e.GetPosition(this)));
          _ruler_visual = new SonarViewerRulerVisual(this, _start_measure.Value, null);
          VisualComponents.Add(_ruler_visual);
          break;

        default:
          break;
      }
      base.OnMouseLeftButtonDown(sender, e);
    }


    protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e) {


      _viewer_view_model.SonarChannelList.SelectChannel(_visual_view_model.Channel);

      if(this == Mouse.Captured) {
        ReleaseMouseCapture();
      }

      if(_momentum_pan != null) {
        // Only a last movement longer than 20 pixels starts a momentum pan. The X movement is
        // converted to milliseconds, scaled by 8 and negated: a 30 px drag with Width_ms 60000
        // over 600 px (100 ms per pixel) pans by -24000.
        if(_momentum_pan.last_movement.Length > 20) {
          double pan_const = _momentum_pan.last_movement.X;
          double screen_scale = Width_ms / RenderSize.Width;
          pan_const *= 8;
          pan_const *= -1;

          _viewer_view_model.animate_pan(screen_scale * pan_const);
        }
      }

      _momentum_pan = null;

      base.OnMouseLeftButtonUp(e);
    }


    protected override void OnMouseMove(object sender, MouseEventArgs e) {

      switch(MainDisplayViewModel.Instance.VisualPlotterMouseMode) {

        case eVisualPlotterMouseMode.Ruler:
          // Updates only while this control holds capture, which lasts from a Ruler press to the
          // release.
          if(this == Mouse.Captured && _ruler_visual != null) {
            _ruler_visual.EndPosition = new Point(position_to_time(e.GetPosition(this)), position_to_depth(e.GetPosition(this)));

            _ruler_visual.Render();
          }
          break;

        default:
          break;
      }
      base.OnMouseMove(sender, e);
    }



    /// <summary>
    /// Combines the depth difference and the ground distance between the two track positions by
    /// Pythagoras: 3 m of depth and 4 m along the track give 5 m.
    /// </summary>
    public override double distance_screen_point_to_point_m(Point StartPosition, Point EndPosition) {
      GeoPoint location_start = control_position_to_location(StartPosition);
      GeoPoint location_end = control_position_to_location(EndPosition);

      double depth_start = position_to_depth(StartPosition);
      double depth_end = position_to_depth(EndPosition);

      double distance_depth_m = Math.Abs(depth_start - depth_end);

      double distance_time_m = DistanceCalculations.DistancePointToPointMetres(location_start, location_end);

      return Math.Sqrt((distance_depth_m * distance_depth_m) + (distance_time_m * distance_time_m));

    }
  }
}
