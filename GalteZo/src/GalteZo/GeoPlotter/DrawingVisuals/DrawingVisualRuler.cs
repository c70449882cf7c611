/*
 * Draws a measuring tape between two map positions: a translucent bar rotated along the line, a
 * label with the geodesic distance and bearing, and tick marks at a round step picked from a
 * per-unit table. The step, units and labels follow the application's metric or imperial setting,
 * which is read at each render. Render redraws the whole visual from scratch, so it must be called
 * again after StartPosition or EndPosition change.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using LorroZo.Core.Geo.Display;
using GalteZo.ViewModels;

namespace GalteZo.GeoPlotter.DrawingVisuals;

public class DrawingVisualRuler : DrawingVisualMarquee
{
    /// <summary>
    /// The shared drawing resources are frozen once in the static constructor so every ruler can
    /// reuse them.
    /// </summary>
    private static readonly Brush _brush_background;
    private static readonly Pen _pen;

    private readonly bool _for_image_export;
    /// <summary>
    /// Holds the tick steps for each unit system in ascending order; closest_increment depends on
    /// that order.
    /// </summary>
    static Dictionary<eDistanceUnitsSetting, double[]> increments = new Dictionary<eDistanceUnitsSetting, double[]>();
    static DrawingVisualRuler()
    {
        _brush_background = new SolidColorBrush(Colors.Black);
        _brush_background.Opacity = 0.5;
        _brush_background.Freeze();

        _pen = new Pen(Brushes.White, 3);
        _pen.Freeze();

        increments[eDistanceUnitsSetting.Metric] = [1, 2, 5, 10, 20, 50, 100, 200, 500, 1000, 2000, 5000, 10000, 20000, 50000, 100000, 200000, 500000, 1000000, 2000000, 5000000];   // metres
        increments[eDistanceUnitsSetting.Imperial] = [1, 2, 5, 10, 20, 50, 132, 264, 528, 1056, 2112, 2640, 5280, 10560, 26400, 52800, 264000, 528000];    // feet
    }

    public DrawingVisualRuler(Point start_position, Point? end_position = null, bool for_image_export = false)
    {
        _for_image_export = for_image_export;

        StartPosition = start_position;

        if (end_position.HasValue)
            EndPosition = end_position.Value;
        else
            EndPosition = start_position;
    }

    public Point StartPosition { get; set; }
    public Point EndPosition { get; set; }

    /// <summary>
    /// Converts a distance in metres to feet unless the setting is metric, so all later maths runs
    /// in the same units as the step table.
    /// </summary>
    static double distance_in_units(double distance_m)
    {
        if (ApplicationSettingsViewModel.Instance.DistanceUnitsSetting == eDistanceUnitsSetting.Metric)
            return distance_m;
        return LorroZo.Core.Utils.UnitsConversion.meters_to_feet(distance_m);
    }

    /// <summary>
    /// Returns the first step strictly greater than the given distance, or the largest step if none
    /// is. For example, 30 m gives 50, and exactly 50 gives 100.
    /// </summary>
    static double closest_increment(double distance)
    {
        foreach (var increment in increments[ApplicationSettingsViewModel.Instance.DistanceUnitsSetting])
            if (increment > distance)
                return increment;
        return increments[ApplicationSettingsViewModel.Instance.DistanceUnitsSetting][increments[ApplicationSettingsViewModel.Instance.DistanceUnitsSetting].Length - 1];
    }

    /// <summary>
    /// Shortens the text one character at a time from the end until it fits the width, measured at
    /// 14 pt bold Arial. Empty text returns empty, and if no prefix fits, the first character alone
    /// is returned.
    /// </summary>
    public string GetSubStringForWidth(string text, double width)
    {
        if (width <= 0) return "";
        var j = text.Length;
        string out_str = string.Empty;
        for (; j > 0; j--)
        {
            out_str = text.Substring(0, j);

            var formatted_text = new FormattedText(
                out_str,
                System.Globalization.CultureInfo.GetCultureInfo("en-us"),
                FlowDirection.LeftToRight,
                new Typeface(new FontFamily("Arial"), FontStyles.Normal, FontWeights.Bold, FontStretches.Normal),
                14,
                Brushes.White);

            if (formatted_text.Width <= width)
                break;
        }
        return out_str;
    }

    public override void Render(GeoPlotterVisual render_to)
    {
        var start = render_to.MapCoordsToControlCoords(StartPosition.X, StartPosition.Y);
        var end = render_to.MapCoordsToControlCoords(EndPosition.X, EndPosition.Y);

        // If either end cannot be mapped to control coordinates, RenderOpen is never called and
        // the previous drawing stays.
        if (start.HasValue && end.HasValue)
        {
            var dc = RenderOpen();
            var dx = end.Value.X - start.Value.X;
            var dy = end.Value.Y - start.Value.Y;
            var length_pix = Math.Sqrt(dx * dx + dy * dy);

            // The distance is measured on the globe between the map positions, passed Y first,
            // while the bar length is measured in pixels.
            var length = distance_in_units(LorroZo.Core.Geo.Operations.DistanceCalculations.DistancePointToPointMetres(new LorroZo.Core.Geo.Geometry.Point(StartPosition.Y, StartPosition.X), new LorroZo.Core.Geo.Geometry.Point(EndPosition.Y, EndPosition.X)));
            var bearing = LorroZo.Core.Geo.Operations.DistanceCalculations.bearing_point_to_point_degrees(StartPosition.Y, StartPosition.X, EndPosition.Y, EndPosition.X);

            // Aims for a tick about every 10 pixels. At 3 units per pixel, 30 rounds up to a step
            // of 50, which is drawn every 16.7 pixels.
            var pix_to_dist = length / length_pix;
            var increment = closest_increment(pix_to_dist * 10);
            var increment_pix = increment / pix_to_dist;

            if (_for_image_export)
            {
                // For export the bar is moved down to halfway between the start point and the
                // bottom of the image, less half of the 45-pixel bar height.
                var image_y = start.Value.Y + (render_to.RenderSize.Height - start.Value.Y) / 2 - 22.5;
                start = new Point(start.Value.X, image_y);
            }

            var rect = new System.Windows.Rect(start.Value, new System.Windows.Size(length_pix, 45));

            // A zero-length line, with both ends on the same pixel, closes the context with
            // nothing drawn, which leaves the visual empty.
            if (rect.Width == 0)
            {
                dc.Close();
                return;
            }

            // The bar is laid out horizontally from the start point and then rotated about that
            // point onto the line's angle. This transform is popped at the very end.
            var transform = new RotateTransform(LorroZo.Core.Utils.MathUtils.to_degrees(Math.Atan2(dy, dx)), start.Value.X, start.Value.Y);
            dc.PushTransform(transform);
            dc.DrawRectangle(_brush_background, pen: null, rect);

            string unit_of_measure_text = string.Empty;
            var modifier = 1.0;

            // Steps of 200 m or more switch the labels to kilometres. Imperial steps of 132 ft or
            // more switch to miles, dividing by 5280.
            if (ApplicationSettingsViewModel.Instance.DistanceUnitsSetting == eDistanceUnitsSetting.Metric)
            {
                unit_of_measure_text = increment >= 200 ? "km" : "m";
                modifier = increment >= 200 ? 1000 : 1;
            }
            else
            {
                if (increment >= 132)
                {
                    modifier = 5280;
                    unit_of_measure_text = "mi.";
                }
                else
                    unit_of_measure_text = "ft";
            }

            string display_text = $"{length / modifier:F1} {unit_of_measure_text}  {bearing:F1}°";
            
            // Leaves 7 pixels of left padding so the label stays inside the bar.
            display_text = GetSubStringForWidth(display_text, length_pix - 7);

            var length_text = new FormattedText(
                display_text,
                System.Globalization.CultureInfo.GetCultureInfo("en-us"),
                FlowDirection.LeftToRight,
                new Typeface(new FontFamily("Arial"), FontStyles.Normal, FontWeights.Bold, FontStretches.Normal),
                12,
                Brushes.White);
            var pos = new Point(rect.Left + 7, rect.Bottom - 20);
            // A line pointing left turns the bar upside down, so the text is rotated a further 180
            // degrees about its own centre to read upright.
            if (dx < 0)
                dc.PushTransform(new RotateTransform(180, pos.X + length_text.Width / 2, pos.Y + length_text.Height / 2));
            dc.DrawText(length_text, pos);
            if (dx < 0)
                dc.Pop();

            // Ticks run from one step past the start up to the end of the bar. Every fifth tick is
            // longer and labelled with its distance; for example, a 200 m step gives a "1" km
            // label at the fifth tick.
            for (var i = 1; i * increment_pix < length_pix; i++)
            {
                var x = start.Value.X + i * increment_pix;
                if (i % 5 == 0)
                {
                    dc.DrawLine(_pen, new Point(x, start.Value.Y), new Point(x, start.Value.Y + 7));
                    string increment_label = (i * increment / modifier).ToString();
                    FormattedText increment_label_text = new FormattedText(
                    increment_label,
                    System.Globalization.CultureInfo.GetCultureInfo("en-us"),
                    FlowDirection.LeftToRight,
                    new Typeface(new FontFamily("Arial"), FontStyles.Normal, FontWeights.Bold, FontStretches.Normal),
                    12.9,
                    Brushes.White);

                    double offsetFromMarker = increment_label_text.Width / 2;
                    // A label centred on its tick that would run past the bar's right edge is cut
                    // to the number of characters that fit, estimated from its average character
                    // width.
                    if (increment_label_text.Width + (x - offsetFromMarker) > rect.Right)
                    {
                        double increment_label_character_size = increment_label_text.Width / increment_label.Length;

                        int characters_that_will_fit_in_text = (int)((rect.Right - (x - offsetFromMarker)) / increment_label_character_size);
                        string substring = increment_label.Substring(0, characters_that_will_fit_in_text);

                        increment_label_text = new FormattedText(
                        substring,
                        System.Globalization.CultureInfo.GetCultureInfo("en-us"),
                        FlowDirection.LeftToRight,
                        new Typeface(new FontFamily("Arial"), FontStyles.Normal, FontWeights.Bold, FontStretches.Normal),
                        12.9,
                        Brushes.White);
                    }

                    var text_pos = new Point(x - offsetFromMarker, start.Value.Y + 10);
                    if (dx < 0)
                        dc.PushTransform(new RotateTransform(180, text_pos.X + offsetFromMarker, text_pos.Y + increment_label_text.Height / 2));
                    dc.DrawText(increment_label_text, new Point(x - offsetFromMarker, start.Value.Y + 10));
                    if (dx < 0)
                        dc.Pop();
                }
                else
                {
                    dc.DrawLine(_pen, new Point(x, start.Value.Y), new Point(x, start.Value.Y + 5));
                }
            }

            dc.Pop();
            dc.Close();
        }
    }
}
