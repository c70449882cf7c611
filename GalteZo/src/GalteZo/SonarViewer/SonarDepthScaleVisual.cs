using System;
using System.Globalization;
using System.Windows;
using System.Windows.Media;
using LorroZo.Core.Geo.Display;
using GalteZo.ViewModels;

namespace GalteZo.SonarViewer
{
    /// <summary>
    /// A depth (or range) scale drawn over a sonar view: ticks at round values of the user's depth
    /// unit along one edge, about every 60 pixels. The depth at each end of the edge comes from the
    /// view, so the scale follows zoom, pan and the drawing direction of the view.
    /// </summary>
    public abstract class SonarDepthScaleVisual : SonarViewerVisualComponent
    {
        private const double TickSpacingPx = 60;
        private static readonly Brush _text_brush = Brushes.White;
        private static readonly Brush _shade;
        private static readonly Pen _pen;
        private static readonly Typeface _typeface = new Typeface("Arial");

        static SonarDepthScaleVisual()
        {
            _shade = new SolidColorBrush(Color.FromArgb(128, 0, 0, 0));
            _shade.Freeze();
            _pen = new Pen(Brushes.White, 1);
            _pen.Freeze();
        }

        protected SonarDepthScaleVisual(SonarViewerVisual sonarViewer) : base(sonarViewer)
        {
        }

        /// <summary>Length of the scale edge in pixels.</summary>
        protected abstract double AxisLength { get; }

        /// <summary>The point of the scale edge at this distance (pixels) along it.</summary>
        protected abstract Point AxisPoint(double distance);

        /// <summary>Draws the tick and its label at this distance along the edge.</summary>
        protected abstract void DrawTick(DrawingContext dc, double distance, FormattedText label, Pen pen, Brush shade);

        public override void Render()
        {
            using (var dc = RenderOpen())
            {
                double length = AxisLength;
                if (length <= 0 || SonarViewer.LowerLimit - SonarViewer.UpperLimit <= 0)
                    return;

                var setting = ApplicationSettingsViewModel.Instance.DepthDisplaySetting;
                double start = LorroZo.Core.Utils.UnitsConversion.depth_in_unit(SonarViewer.position_to_depth(AxisPoint(0)) * 100.0, setting);
                double end = LorroZo.Core.Utils.UnitsConversion.depth_in_unit(SonarViewer.position_to_depth(AxisPoint(length)) * 100.0, setting);
                if (double.IsNaN(start) || double.IsNaN(end) || start == end)
                    return;

                double step = nice_step(Math.Abs(end - start) / Math.Max(1, length / TickSpacingPx));
                double low = Math.Min(start, end), high = Math.Max(start, end);
                string suffix = UnitsFormatter.short_depth_suffix(setting);
                double dpi = VisualTreeHelper.GetDpi(this).PixelsPerDip;
                for (double value = Math.Ceiling(low / step) * step; value <= high; value += step)
                {
                    double distance = (value - start) / (end - start) * length;
                    var label = new FormattedText(Math.Abs(value).ToString("0.##", CultureInfo.CurrentCulture) + " " + suffix,
                        CultureInfo.CurrentCulture, FlowDirection.LeftToRight, _typeface, 12, _text_brush, dpi);
                    DrawTick(dc, distance, label, _pen, _shade);
                }
            }
        }

        /// <summary>The smallest 1, 2 or 5 times a power of ten that is at least raw.</summary>
        private static double nice_step(double raw)
        {
            if (raw <= 0 || double.IsNaN(raw) || double.IsInfinity(raw))
                return 1;
            double power = Math.Pow(10, Math.Floor(Math.Log10(raw)));
            foreach (var m in new[] { 1.0, 2.0, 5.0, 10.0 })
            {
                if (m * power >= raw)
                    return m * power;
            }
            return 10 * power;
        }
    }

    /// <summary>
    /// Scale for the down view: depth runs down the left edge.
    /// </summary>
    public class VerticalSonarDepthScaleVisual : SonarDepthScaleVisual
    {
        public VerticalSonarDepthScaleVisual(SonarViewerVisual sonarViewer) : base(sonarViewer)
        {
        }

        protected override double AxisLength => SonarViewer.RenderSize.Height;

        protected override Point AxisPoint(double distance) => new Point(0, distance);

        protected override void DrawTick(DrawingContext dc, double distance, FormattedText label, Pen pen, Brush shade)
        {
            dc.DrawLine(pen, new Point(0, distance), new Point(10, distance));
            var origin = new Point(12, Math.Max(0, distance - label.Height / 2));
            dc.DrawRectangle(shade, null, new Rect(origin, new Size(label.Width, label.Height)));
            dc.DrawText(label, origin);
        }
    }

    /// <summary>
    /// Scale for the side view: range runs across the top edge.
    /// </summary>
    public class HorizontalSonarDepthScaleVisual : SonarDepthScaleVisual
    {
        public HorizontalSonarDepthScaleVisual(SonarViewerVisual sonarViewer) : base(sonarViewer)
        {
        }

        protected override double AxisLength => SonarViewer.RenderSize.Width;

        protected override Point AxisPoint(double distance) => new Point(distance, 0);

        protected override void DrawTick(DrawingContext dc, double distance, FormattedText label, Pen pen, Brush shade)
        {
            dc.DrawLine(pen, new Point(distance, 0), new Point(distance, 10));
            var origin = new Point(Math.Max(0, distance - label.Width / 2), 12);
            dc.DrawRectangle(shade, null, new Rect(origin, new Size(label.Width, label.Height)));
            dc.DrawText(label, origin);
        }
    }
}
