/*
 * Collects points into a polyline and wraps it in a fresh Polygon after each add or clear.
 */
using LorroZo.Core.Geo.Geometry;

using GalteZo.Core;

namespace GalteZo.GeoPlotter.VisualLayers;

public class Lasso : ObservableObject
{
    private PolyLine _polyLine;

    public Polygon Polygon { get; set; }

    public GeographicExtent Extent => Polygon?.Extent;

    public Lasso()
    {
        _polyLine = new PolyLine();
        Polygon = new Polygon(_polyLine);
    }

    public void AddPoint(Point newPoint)
    {
        _polyLine.Add(newPoint);
        // A new Polygon is built on every call, so the Polygon reference changes with each added
        // point.
        Polygon = new Polygon(_polyLine);
    }

    public void Clear()
    {
        _polyLine = new PolyLine();
        Polygon = new Polygon(_polyLine);
    }
}
