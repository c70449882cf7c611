using LorroZo.Core.Geo.Geometry;

namespace GalteZo.GeoPlotter.DrawingVisuals
{
    /// <summary>
    /// Base of the map's drag shapes (rubber band, zoom box, ruler): a component spanning a
    /// geographic extent that its layer moves while the mouse drags.
    /// </summary>
    public abstract class DrawingVisualMarquee : DrawingVisualComponent
    {
        public GeographicExtent Extent { get; set; }
    }
}
