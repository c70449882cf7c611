/*
 * Draws a map cluster marker: a semi-transparent red circle holding the cluster's asset count in
 * bold white text, centred on the cluster extent's centre. Render first converts that centre to
 * control coordinates. It then clears the visual and stops if waypoints are hidden, clustering is
 * off, the centre is outside the view, the cluster is empty, or the current scale lies outside
 * this cluster's band. The outline pen follows the selection State: white normally, aqua on mouse
 * over, yellow when selected.
 */
using System.Windows;
using System.Windows.Media;
using GalteZo.GeoPlotter.VisualAssetCollections;
using GalteZo.ViewModels;
using System;
using System.Globalization;

namespace GalteZo.GeoPlotter.DrawingVisuals
{
    public class DrawingVisualAssetCluster : DrawingVisualComponentAsset
    {
        private readonly AssetCluster _asset;
        private const double CircleSize = 40;
        /// <summary>
        /// Built anew on each read from the current AssetCount, so Render's three reads each create
        /// a fresh FormattedText.
        /// </summary>
        private FormattedText ClusterCountText => new FormattedText($"{_asset?.AssetCount}", CultureInfo.GetCultureInfo("en-us"),
            FlowDirection.LeftToRight, new Typeface(new FontFamily("Arial"), FontStyles.Normal, FontWeights.Bold, FontStretches.Normal),
            14, Brushes.White);

        private static readonly Brush CircleBrush;
        private static readonly Pen MouseOverCirclePen;
        private static readonly Pen SelectedCirclePen;
        private static readonly Pen NormalPen;

        static DrawingVisualAssetCluster()
        {
            CircleBrush = DrawingVisualHelpers.CreateFrozenBrush(Colors.Red, 0.8);
            NormalPen = DrawingVisualHelpers.CreateFrozenPen(Colors.White, 1, 1d, PenLineJoin.Bevel);
            MouseOverCirclePen = DrawingVisualHelpers.CreateFrozenPen(Colors.Aqua, 2, 1d, PenLineJoin.Bevel);
            SelectedCirclePen = DrawingVisualHelpers.CreateFrozenPen(Colors.Yellow, 2, 1d, PenLineJoin.Bevel);
        }

        public DrawingVisualAssetCluster(AssetCluster asset) : base(asset)
        {
            AcceptsMouseEvents = true;
            _asset = asset;
        }

        public override void Render(GeoPlotterVisual renderTo)
        {
            Point? circleCenter = renderTo.MapCoordsToControlCoords(_asset.Extent.Center.Longitude, _asset.Extent.Center.Latitude);
            // A centre that cannot be mapped returns without opening the visual, so the previous
            // drawing stays as it was.
            if (!circleCenter.HasValue) return;
            if (!ApplicationSettingsViewModel.Instance.ShowWaypoints)
            {
                RenderOpen().Close();
                return;
            }
            // Rounding and adding 0.5 puts the centre on a pixel centre so the 1-pixel outline
            // lands on whole pixels, e.g. 120.3 becomes 120.5.
            circleCenter = new Point(Math.Round(circleCenter.Value.X) + 0.5, Math.Round(circleCenter.Value.Y) + 0.5);
            using (var context = RenderOpen())
            {
                if (!ApplicationSettingsViewModel.Instance.UseWaypointClustering || !renderTo.RenderExtent.Contains(_asset.Extent.Center) ||
                    _asset.AssetCount == 0)
                {
                    context.Close();
                    return;
                }

                // Extent height in degrees times roughly 111 km per degree, over the pixel height;
                // e.g. 0.1° over 555 px gives 20 metres per pixel.
                double metresPerPixel = renderTo.RenderExtent.Height * 111000d / renderTo.RenderSize.Height;
                // The cluster shows only while metresPerPixel lies between its own MetresPerPixel
                // and its parent's; && binds tighter than ||, so a cluster without a parent has no
                // upper limit.
                if (metresPerPixel < _asset.MetresPerPixel || _asset.Parent != null &&
                    metresPerPixel > _asset.Parent.MetresPerPixel)
                {
                    context.Close();
                    return;
                }

                Pen circlePen = NormalPen;
                switch (State)
                {
                    case VisualAsset.SelectedState.MouseOver:
                        circlePen = MouseOverCirclePen;
                        break;
                    case VisualAsset.SelectedState.Selected:
                        circlePen = SelectedCirclePen;
                        break;
                }

                context.DrawEllipse(CircleBrush, circlePen, circleCenter.Value, CircleSize / 2, CircleSize / 2);
                // Centres the text horizontally by half its Width and vertically by half its
                // Extent, then lifts it 2 pixels.
                var clusterFormattedTextLocation = new Point(circleCenter.Value.X - ClusterCountText.Width / 2,
                    circleCenter.Value.Y - ClusterCountText.Extent / 2 - 2);
                context.DrawText(ClusterCountText, clusterFormattedTextLocation);
            }

        }
    }
}
