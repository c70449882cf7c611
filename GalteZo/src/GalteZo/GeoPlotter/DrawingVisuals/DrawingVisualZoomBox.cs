using System.Windows;
using System.Windows.Media;
using LorroZo.Core.Geo.Geometry;

namespace GalteZo.GeoPlotter.DrawingVisuals
{
    /// <summary>
    /// The box dragged in Zoom mode: a translucent white rectangle with a grey dashed outline over
    /// the extent the map will zoom to.
    /// </summary>
    public class DrawingVisualZoomBox : DrawingVisualMarquee
    {
        private static readonly Brush _brush = DrawingVisualHelpers.CreateFrozenBrush(Colors.White, 0.3);
        private static readonly Pen _pen = DrawingVisualHelpers.CreateFrozenPen(Colors.Gray, 1, 0.7, PenLineJoin.Bevel, DashStyles.Dash);

        public DrawingVisualZoomBox(GeographicExtent extent)
        {
            Extent = extent;
        }

        public override void Render(GeoPlotterVisual renderTo)
        {
            var topLeft = renderTo.MapCoordsToControlCoords(Extent.MinLongitude, Extent.MaxLatitude);
            var botRight = renderTo.MapCoordsToControlCoords(Extent.MaxLongitude, Extent.MinLatitude);
            using var dc = RenderOpen();
            if (topLeft.HasValue && botRight.HasValue)
                dc.DrawRectangle(_brush, _pen, new Rect(topLeft.Value, botRight.Value));
        }
    }
}
