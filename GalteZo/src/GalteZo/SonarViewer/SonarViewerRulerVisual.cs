/*
 * Draws a measuring ruler between two sonar positions, each held as (X time index, Y depth).
 * Render maps both points to control coordinates for the on-screen length and angle, and to
 * geographic locations for the bearing, while the distance comes from the viewer's screen-point
 * method. The bar is laid out along the X axis, then rotated about the start point onto the line,
 * with a label cut to fit by GetSubStringForWidth.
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
    public class SonarViewerRulerVisual : SonarViewerVisualComponent
    {
        private static readonly Brush _brush_background;
        
        private static readonly Pen _pen;



        static Dictionary<eDistanceUnitsSetting, double[]> increments = new Dictionary<eDistanceUnitsSetting, double[]>();

        /// <summary>
        /// Frozen brushes and pens are immutable, so the static instances can be shared by every
        /// ruler.
        /// </summary>
        static SonarViewerRulerVisual()
        {
            _brush_background = new SolidColorBrush(Colors.Black);
            _brush_background.Opacity = .50;
            _brush_background.Freeze();


            _pen = new Pen(Brushes.White, 2);
            _pen.Freeze();
        }

        /// <summary>
        /// With no end point the ruler has zero length and Render draws nothing until EndPosition
        /// changes; unlike the height band, EndPosition is stored exactly as given.
        /// </summary>
        public SonarViewerRulerVisual(SonarViewerVisual sonar_viewer, Point start_position, Point? end_position = null) : base(sonar_viewer)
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

        public Point EndPosition { get; set; }



        /// <summary>
        /// Takes metres, multiplies by 100 and converts with the current depth display setting.
        /// </summary>
        private static double distance_in_units(double distance_m)
        {
            return UnitsConversion.depth_in_unit(
                distance_m * 100.0, ApplicationSettingsViewModel.Instance.DepthDisplaySetting);
        }

        /// <summary>
        /// Returns the longest prefix that fits in bold Arial 15; width zero or below gives an
        /// empty string, and if nothing fits the one-character prefix left by the loop is returned.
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

            // Either null conversion skips RenderOpen, so nothing is drawn.
            var start_position = this.SonarViewer.position_depth_to_control_coords((int)this.StartPosition.X, this.StartPosition.Y);
            var end_position = this.SonarViewer.position_depth_to_control_coords((int)this.EndPosition.X, this.EndPosition.Y);

            if (start_position != null && end_position != null)
            {

                using (var dc = this.RenderOpen())
                {

                    // Signed pixel deltas; their signs set both the rotation angle and the text
                    // flip.
                    double width = end_position.Value.X - start_position.Value.X;
                    double height = end_position.Value.Y - start_position.Value.Y;

                    // E.g. 30 px right and 40 px down gives a 50 px bar.
                    var length_px = Math.Sqrt(width * width + height * height);


                    // The bearing comes from the geographic locations of the two points, not from
                    // their screen angle.
                    var start_E_N = this.SonarViewer.depth_time_to_location(this.StartPosition.Y, (int)StartPosition.X);
                    var end_E_N = this.SonarViewer.depth_time_to_location(this.EndPosition.Y, (int)EndPosition.X);

                    double heading = DistanceCalculations.bearing_point_to_point_degrees(start_E_N.Latitude, start_E_N.Longitude, end_E_N.Latitude, end_E_N.Longitude);

                    var distance = distance_in_units(this.SonarViewer.distance_screen_point_to_point_m(start_position.Value, end_position.Value));


                    // The bar starts at the start point and runs the full pixel length along +X
                    // before rotation.
                    var rect = new Rect(start_position.Value, new Size(length_px, 30));

                    // Returning before any push means no Pop is left unmatched.
                    if (rect.Width == 0) return;
                   
                    //transform it


                    var rt = new RotateTransform(Math.Atan2(height, width) * 180.0 / Math.PI, start_position.Value.X, start_position.Value.Y);
                    // Atan2 gives the angle in degrees, pivoting on the start point; for the 30/40
                    // example about 53.1°, turning the bar clockwise since screen Y grows
                    // downward.
                    dc.PushTransform(rt);

                    dc.DrawRectangle(_brush_background, null, rect);
                    dc.DrawLine(_pen, start_position.Value, new Point(start_position.Value.X + length_px, start_position.Value.Y));

                    //Display heading as well as length
                    string txt = $"{distance:F1} {UnitsFormatter.long_depth_suffix(ApplicationSettingsViewModel.Instance.DepthDisplaySetting)}  {heading:F1}°";
                    // The 7 px trim matches the 7 px left inset of txt_pos.
                    txt = GetSubStringForWidth(txt, length_px - 7);
                    var ft = new FormattedText(txt, 
                     System.Globalization.CultureInfo.GetCultureInfo("en-us"),
                    FlowDirection.LeftToRight,
                    new Typeface(new FontFamily("Arial"), FontStyles.Normal, FontWeights.Bold,
                       FontStretches.Normal), 15, Brushes.White);
                    // With a leftward ruler the rotation passes 90°, so the label would read
                    // upside down; the extra 180° turn about the text's own centre rights it.
                    Point txt_pos = new Point(rect.Left + 7, rect.Bottom - 25);

                    //Flips text if the end point is left of the start point
                    if(width<0)
                    dc.PushTransform(new RotateTransform(180, txt_pos.X+ft.Width/2, txt_pos.Y+ ft.Height/2));
                    
                    dc.DrawText(ft, txt_pos);

                    // Pops mirror the pushes: the flip goes first, then the rotation.
                    if (width < 0)
                        dc.Pop();

                    dc.Pop();
                }
            }
        }
    }
}
