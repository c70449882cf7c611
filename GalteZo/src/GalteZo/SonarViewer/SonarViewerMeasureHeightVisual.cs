/*
 * Draws a height-measurement band on a vertical sonar view between two points, each held as (X
 * time index, Y depth). The EndPosition setter keeps the end from crossing zero relative to the
 * start, so the start must be set first, as the constructor does. Render converts both points to
 * control coordinates and turns their slant spread into a vertical height using the track depth at
 * the start time. It then draws a translucent bar, a height line and a label that
 * GetSubStringForWidth cuts to the bar's width.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using LorroZo.Core;
using LorroZo.Core.Geo.Operations;
using LorroZo.Core.Geo.Display;
using LorroZo.Core.Utils;
using GalteZo.ViewModels;

namespace GalteZo.SonarViewer
{
    /// <summary>
    /// Measure height rubber band shows the distance from the transducer in the water passed
    /// </summary>
    public class SonarViewerMeasureHeightVisual : SonarViewerVisualComponent
    {
        private static readonly Brush _brush_background;
        private static readonly Pen _pen;
        private static readonly Pen _height_pen;
        private static readonly Pen _height_border_pen;
        static Dictionary<eDistanceUnitsSetting, double[]> increments = new Dictionary<eDistanceUnitsSetting, double[]>();

        /// <summary>
        /// Every brush and pen is frozen, which makes it immutable so the static instances can be
        /// shared by all bands.
        /// </summary>
        static SonarViewerMeasureHeightVisual()
        {
            _brush_background = new SolidColorBrush(Colors.Black);
            _brush_background.Opacity = .50;
            _brush_background.Freeze();


            _pen = new Pen(Brushes.White, 2);
            _pen.Freeze();

            _height_pen = new Pen(Brushes.White, 4);
            _height_pen.Freeze();

            _height_border_pen = new Pen(_brush_background, 2);
            _height_border_pen.Freeze();
        }

        /// <summary>
        /// StartPosition is assigned before EndPosition because the setter compares against it;
        /// with no end point the band has zero width and Render draws nothing until the end moves
        /// sideways.
        /// </summary>
        public SonarViewerMeasureHeightVisual(SonarViewerVisual sonar_viewer, Point start_position, Point? end_position = null) : base(sonar_viewer)
        {
            StartPosition = start_position;

            if (end_position != null)
            {
                EndPosition = end_position.Value;
            }
            else
            {
                EndPosition = start_position;
            }

           
        }
        
        public Point StartPosition { get; set; }
        private Point _end_position;
        /// <summary>
        /// End Y is set to 0 when its sign differs from the start's, keeping X; e.g. start Y 5 and
        /// end Y -3 stores (X, 0). Math.Sign(0) is 0, so a start Y of 0 forces every non-zero end Y
        /// to 0.
        /// </summary>
        public Point EndPosition {
            get
            {
                return _end_position; 
            }
            set
            {
                if (Math.Sign(this.StartPosition.Y) != Math.Sign(value.Y))
                {
                    _end_position.X = value.X;
                    _end_position.Y = 0;
                    return;
                }

                _end_position = value; 
            }
        }

        /// <summary>
        /// Takes metres, multiplies by 100 and converts with the current depth display setting, the
        /// same scaling Render applies to its label.
        /// </summary>
        private static double distance_in_units(double distance_m)
        {
            return UnitsConversion.depth_in_unit(
                distance_m * 100.0, ApplicationSettingsViewModel.Instance.DepthDisplaySetting);
        }

        /// <summary>
        /// Tries prefixes from longest to shortest in the label's bold Arial 15 and returns the
        /// first that fits. Width zero or below gives an empty string; if no prefix fits, the loop
        /// ends holding the one-character prefix, which is returned.
        /// </summary>
        public string GetSubStringForWidth(string text, double width)
        {
            if (width <= 0)
            {
                return "";
            }
            int len = text.Length;
            string substr = string.Empty;
            for (; len > 0; len--)
            {
                substr = text.Substring(0, len);
                var f = new FormattedText(substr, System.Globalization.CultureInfo.GetCultureInfo("en-us"),
                    FlowDirection.LeftToRight,
                    new Typeface(new FontFamily("Arial"), FontStyles.Normal, FontWeights.Bold, FontStretches.Normal),
                    15, Brushes.White);
                if (f.Width <= width) break;
            }
            return substr;
        }

        public override void Render()
        {

            // Both conversions give nullable points; if either is null, RenderOpen is not called
            // and nothing is drawn.
            var start_position = this.SonarViewer.position_depth_to_control_coords((int)this.StartPosition.X, this.StartPosition.Y);
            var end_position = this.SonarViewer.position_depth_to_control_coords((int)this.EndPosition.X, this.EndPosition.Y);

            if (start_position != null && end_position != null)
            {

                using (var dc = this.RenderOpen())
                {
                    var sv = (SonarViewer as VerticalSonarViewerVisual);


                        // Only magnitudes of Y are used, so insy is the nearer and endy the
                        // farther distance whichever side of zero the band is on.
                        var insy = Math.Min(Math.Abs(StartPosition.Y), Math.Abs(EndPosition.Y));
                        var endy = Math.Max(Math.Abs(StartPosition.Y), Math.Abs(EndPosition.Y));
                    

                        // Depth at the start time divided by 100; the label multiplies by 100
                        // again before unit conversion.
                        double depth = this.SonarViewer._visual_view_model.SonarLogChannel.TrackMetrics.DepthAtTime((int)this.StartPosition.X) / 100.0;

                    insy = sv.screen_distance_to_transducer_distance(insy, (int)this.StartPosition.X);
                        endy = sv.screen_distance_to_transducer_distance(endy, (int)this.StartPosition.X);

                        // Similar triangles: the spread along the beam (adjacent) is scaled by
                        // depth over the far distance to give its vertical part (opposite). E.g.
                        // insy 10, endy 20, depth 15 gives adjacent 10 and opposite 7.5.
                        var opposite = (endy - insy) * (depth / endy);
                        var adjacent = (endy - insy);


                       
                        var width = Math.Abs(end_position.Value.X - start_position.Value.X);
                        // x is the left edge whichever way the band was dragged.
                        var x = end_position.Value.X > start_position.Value.X ? start_position.Value.X : start_position.Value.X - width;
                        // Pixel height is width × opposite / adjacent, which reduces to width ×
                        // depth / endy; with the numbers above a 100 px band gets a 75 px line.
                        // Zero adjacent gives zero height instead of dividing by zero.
                        var height = ((adjacent > 0) ? width / adjacent : 0) * opposite;


                        Point p_start = new Point(x, start_position.Value.Y);
                        var rect = new Rect(p_start, new Size(width, 30));

                        // Returning here still leaves the using block, so the drawing context is
                        // closed.
                        if (rect.Width == 0) return;

                    dc.DrawRectangle(_brush_background, null, rect);
                        dc.DrawLine(_pen, p_start, new Point(p_start.X + width, p_start.Y));

                    // The height line sits 2 px inside the right end for a positive start Y and
                    // inside the left end otherwise, rising from the bar's top edge by height
                    // pixels.
                    double x_height = StartPosition.Y > 0 ? x + width- 2 : x + 2;
                    dc.DrawLine(_height_pen, new Point(x_height, p_start.Y), new Point(x_height, p_start.Y - height));
                    
                    // Shows opposite in display units with one decimal and the long depth suffix.
                    string txt = $"{UnitsConversion.depth_in_unit(opposite * 100.0, ApplicationSettingsViewModel.Instance.DepthDisplaySetting):F1} {UnitsFormatter.long_depth_suffix(ApplicationSettingsViewModel.Instance.DepthDisplaySetting)}";
                    // The 7 px trim matches the 7 px left inset of txt_pos.
                    txt = GetSubStringForWidth(txt, width - 7);
                    var ft = new FormattedText(txt, 
                    System.Globalization.CultureInfo.GetCultureInfo("en-us"),
                    FlowDirection.LeftToRight,
                    new Typeface(new FontFamily("Arial"), FontStyles.Normal, FontWeights.Bold,
                       FontStretches.Normal), 15, Brushes.White);
                        // Places the text 25 px above the bottom of the 30 px bar.
                        Point txt_pos = new Point(rect.Left + 7, rect.Bottom - 25);

                        dc.DrawText(ft, txt_pos);
                }
            }
        }
    }
}
