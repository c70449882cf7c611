/*
 * Builds solid-colour pens and brushes and freezes them, so one instance can be shared as a static
 * by every visual that draws with it.
 */
using System.Windows.Media;

namespace GalteZo.GeoPlotter.DrawingVisuals;

public static class DrawingVisualHelpers
{
    /// <summary>
    /// A null dashStyle becomes solid. Opacity is set on the pen's brush, and freezing makes the
    /// pen read-only.
    /// </summary>
    public static Pen CreateFrozenPen(Color color, double thickness, double opacity = 1.0, PenLineJoin lineJoin = PenLineJoin.Bevel, DashStyle dashStyle = null)
    {
        dashStyle ??= DashStyles.Solid;

        var pen = new Pen(new SolidColorBrush(color) { Opacity = opacity }, thickness)
        {
            LineJoin = lineJoin,
            DashStyle = dashStyle
        };

        pen.Freeze();
        return pen;
    }

    public static Brush CreateFrozenBrush(Color color, double opacity)
    {
        var brush = new SolidColorBrush(color) { Opacity = opacity};
        brush.Freeze();
        return brush;
    }
}
