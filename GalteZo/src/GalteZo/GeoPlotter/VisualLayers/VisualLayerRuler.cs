/*
 * Draws a ruler between a start point and an optional end point, given as WPF points and driven by
 * Update. Update creates the ruler when a start point first appears, moves it while one exists,
 * and removes it when the start is cleared. Each of these raises the matching add, item-changed or
 * remove event.
 */
using System.Windows;

using LorroZo.Core.Geo.Geometry;

using GalteZo.Core;
using GalteZo.GeoPlotter.DrawingVisuals;

using Point = System.Windows.Point;

namespace GalteZo.GeoPlotter.VisualLayers;

public class VisualLayerRuler : ObservableObject, IVisualLayer, INotifyVisualComponents
{
    private DrawingVisualRuler _ruler;
    private Point? _start_point;
    private Point? _end_point;
    private readonly bool _for_image_export;


    public VisualComponentItemChangedEvent VisualComponentItemChangedEvent { get; set; }
    public VisualComponentsChangedEvent VisualComponentsChangedEvent { get; set; }
    public GeographicExtent Extent => null;
    public bool ExtentProvider => false;


    public VisualLayerRuler(bool for_image_export = false)
    {
        _for_image_export = for_image_export;
    }

    #region IVisualLayer

    public void GenerateVisualComponents()
    {
        if (_start_point != null)
        {
            // The end point may be null; the ruler is built from whatever points the last Update
            // stored.
            _ruler = new DrawingVisualRuler(_start_point.Value, _end_point, _for_image_export);

            if (VisualComponentsChangedEvent != null)
            {
                VisualComponentsChangedEvent(this,
                    new VisualComponentsChangedEventArgs(_ruler));
            }
        }
    }

    public int VisualComponentCount => _ruler == null ? 0 : 1;

    public DrawingVisualComponent GetVisualComponent(int index)
    {
        if (index == 0)
            return _ruler;
        else
            throw new System.Exception("maximum of one item (index == 0) for VisualLayerRubberband");
    }

    #endregion

    public void Update(Point? start, Point? end = null)
    {
        _start_point = start;
        _end_point = end;

        // Clearing when no ruler exists matches no branch, so only the stored points change.
        if (start == null && _ruler != null)
        {
            VisualComponentsChangedEvent(this, new VisualComponentsChangedEventArgs(null, _ruler));
            _ruler = null;
            _start_point = null;
        }
        else if (start != null && _ruler == null)
        {
            GenerateVisualComponents();
        }
        else if (_ruler != null)
        {
            _ruler.StartPosition = _start_point.Value;
            if (_end_point != null)
                _ruler.EndPosition = _end_point.Value;
            else
                _ruler.EndPosition = _ruler.StartPosition;
            VisualComponentItemChangedEvent(this, new VisualComponentItemChangedEventArgs(_ruler));
        }
    }
}
