/*
 * Wraps a map tile's image in an ImageBrush. If the tile already has its image, the brush uses it
 * at once. Otherwise the brush subscribes to the tile's TileLoaded event and fills itself in when
 * the image arrives, optionally fading in.
 */
using System;
using GalteZo.MapTiles;

namespace GalteZo.GeoPlotter.DrawingVisuals;

public class BruTileBrush : GalteZo.Core.ObservableObject
{
    #region Public Properties

    public bool AnimateOpacity
    {
        get;
        set;
    }

    #endregion

    #region Fields

    private double _opacity = 1;

    #endregion

    #region Private properties

    internal BruTileBrush(BruTileMapTile rasterTile)
    {
        Brush = new();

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

    /// <summary>
    /// The value is kept in its own field so the load handler and the fade animation can use it as
    /// the target, and it is also pushed straight onto the brush.
    /// </summary>
    public double Opacity
        {
        get => _opacity;
        set
        {
            _opacity = value;
            Brush.Opacity = value;
        }
    }

    private void OnTilePropertyChanged(object sender, EventArgs args)
    {
        if (RasterTile.ImageSource != null)
        {
            if (AnimateOpacity)
            {
                Brush.Opacity = 0; //this function gets here before we're rendered if the tile is cached in memory.
                // While the animation runs it overrides the brush's base value. FillBehavior.Stop
                // then lets the base Opacity set on the next line show once the fade ends.
                Brush.BeginAnimation(System.Windows.Media.Brush.OpacityProperty, OpacityAnimation);
            }
            Brush.Opacity = Opacity;

            Brush.ImageSource = RasterTile.ImageSource;
            // The handler unsubscribes only once an image is present, so a load event that brings
            // no image keeps it waiting.
            RasterTile.TileLoaded -= OnTilePropertyChanged;
        }
    }

    internal System.Windows.Media.ImageBrush Brush { get; private set; }
    public BruTileMapTile RasterTile { get; private set; }
    #endregion

    #region Animations

    /// <summary>
    /// A new animation is built on each read, so its end value matches the current Opacity.
    /// </summary>
    private System.Windows.Media.Animation.DoubleAnimation OpacityAnimation =>
        new()
    {
        From = 0,
        To = Opacity,
        Duration = TimeSpan.FromSeconds(0.5),
        FillBehavior = System.Windows.Media.Animation.FillBehavior.Stop
    };

    #endregion
}
