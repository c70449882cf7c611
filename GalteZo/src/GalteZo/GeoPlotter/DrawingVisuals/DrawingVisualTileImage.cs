/*
 * Shows a background image from an MBTiles source as map tiles drawn into the plotter. Render
 * draws the tile brushes already held. When the view extent has changed or no brushes are held, it
 * starts a 250 ms background timer, and any new render before the timer fires cancels it, so tiles
 * are fetched once panning or zooming pauses. OnTimer asks the tile server for tiles covering the
 * stored extent and size, reuses brushes for tiles already held, starts loading and invalidates
 * the visual through its layer. A weak listener keeps brush opacity in step with the image's
 * Opacity.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;
using LorroZo.Core.Geo.Geometry;
using GalteZo.Annotations;
using GalteZo.GeoPlotter.VisualLayers;
using GalteZo.MapTiles;
using GalteZo.ViewModels;
using GalteZo.WeakEventListeners;
using Point = System.Windows.Point;

namespace GalteZo.GeoPlotter.DrawingVisuals
{
    /// <summary>
    /// Orders brushes by zoom level from low to high. When the list is drawn in order, the more
    /// detailed tiles are therefore painted last, on top.
    /// </summary>
    public class TilebrushComparerDescending : IComparer<TileBrush>
    {
        public int Compare(TileBrush a, TileBrush b)
        {
            return a.RasterTile.ZoomLevel.CompareTo(b.RasterTile.ZoomLevel);
        }
    }

    public class DrawingVisualTiledImage : DrawingVisualComponentAsset
    {
        private List<MBTilesTile> _tiles;
        private DispatcherTimer _timer;
        private GeographicExtent _extent;
        private Size _renderSize;
        private List<TileBrush> _imageBrushes;

        /// <summary>
        /// Created lazily, so the property never returns null, even before the first timer tick.
        /// </summary>
        private List<TileBrush> ImageBrushes
        {
            get => _imageBrushes ?? (_imageBrushes = new List<TileBrush>());
            set => _imageBrushes = value;
        }

        private readonly BackgroundImageViewModel _imageAsset;
        private readonly VisualLayerVisualAssets _layer;
        private readonly MBTilesTileServer _tileServer;
        private readonly WeakEventListener<PropertyChangedEventArgs> _imagePropertyListener;

        public DrawingVisualTiledImage(
            BackgroundImageViewModel imageAsset,
            VisualLayerVisualAssets layer) : base(imageAsset)
        {
            _imageAsset = imageAsset;
            _tileServer = new MBTilesTileServer(
                new MBTilesTileLoader(Application.Current.MainWindow, imageAsset.MBTiles),
                imageAsset.MBTiles);
            _layer = layer;
            _imagePropertyListener = new WeakEventListener<PropertyChangedEventArgs>(OnImagePropertyChanged);
            // An empty property name subscribes to every property change, and the handler filters
            // for Opacity. Because the listener is weak, the view model's event does not keep this
            // visual alive.
            PropertyChangedEventManager.AddListener(imageAsset, _imagePropertyListener, string.Empty);
        }

        private void OnImagePropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            if (args.PropertyName == nameof(BackgroundImageViewModel.Opacity))
            {
                foreach (var brush in ImageBrushes)
                    brush.Opacity = _imageAsset.Opacity;
            }
        }

        /// <summary>
        /// Stops and drops the timer first, so each scheduled fetch runs only once.
        /// </summary>
        private void OnTimer(object sender, EventArgs args)
        {
            _timer?.Stop();
            _timer = null;

            _tiles = _tileServer.ServeTiles(
                _extent,
                _renderSize);

            // Update our brushes with the latest visible tileset
            var newBrushes = new List<TileBrush>();
            foreach (var tile in _tiles)
            {
                // re-use existing brush if we have it
                var existing = ImageBrushes.FirstOrDefault(t => tile.IsEqual(t.RasterTile));
                if (existing != null)
                {
                    newBrushes.Add(existing);
                }
                else
                {
                    var tb = new TileBrush(tile)
                    {
                        AnimateOpacity = false,
                        Opacity = _imageAsset.Opacity
                    };
                    newBrushes.Add(tb);
                }
            }

            // Brushes for tiles the server no longer returns are dropped here.
            ImageBrushes = newBrushes;
            ImageBrushes.Sort(new TilebrushComparerDescending());

            // The layer is invalidated only when there are tiles. With none, the brush list stays
            // empty, so the next Render schedules another fetch.
            if (_tiles != null && _tiles.Count > 0)
            {
                _tileServer.LoadTiles(_tiles);
                _layer.Invalidate(this);
            }
        }

        public override void Render(GeoPlotterVisual renderTo)
        {
            // Every render cancels any pending fetch, and a new one is scheduled only when needed.
            // This debounces fetching during a continuous pan or zoom.
            _timer?.Stop();
            _timer = null;
            if (renderTo.RenderExtent == null) return;

            // A fetch is needed when no extent is stored yet, when any edge differs exactly, or
            // when no brushes are held. A later render with the same extent and a non-empty list
            // starts no further timer.
            if (_extent == null ||
                _extent.MinLatitude != renderTo.RenderExtent.MinLatitude ||
                _extent.MaxLatitude != renderTo.RenderExtent.MaxLatitude ||
                _extent.MinLongitude != renderTo.RenderExtent.MinLongitude ||
                _extent.MaxLongitude != renderTo.RenderExtent.MaxLongitude ||
                ImageBrushes.Count == 0)
            {
                _timer = new DispatcherTimer(
                    TimeSpan.FromMilliseconds(250),
                    DispatcherPriority.Background,
                    OnTimer,
                    Dispatcher);
                _timer.Start();
            }

            // Cloned so that later changes to the plotter's extent object do not alter the copy
            // used by the next comparison and by OnTimer.
            _extent = renderTo.RenderExtent.Clone();
            _renderSize = renderTo.RenderSize;

            // **Drawing** – draw only what we currently have
            using (var dc = RenderOpen())
            {
                // A hidden image returns inside the using block. This leaves the visual empty,
                // while the fetch scheduling above has still run.
                if (!_imageAsset.Visible) return;

                foreach (var brush in ImageBrushes)
                {
                    var tl = renderTo.MapCoordsToControlCoords(
                        brush.RasterTile.Extent.MinLongitude,
                        brush.RasterTile.Extent.MaxLatitude);
                    var br = renderTo.MapCoordsToControlCoords(
                        brush.RasterTile.Extent.MaxLongitude,
                        brush.RasterTile.Extent.MinLatitude);
                    // The bottom-right corner is rounded up to whole pixels while the top-left
                    // stays exact. Each tile is widened slightly, so a neighbour starting at the
                    // same map edge meets it with no fractional gap.
                    if (tl.HasValue && br.HasValue)
                        dc.DrawRectangle(
                            brush.Brush,
                            null,
                            new Rect(tl.Value, new Point(Math.Ceiling(br.Value.X), Math.Ceiling(br.Value.Y))));
                }
            }
        }
    }
}
