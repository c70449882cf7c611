/*
 * Wraps a route-from-trail view model in one drawing visual. Unlike the other layers here, it
 * reports itself as an extent provider and takes its extent from the view model.
 */
using LorroZo.Core.Geo.Geometry;

using GalteZo.Core;
using GalteZo.GeoPlotter.DrawingVisuals;
using GalteZo.ViewModels;

namespace GalteZo.GeoPlotter.VisualLayers;

public class VisualLayerTrailToRoute : ObservableObject, IVisualLayer, INotifyVisualComponents
{
    private DrawingVisualTrailToRoute _visual;
    private readonly RouteFromTrailViewModel _routeFromTrailViewModel;
    
    public GeographicExtent Extent => _routeFromTrailViewModel?.Extent;
    public bool ExtentProvider => true;
    public VisualComponentItemChangedEvent VisualComponentItemChangedEvent { get; set; }
    public VisualComponentsChangedEvent VisualComponentsChangedEvent { get; set; }

    public VisualLayerTrailToRoute(RouteFromTrailViewModel routeFromTrailViewModel)
    {
        _routeFromTrailViewModel = routeFromTrailViewModel;
        // The visual is built inside the constructor, before any handler can be attached, so this
        // first add event reaches no subscriber; hosts read the visual through GetVisualComponent.
        GenerateVisualComponents();
    }

    #region IVisualLayer

    public void GenerateVisualComponents()
    {
        // Each call replaces the visual with a new one and announces that one as added.
        _visual = new DrawingVisualTrailToRoute(_routeFromTrailViewModel);
        VisualComponentsChangedEvent?.Invoke(this, 
            new VisualComponentsChangedEventArgs(_visual));
    }
    
    public int VisualComponentCount => _visual == null ? 0 : 1;
    
    public DrawingVisualComponent GetVisualComponent(int index)
    {
        if (index == 0)
            return _visual;
        else
            throw new System.Exception("maximum of one item (index == 0) for VisualLayerTrailToRoute");
    }

    #endregion
}
