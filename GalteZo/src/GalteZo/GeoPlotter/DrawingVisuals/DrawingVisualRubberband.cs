/*
 * Draws a selection rubber band: a dashed red rectangle over the given geographic extent, with the
 * rest of the canvas dimmed by a translucent grey overlay. Each render maps the extent's corners
 * to control coordinates and repaints a canvas-sized bitmap with four bands around the rectangle.
 * It paints that bitmap through an image brush beneath the outline. The overlay fades in once, on
 * the first render.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using LorroZo.Core.Geo.Geometry;

namespace GalteZo.GeoPlotter.DrawingVisuals
{
    public class DrawingVisualRubberband :
        DrawingVisualMarquee
    {
        private static readonly Color _brush_color;
        private static readonly Pen _pen;

        static DrawingVisualRubberband()
        {
            _pen = DrawingVisualHelpers.CreateFrozenPen(Colors.Red, 2, 1.0, PenLineJoin.Bevel, DashStyles.Dash);
            // Alpha 64 of 255, so the dimming is about a quarter opaque.
            _brush_color = Color.FromArgb(64, 53, 53, 53);
        }

        /// <summary>
        /// Set to false once the fade-in starts, so later renders do not restart it.
        /// </summary>
        private bool first_time = true;
        private WriteableBitmap _bitmap;

        /// <summary>
        /// Always points at the current bitmap. The fade-in animates this brush's opacity, so the
        /// fade survives a change of bitmap.
        /// </summary>
        private ImageBrush _imageBrush = new ImageBrush();

        public DrawingVisualRubberband(GeographicExtent extent)
        {
            Extent = extent;
        }

        public override void Render(GeoPlotterVisual renderTo)
        {
            var topLeft = renderTo.MapCoordsToControlCoords(Extent.MinLongitude, Extent.MaxLatitude);
            var botRight = renderTo.MapCoordsToControlCoords(Extent.MaxLongitude, Extent.MinLatitude);
            // If either corner cannot be mapped, RenderOpen is not called and the previous drawing
            // stays.
            if (topLeft != null && botRight != null)
                using (var dc = RenderOpen())
                {
                    var canvasWidth = (int)Math.Ceiling(renderTo.RenderSize.Width);
                    var canvasHeight = (int)Math.Ceiling(renderTo.RenderSize.Height);
                    // The bitmap is reallocated only when the canvas size in whole pixels changes,
                    // so repeated renders while dragging reuse it.
                    if (_bitmap == null || _bitmap.PixelWidth != canvasWidth || _bitmap.PixelHeight != canvasHeight)
                    {
                        _bitmap = new WriteableBitmap(canvasWidth, canvasHeight, 96, 96, PixelFormats.Pbgra32, null);
                        _imageBrush.ImageSource = _bitmap;
                    }
                    using (var context = _bitmap.GetBitmapContext())
                    {
                        // Clears to transparent before filling, so the area inside the rubber band
                        // stays unshaded.
                        context.Clear();
                        // The four fills are the band above the rectangle, the strips to its left
                        // and right, and the band below it, each clamped to the canvas. With a
                        // height of 600, a top edge at Y = -20 clamps to 0 and a bottom edge at Y
                        // = 900 clamps to 599.
                        _bitmap.FillRectangle(0, 0, canvasWidth - 1, Math.Min(Math.Max(0, (int) topLeft.Value.Y), canvasHeight - 1), _brush_color);
                        _bitmap.FillRectangle(0, Math.Min(Math.Max(0, (int) topLeft.Value.Y), canvasHeight - 1), Math.Min(Math.Max(0, (int) topLeft.Value.X), canvasWidth - 1), Math.Max(0, Math.Min(canvasHeight - 1, (int) botRight.Value.Y)), _brush_color);
                        _bitmap.FillRectangle(Math.Max(0, Math.Min(canvasWidth - 1, (int) botRight.Value.X)), Math.Min(Math.Max(0, (int) topLeft.Value.Y), canvasHeight - 1), canvasWidth - 1, Math.Max(0, Math.Min(canvasHeight - 1, (int) botRight.Value.Y)), _brush_color);
                        _bitmap.FillRectangle(0, Math.Max(0, Math.Min(canvasHeight - 1, (int) botRight.Value.Y)), canvasWidth - 1, canvasHeight - 1, _brush_color);
                    }
                    // The overlay is drawn first, so the dashed outline lies on top of it.
                    dc.DrawRectangle(_imageBrush, null, new Rect(0, 0, canvasWidth, canvasHeight));
                    dc.DrawRectangle(null, _pen, new Rect(topLeft.Value, botRight.Value));
                    if (first_time)
                    {
                        _imageBrush.BeginAnimation(Brush.OpacityProperty,
                            new DoubleAnimation(0, 1, new Duration(TimeSpan.FromSeconds(0.4))));
                        first_time = false;
                    }

                    dc.Close();
                }
        }
    }
}
