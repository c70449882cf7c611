using System.Windows;
using System.Windows.Media;
using GalteZo.GeoPlotter;
using GalteZo.GeoPlotter.DrawingVisuals;
using GalteZo.ViewModels;

namespace LorroZo.UserControls.GeoPlotter.DrawingVisuals.MapLayers
{
    /// <summary>
    /// Shows where a click would put a new point of the route being edited: dashed legs from Node
    /// to the mouse and on to NextNode, and a ring at the mouse. Nothing is drawn while the mouse
    /// position is unset.
    /// </summary>
    public class DrawingVisualNodeInsertPosition : DrawingVisualComponentAsset
    {
        private static readonly Pen _pen = DrawingVisualHelpers.CreateFrozenPen(Colors.Aqua, 2, 0.8, PenLineJoin.Bevel, DashStyles.Dash);
        private static readonly Pen _ringPen = DrawingVisualHelpers.CreateFrozenPen(Colors.Aqua, 2);
        private readonly NodeInsertPositionViewModel _insertPosition;

        public DrawingVisualNodeInsertPosition(NodeInsertPositionViewModel insertPosition) : base(insertPosition)
        {
            _insertPosition = insertPosition;
        }

        public override void Render(GeoPlotterVisual renderTo)
        {
            using var dc = RenderOpen();
            var mouse = _insertPosition.MousePosition;
            if (mouse == null || renderTo.RenderExtent == null)
                return;

            var at = renderTo.MapCoordsToControlCoords(mouse.Longitude, mouse.Latitude);
            if (!at.HasValue)
                return;

            foreach (var node in new[] { _insertPosition.Node, _insertPosition.NextNode })
            {
                var end = node == null ? null : renderTo.MapCoordsToControlCoords(node.Longitude, node.Latitude);
                if (end.HasValue)
                    dc.DrawLine(_pen, end.Value, at.Value);
            }

            var radius = DrawingVisualRouteBase.NodeRadii[VisualAsset.SelectedState.Normal];
            dc.DrawEllipse(null, _ringPen, at.Value, radius, radius);
        }
    }
}
