using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using LorroZo.Core.Geo.Geometry;
using GalteZo.GeoPlotter.VisualLayers;
using GalteZo.MapTiles;
using Point = System.Windows.Point;

namespace GalteZo.GeoPlotter.DrawingVisuals
{
    /// <summary>
    /// The tiled map background. Render draws the brushes it has at once; once the view has stayed
    /// still for 250 ms the layer's tile server is asked for the tiles of the view (coarse levels
    /// first, the chosen level last), and the loader fills the brushes as images arrive.
    /// </summary>
    public class DrawingVisualTiledMap : DrawingVisualComponent
    {
        private readonly VisualLayerTiledMap _layer;
        private List<BruTileBrush> _brushes = new List<BruTileBrush>();
        private DispatcherTimer _timer;
        private GeographicExtent _extent;
        private Size _renderSize;
        private GeoPlotterVisual _renderTo;
        private int _request;

        public DrawingVisualTiledMap(VisualLayerTiledMap layer)
        {
            _layer = layer;
        }

        /// <summary>
        /// Drops every tile (e.g. after the map source changed); the next Render fetches anew.
        /// </summary>
        public void Reset()
        {
            _timer?.Stop();
            _timer = null;
            _request++;
            _brushes = new List<BruTileBrush>();
            _extent = null;
            RenderOpen().Close();
        }

        private async void OnTimer(object sender, EventArgs args)
        {
            _timer?.Stop();
            _timer = null;
            if (_extent == null || _renderSize.Width <= 0)
                return;

            var request = ++_request;
            var tiles = await _layer.MapTileServer.ServeTiles(_extent, _renderSize.Width);
            // A newer request or a reset has taken over meanwhile.
            if (request != _request)
                return;

            _brushes = tiles.Select(tile => _brushes.FirstOrDefault(b => b.RasterTile == tile)
                                            ?? new BruTileBrush(tile) { AnimateOpacity = true }).ToList();
            // The brushes' own tiles are loaded: a kept brush holds an earlier tile whose queued
            // load the new request cancels.
            if (tiles.Count > 0)
                _layer.MapTileServer.LoadTiles(_brushes.Select(b => b.RasterTile).ToList());
            if (_renderTo != null)
                Draw(_renderTo);
        }

        public override void Render(GeoPlotterVisual renderTo)
        {
            _timer?.Stop();
            _timer = null;
            _renderTo = renderTo;
            if (renderTo.RenderExtent == null)
                return;

            var extent = renderTo.RenderExtent;
            if (_extent == null || _brushes.Count == 0 || renderTo.RenderSize != _renderSize ||
                _extent.MinLatitude != extent.MinLatitude || _extent.MaxLatitude != extent.MaxLatitude ||
                _extent.MinLongitude != extent.MinLongitude || _extent.MaxLongitude != extent.MaxLongitude)
            {
                _timer = new DispatcherTimer(TimeSpan.FromMilliseconds(250), DispatcherPriority.Background, OnTimer, Dispatcher);
                _timer.Start();
            }

            _extent = extent.Clone();
            _renderSize = renderTo.RenderSize;
            Draw(renderTo);
        }

        private void Draw(GeoPlotterVisual renderTo)
        {
            using var dc = RenderOpen();
            foreach (var brush in _brushes)
            {
                var tl = renderTo.MapCoordsToControlCoords(brush.RasterTile.Extent.MinLongitude, brush.RasterTile.Extent.MaxLatitude);
                var br = renderTo.MapCoordsToControlCoords(brush.RasterTile.Extent.MaxLongitude, brush.RasterTile.Extent.MinLatitude);
                // Rounding the far corner up lets neighbouring tiles overlap instead of leaving
                // hairline gaps.
                if (tl.HasValue && br.HasValue)
                    dc.DrawRectangle(brush.Brush, null, new Rect(tl.Value, new Point(Math.Ceiling(br.Value.X), Math.Ceiling(br.Value.Y))));
            }
        }
    }
}
