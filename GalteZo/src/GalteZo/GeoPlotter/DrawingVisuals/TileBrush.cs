/*
 * Wraps an ImageBrush around a raster tile's image. If the tile already has an image at
 * construction, the brush uses it at once. Otherwise the brush subscribes to TileLoaded and fills
 * in the image when it arrives, optionally fading it in, and then unsubscribes. The Opacity setter
 * writes straight through to the brush.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;
using LorroZo.Core.Geo.Geometry;
using GalteZo.Core;
using GalteZo.MapTiles;

namespace GalteZo.GeoPlotter.DrawingVisuals
{
    public class TileBrush : ObservableObject
    {
        public bool AnimateOpacity { get; set; }
        private double _opacity = 1;

        internal TileBrush( RasterTile rasterTile)
        {
            Brush = new ImageBrush();
            RasterTile = rasterTile;
            if (rasterTile.ImageSource != null)
            {
                Brush.ImageSource = rasterTile.ImageSource;
            }
            else
            {
                rasterTile.TileLoaded += OnTilePropertyChanged;
            }
        }

        public double Opacity
        {
            get { return _opacity; }
            set
            {
                _opacity = value;
                Brush.Opacity = value;
            }
        }

        void OnTilePropertyChanged(object sender, EventArgs args)
        {
            // Events that arrive while ImageSource is still null are ignored, and the subscription
            // is kept.
            if (RasterTile.ImageSource != null)
            {
                if (AnimateOpacity)
                {
                    // FillBehavior.Stop makes the brush return to its local value when the fade
                    // ends; setting Opacity right after starting the animation gives it the
                    // intended final value instead of 0.
                    Brush.Opacity = 0;
                    Brush.BeginAnimation(System.Windows.Media.Brush.OpacityProperty, OpacityAnimation);
                }
                Brush.Opacity = Opacity;
                Brush.ImageSource = RasterTile.ImageSource;
                RasterTile.TileLoaded -= OnTilePropertyChanged;
            }
        }

        internal ImageBrush Brush { get; private set; }
        public RasterTile RasterTile { get; private set; }

        /// <summary>
        /// Built fresh on each read, so the fade always ends at the current Opacity and lasts half
        /// a second.
        /// </summary>
        DoubleAnimation OpacityAnimation
        {
            get
            {
                return new DoubleAnimation()
                {
                    From = 0,
                    To = Opacity,
                    Duration = TimeSpan.FromSeconds(0.5),
                    FillBehavior = FillBehavior.Stop
                };
            }
        }
    }

}
