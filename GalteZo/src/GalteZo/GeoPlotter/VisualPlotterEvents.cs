/*
 * Declares the plotter's mouse, selection, pin, calibration, zoom and centering callbacks, along
 * with the selection shapes and mouse modes.
 */
using GalteZo.GeoPlotter.VisualAssetCollections;
using System;

using LorroZo.Core.Geo.Geometry;

namespace GalteZo.GeoPlotter
{
    /// <summary>
    /// Most of these take a dedicated argument type, but the zoom callback passes a bare double
    /// increment and the double-click callback passes plain EventArgs.
    /// </summary>
    public delegate void GeoPlotterVisualMouseUpEvent(object sender, GeoPlotterMouseEventArgs args);
    public delegate void GeoPlotterVisualMouseMovedEvent(object sender, GeoPlotterMouseEventArgs args);
    public delegate void GeoPlotterVisualMouseLeaveEvent(object sender, GeoPlotterMouseEventArgs args);
    public delegate void GeoPlotterVisualSelectionCompleteEvent(object sender, GeoPlotterVisualSelectionCompleteEventArgs a);
    public delegate void GeoPlotterVisualSelectionChangedEvent(object sender, GeoPlotterVisualSelectionChangedEventArgs a);
    public delegate void GeoPlotterVisualSelectedEvent(object sender, GeoPlotterVisualSelectedEventArgs a);
    public delegate void GeoPlotterVisualPinDroppedEvent(object sender, GeoPlotterVisualPinDroppedEventArgs a);
    public delegate void GeoPlotterVisualCalibrateEvent(object sender, GeoPlotterVisualCalibrateEventArgs a);
    public delegate void GeoPlotterVisualZoomChangedEvent(object sender, double zoom_increment);
    public delegate void GeoPlotterVisualMouseDownEvent(object sender, GeoPlotterMouseEventArgs args);
    public delegate void GeoPlotterVisualDoubleClickVisualEvent(object sender, EventArgs a);
    public delegate void GeoPlotterVisualCenterView(object sender, GeoPlotterVisualCenterViewArgs args);

    /// <summary>
    /// These are the delegate types that INotifyVisualComponents exposes.
    /// </summary>
    public delegate void VisualComponentItemChangedEvent(object sender, VisualComponentItemChangedEventArgs a);
    public delegate void VisualComponentsChangedEvent(object sender, VisualComponentsChangedEventArgs a);

    /// <summary>
    /// Extent selects by a rectangular area and Polygon by an outline.
    /// </summary>
    public enum SelectionType
    {
        Extent,
        Polygon
    }

    /// <summary>
    /// The mode that decides what a mouse action on the plotter does. Select is first and therefore
    /// has the value zero, so it is the default for an uninitialized field.
    /// </summary>
    public enum eVisualPlotterMouseMode
    {
        Select,
        Move,
        Zoom,
        RegionSelect,
        DropPin,
        Ruler,
        Draw,
        Calibrate,
        DefineMap,
        MeasureHeight,
        LassoSelect
    }
}
