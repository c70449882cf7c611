/*
 * Exposes a Lasso as a single drawing visual. Callers start, extend or clear the selection with
 * points, and each call changes the Lasso and then raises an item-changed event for the visual.
 * The visual is created once by GenerateVisualComponents and wraps this same Lasso object. Until
 * that has happened, the item-changed events carry a null visual.
 */
using LorroZo.Core.Geo.Geometry;

using GalteZo.Core;
using GalteZo.GeoPlotter.DrawingVisuals;

namespace GalteZo.GeoPlotter.VisualLayers;

public class VisualLayerLassoSelection : ObservableObject, IVisualLayer, INotifyVisualComponents
{
    public enum eSelectionType
    {
        Lasso,
        PolygonalLasso
    }

    private eSelectionType _selectionType;
    private DrawingVisualLassoSelection _lassoVisual;

    public VisualComponentItemChangedEvent VisualComponentItemChangedEvent { get; set; }
    public VisualComponentsChangedEvent VisualComponentsChangedEvent { get; set; }

    public Lasso Lasso { get; }
    public GeographicExtent Extent => Lasso?.Extent;

    public VisualLayerLassoSelection(eSelectionType selectionType)
    {
        _selectionType = selectionType;
        Lasso = new Lasso();
    }

    public void StartSelection(Point startPoint)
    {
        // Clearing first means a new start point always begins a fresh outline instead of adding
        // to the previous one.
        Lasso.Clear();
        Lasso.AddPoint(startPoint);
        VisualComponentItemChangedEvent?.Invoke(this, new VisualComponentItemChangedEventArgs(_lassoVisual));
    }

    public void ExtendSelection(Point newPoint)
    {
        Lasso.AddPoint(newPoint);
        VisualComponentItemChangedEvent?.Invoke(this, new VisualComponentItemChangedEventArgs(_lassoVisual));
    }

    public void ClearSelection()
    {
        Lasso.Clear();
        VisualComponentItemChangedEvent?.Invoke(this, new VisualComponentItemChangedEventArgs(_lassoVisual));
    }

    #region IVisualLayer

    public bool ExtentProvider => false;

    public void GenerateVisualComponents()
    {
        // This guard keeps the layer to one visual: repeat calls return without creating a second
        // visual or raising another event.
        if (_lassoVisual != null)
        {
            return;
        }

        _lassoVisual = new DrawingVisualLassoSelection(Lasso);
        VisualComponentsChangedEvent?.Invoke(this,
            new VisualComponentsChangedEventArgs(_lassoVisual));
    }

    public int VisualComponentCount => _lassoVisual == null ? 0 : 1;

    public DrawingVisualComponent GetVisualComponent(int index)
    {
        if (index == 0)
            return _lassoVisual;
        else
            throw new System.Exception("maximum of one item (index == 0) for VisualLayerRubberband");
    }

    #endregion
}
