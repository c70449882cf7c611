using LorroZo.Core.Geo.Geometry;
using LorroZo.Core.Geo.Projections;
using LorroZo.Core.Utils;
using System.Windows;
using System.Windows.Media;
using Point = System.Windows.Point;
using LorroZo.Models;

namespace GalteZo.GeoPlotter
{
  /// <summary>
  /// Generic visual element for the GeoPlotterVisual hierarchical visual manager (WPF standard).  Allows users to treat
  /// GeoPlotterVisual as a WPF visual container and for components of any size, shape or content, subclass DrawingVisualComponent.
  /// </summary>
  public abstract class DrawingVisualComponent : DrawingVisual
  {
    /// <summary>
    /// Allows implementors to render themselves (GetDrawing to the specified drawing context).
    /// </summary>
    /// <param name="render_to">The target for the rendering process (the host container for this component's drawing operations).</param>
    public abstract void Render(GeoPlotterVisual render_to);

    /// <summary>
    /// Calculates render points in WGS84, along with output cartesian coordinates using the Mercator WGS84 projection.
    /// </summary>
    /// <param name="extent">Extent of the visual</param>
    /// <param name="north_west_radians">Output NW corner</param>
    /// <param name="south_east_radians">Output SE corner</param>
    internal static void extent_to_render_corners(GeographicExtent extent, out Point north_west_radians, out Point south_east_radians)
    {
      // Order is west, north, east, south so that the pairs (pts[0], pts[1]) and (pts[2], pts[3])
      // come out as the north-west and south-east corners as (x, y).
      var pts = new [] 
      {
        extent.MinLongitude.to_radians(),
        extent.MaxLatitude.to_radians(),
        extent.MaxLongitude.to_radians(),
        extent.MinLatitude.to_radians()
      };

      // Projects two coordinate pairs in place, starting at index 0; the array must hold at least
      // four values.
      web_mercator_projection.TransformForward(pts, 0, 2);

      north_west_radians = new Point() { X = pts[0], Y = pts[1] };
      south_east_radians = new Point() { X = pts[2], Y = pts[3] };
    }

    /// <summary>
    /// Projects the specified lat/lon position to pixel space, given the specified render extent and render size.
    /// </summary>
    internal static Point position_to_pixel_location(Size render_size, Point north_west_radians, Point south_east_radians, Point position)
    {
      // Position is taken as X = longitude and Y = latitude in degrees, matching the extent's
      // layout.
      var pts = new [] { position.X.to_radians(), position.Y.to_radians() };
      web_mercator_projection.TransformForward(pts, 0, 1);

      // X grows west to east across the width. Y is flipped because projected y grows northward
      // while pixel y grows downward. For example, a point a quarter of the way up from the south
      // edge lands at 0.75 × height. A zero-width or zero-height extent divides by zero here.
      var pt = new Point()
      {
        X = (pts[0] - north_west_radians.X) / (south_east_radians.X - north_west_radians.X) * render_size.Width,
        Y = (1 - (pts[1] - south_east_radians.Y) / (north_west_radians.Y - south_east_radians.Y)) * render_size.Height
      };

      return pt;
    }
  }
}
