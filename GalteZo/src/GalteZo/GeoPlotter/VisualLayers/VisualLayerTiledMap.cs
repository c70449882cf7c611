/*
 * Holds one tiled-map visual backed by a tile server that uses the global default map source. The
 * visual is created in the constructor. A weak listener on the global manager's DefaultMapSource
 * property switches the server to the new source, resets the visual and then invalidates the
 * layer. Invalidation announces the same visual as removed and then as added, so hosts take it
 * down and put it back.
 */
using System.ComponentModel;
using System.Windows;

using LorroZo.Core.Geo.Geometry;

using GalteZo.Core;
using GalteZo.GeoPlotter.DrawingVisuals;
using GalteZo.MapTiles;
using GalteZo.WeakEventListeners;

#nullable enable

namespace GalteZo.GeoPlotter.VisualLayers;

public class VisualLayerTiledMap : ObservableObject, IVisualLayer, INotifyVisualComponents {
    private readonly WeakEventListener<PropertyChangedEventArgs> _globalMapSourceChangedListener;
    private DrawingVisualTiledMap _map;

    public bool ExtentProvider => false;
    public BruTileMapTileServer MapTileServer { get; set; }

    public VisualLayerTiledMap() {
        MapTileServer = new BruTileMapTileServer(GlobalMapSourceManager.Instance.DefaultMapSource);
        // Because the subscription goes through PropertyChangedEventManager with a weak listener,
        // the global manager's subscription does not on its own keep this layer alive.
        _globalMapSourceChangedListener = new WeakEventListener<PropertyChangedEventArgs>(OnGlobalMapSourceChanged);
        PropertyChangedEventManager.AddListener(GlobalMapSourceManager.Instance, _globalMapSourceChangedListener,
                                                "DefaultMapSource");

        // Generate the visual component on construction
        GenerateVisualComponents();
    }


    private void OnGlobalMapSourceChanged(object sender, PropertyChangedEventArgs args) {
        MapTileServer.SetMapSource(GlobalMapSourceManager.Instance.DefaultMapSource);
        _map?.Reset();

        Invalidate();   // regenerate all map tiles with new map source
    }

    #region IVisualLayer

    public void GenerateVisualComponents() {
        _map = new DrawingVisualTiledMap(this);
    }

    public void Invalidate()
    {
        if (VisualComponentsChangedEvent != null)
        {
            // The removal must be raised before the visual is added again; with no subscriber,
            // nothing is raised at all.
            VisualComponentsChangedEvent(this,
                new VisualComponentsChangedEventArgs(null, _map)); // remove drawing visual
            VisualComponentsChangedEvent(this,
                new VisualComponentsChangedEventArgs(_map)); // add drawing visual
        }
    }
    
    public int VisualComponentCount => _map == null ? 0 : 1;

    public DrawingVisualComponent GetVisualComponent(int index)
    {
        if (index == 0)
            return _map;
        else
            throw new System.Exception("maximum of one item (index == 0) for VisualLayerRubberband");
    }

    /// <summary>
    /// This layer never supplies an extent, in line with ExtentProvider being false.
    /// </summary>
    public GeographicExtent Extent => null!;

    #endregion

    public VisualComponentItemChangedEvent VisualComponentItemChangedEvent { get; set; }
    public VisualComponentsChangedEvent VisualComponentsChangedEvent { get; set; }
}
