/*
 * Maps each kind of visual asset view model to the drawing visual that renders it, using a single
 * type switch.
 */
using GalteZo.GeoPlotter.VisualLayers;
using GalteZo.ViewModels;

namespace GalteZo.GeoPlotter.DrawingVisuals;

public class DrawingVisualFactory
{
    /// <summary>
    /// Arms are tried from top to bottom, so a type derived from one listed earlier gets the
    /// earlier visual. Any other asset yields null, which callers must handle. Only background
    /// images receive the layer.
    /// </summary>
    public static DrawingVisualComponentAsset CreateDrawingVisual(VisualAsset asset, VisualLayerVisualAssets layer) => asset switch
    {
        WaypointViewModel item => new DrawingVisualWaypoint(item),
        TrailViewModel item => new DrawingVisualTrail(item),
        RouteViewModel item => new DrawingVisualRoute(item),
        VisualAssetCollections.AssetCluster item => new DrawingVisualAssetCluster(item),
        NodeInsertPositionViewModel item => new LorroZo.UserControls.GeoPlotter.DrawingVisuals.MapLayers.DrawingVisualNodeInsertPosition(item),
        EditingRoutePointViewModel item => new DrawingVisualEditingRouteNode(item),
        EditingRouteViewModel item => new DrawingVisualEditingRoute(item),
        RouteFromTrailViewModel item => new DrawingVisualTrailToRoute(item),
        ExtantWaypointViewModel item => new DrawingVisualExtantWaypoint(item),
        BackgroundImageViewModel item => new DrawingVisualTiledImage(item, layer),
        _ => null,
    };
}
