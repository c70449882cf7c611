/*
 * Gives a tile a decoded image and a source Uri, and raises TileLoaded whenever the image is set.
 */
using System;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace GalteZo.MapTiles
{
    public abstract class RasterTile : Tile
    {
        public event EventHandler<EventArgs> TileLoaded;
        protected RasterTile(int zoomLevel, int x, int y) : base(zoomLevel, x, y)
        {
        }

        public Uri Uri { get; set; }

        private BitmapImage _image;
        public BitmapImage ImageSource
        {
            get => _image;
            // Raises TileLoaded on every assignment, including null, which SetImageSource passes
            // for any source that is not a BitmapImage.
            private set
            {
                _image = value;
                OnTileLoaded();
            }
        }

        public void SetImageSource(ImageSource source)
        {
            ImageSource = source as BitmapImage;
        }

        /// <summary>
        /// Tiles match on zoom, X, Y and the Uri text; two tiles with null Uris compare equal.
        /// </summary>
        public virtual bool IsEqual(RasterTile rasterTile)
        {
            return ZoomLevel == rasterTile.ZoomLevel && X == rasterTile.X && Y == rasterTile.Y && Uri?.ToString() == rasterTile?.Uri?.ToString();
        }

      
        protected virtual void OnTileLoaded()
        {
            TileLoaded?.Invoke(this, EventArgs.Empty);
        }
    }
}
