/*
 * Shows a rectangular marquee, either a rubberband or a zoom box chosen at construction, and is
 * driven by setting Extent. Setting a non-null extent when none is set creates the visual and
 * announces it as added. Setting another non-null extent moves the existing visual and raises an
 * item-changed event. Setting null announces the visual's removal and drops it, so the layer holds
 * a visual exactly while an extent is set.
 */
using System.Collections.Generic;

using LorroZo.Core.Geo.Geometry;

using GalteZo.Core;
using GalteZo.GeoPlotter.DrawingVisuals;

namespace GalteZo.GeoPlotter.VisualLayers;

public class VisualLayerRubberband : ObservableObject, IVisualLayer, INotifyVisualComponents
{
    public enum eMarqueeType
    {
        Rubberband,
        Zoombox
    }

    private eMarqueeType _marquee_type;

    public VisualLayerRubberband(eMarqueeType marquee_type)
    {
        _marquee_type = marquee_type;
    }

    private DrawingVisualMarquee _visual_marquee;
    private GeographicExtent _extent;

    public VisualComponentItemChangedEvent VisualComponentItemChangedEvent { get; set; }
    public VisualComponentsChangedEvent VisualComponentsChangedEvent { get; set; }

    public bool ExtentProvider => false;

    public void GenerateVisualComponents()
    {
        // Rebuilds only when a marquee and an extent both already exist, replacing the visual with
        // a new one of the configured type; with no extent set it does nothing.
        if (_visual_marquee != null && _extent != null)
        {
            _visual_marquee = _marquee_type == eMarqueeType.Rubberband
                ? new DrawingVisualRubberband(_extent)
                : new DrawingVisualZoomBox(_extent);
            VisualComponentsChangedEvent?.Invoke(this,
                new VisualComponentsChangedEventArgs(_visual_marquee));
        }
    }

    public int VisualComponentCount => _visual_marquee == null ? 0 : 1;

    public DrawingVisualComponent GetVisualComponent(int index)
    {
        if (index == 0)
            return _visual_marquee;
        else
            throw new System.Exception("maximum of one item (index == 0) for VisualLayerRubberband");
    }

    public GeographicExtent Extent
    {
        get => _extent;
        set
        {
            if (value == null && _extent != null)
            {
                var visuals = new List<DrawingVisualComponent>();
                visuals.Add(_visual_marquee);
                // The removal is announced before the fields are cleared, so listeners still
                // receive the visual being removed.
                VisualComponentsChangedEvent.Invoke(this,
                    new VisualComponentsChangedEventArgs(null, visuals));

                _visual_marquee = null;
                _extent = null;
            }
            else if (value != null && _extent == null)
            {
                _extent = value;

                _visual_marquee = _marquee_type == eMarqueeType.Rubberband
                    ? new DrawingVisualRubberband(_extent)
                    : new DrawingVisualZoomBox(_extent);

                var visuals = new List<DrawingVisualComponent>();
                visuals.Add(_visual_marquee);
                VisualComponentsChangedEvent.Invoke(this,
                    new VisualComponentsChangedEventArgs(visuals));
            }
            else if (_extent != null)
            {
                // Reached only when both the old and new extents are non-null; setting null when
                // nothing is set matches no branch and changes nothing.
                _extent = value;
                _visual_marquee.Extent = value;
                VisualComponentItemChangedEvent.Invoke(this,
                    new VisualComponentItemChangedEventArgs(_visual_marquee));

            }
        }
    }
}
