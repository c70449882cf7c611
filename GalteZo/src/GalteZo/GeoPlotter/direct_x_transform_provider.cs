/*
 * Computes the scale and translation that place a fixed extent inside a render extent, in units
 * where half the render width or height equals 1. update recomputes them whenever the render
 * extent changes.
 */
using LorroZo.Core.Geo.Geometry;
namespace GalteZo.GeoPlotter
{
    public class direct_x_transform_provider
    {
        private readonly GeographicExtent _extent;

        public direct_x_transform_provider(GeographicExtent extent, GeographicExtent render_extent)
        {
            _extent = extent;
            update(render_extent);
        }

        public float scale_x { get; private set; }
        public float scale_y { get; private set; }
        public float translate_x { get; private set; }
        public float translate_y { get; private set; }

        public void update(GeographicExtent render_extent)
        {
            // Example: an extent centred at longitude 10 and a render extent centred at 0 with
            // width 40 give translate_x = 10 / 20 = 0.5. An extent width of 10 then gives scale_x
            // = 0.25.
            translate_x = (float)((_extent.Center.Longitude - render_extent.Center.Longitude) / (render_extent.Width / 2));
            // This uses the same sign as X: an extent north of the render centre gives a positive
            // translate_y.
            translate_y = (float)(-1 * (render_extent.Center.Latitude - _extent.Center.Latitude) / (render_extent.Height / 2));

            scale_x = (float) (_extent.Width / render_extent.Width);
            scale_y = (float) (_extent.Height / render_extent.Height);
        }

    }

}
