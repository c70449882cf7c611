/*
 * Declares callbacks for selection, dragging, mouse-over and mouse-leave on drawing visuals.
 */
using System.Windows;
using GalteZo.GeoPlotter.VisualAssetCollections;
using LorroZo.Core.Geo.Geometry;

namespace GalteZo.GeoPlotter
{
    /// <summary>
    /// The flag carries the new selection state.
    /// </summary>
    public delegate void DrawingVisualSelectedEvent(object sender, bool selected);
    public delegate void DrawingVisualDragEvent(object sender, DrawingVisualMouseEventArgs args);
    /// <summary>
    /// The start-drag and end-drag callbacks carry only the sender, while a drag in progress passes
    /// mouse arguments.
    /// </summary>
    public delegate void DrawingVisualEndDragEvent(object sender);
    public delegate void DrawingVisualStartDragEvent(object sender);
    public delegate void DrawingVisualMouseOverEvent(object sender, DrawingVisualMouseEventArgs args);
    public delegate void DrawingVisualMouseLeaveEvent(object sender);
}
