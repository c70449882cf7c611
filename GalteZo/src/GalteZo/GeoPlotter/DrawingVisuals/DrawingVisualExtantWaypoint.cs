/*
 * Draws an existing waypoint at its map position, using the shared waypoint renderer and a pen
 * chosen by the current selection state. Render maps the waypoint to control pixels and rounds
 * them to whole pixels. It clears the visual when the waypoint lies outside the visible extent,
 * and otherwise redraws it. The constructor marks the visual as taking mouse events, so it can be
 * hovered and selected.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using GalteZo.ViewModels;
using Point = System.Windows.Point;

namespace GalteZo.GeoPlotter.DrawingVisuals;

public class DrawingVisualExtantWaypoint : DrawingVisualComponentAsset
{
    private readonly WaypointRenderer _waypointRenderer;
    private readonly ExtantWaypointViewModel _waypoint;
    
    private static readonly Dictionary<VisualAsset.SelectedState, Brush> Brushes;
    /// <summary>
    /// One frozen pen per selection state. Selected and Dragging share the same aqua pen.
    /// </summary>
    private static readonly Dictionary<VisualAsset.SelectedState, Pen> Pens;
    private static readonly double NodeRadius = 16;

    static DrawingVisualExtantWaypoint()
    {
        // Brushes
        Brushes = new Dictionary<VisualAsset.SelectedState, Brush>
        {
            { VisualAsset.SelectedState.Normal, DrawingVisualHelpers.CreateFrozenBrush(Colors.Orange, opacity: 0.5) },
            { VisualAsset.SelectedState.MouseOver, DrawingVisualHelpers.CreateFrozenBrush(Colors.GreenYellow, opacity: 0.5) },
            { VisualAsset.SelectedState.Selected, DrawingVisualHelpers.CreateFrozenBrush(Colors.Aqua, opacity: 0.5) },
            { VisualAsset.SelectedState.Dragging, DrawingVisualHelpers.CreateFrozenBrush(Colors.Aqua, opacity: 0.5) }
        };

        // Pens
        Pens = new Dictionary<VisualAsset.SelectedState, Pen>
        {
            { VisualAsset.SelectedState.Normal, DrawingVisualHelpers.CreateFrozenPen(Colors.Orange, thickness: 3) },
            { VisualAsset.SelectedState.MouseOver, DrawingVisualHelpers.CreateFrozenPen(Colors.Yellow, thickness: 3) },
            { VisualAsset.SelectedState.Selected, DrawingVisualHelpers.CreateFrozenPen(Colors.Aqua, thickness: 3) },
            { VisualAsset.SelectedState.Dragging, DrawingVisualHelpers.CreateFrozenPen(Colors.Aqua, thickness: 3) }
        };
    }

    public DrawingVisualExtantWaypoint(ExtantWaypointViewModel waypoint) : base(waypoint)
    {
        _waypoint = waypoint;
        AcceptsMouseEvents = true;
        _waypointRenderer = new WaypointRenderer();
    }
    
    public override void Render(GeoPlotterVisual renderTo)
    {
        // If the point cannot be mapped, Render returns before opening the visual, so the previous
        // drawing stays.
        Point? maybeBoatPosition = renderTo.MapCoordsToControlCoords(_waypoint.Longitude, _waypoint.Latitude);
        if (maybeBoatPosition == null) return;
        // Rounding to whole pixels keeps the icon on pixel boundaries.
        maybeBoatPosition = new Point(Math.Round(maybeBoatPosition.Value.X), Math.Round(maybeBoatPosition.Value.Y));

        // The check is on geographic coordinates, built latitude first. An empty drawing is
        // committed so a waypoint that has scrolled out of view disappears.
        if (!renderTo.RenderExtent.Contains(new LorroZo.Core.Geo.Geometry.Point(_waypoint.Latitude, _waypoint.Longitude)))
        {
            RenderOpen().Close();
            return;
        }

        using DrawingContext drawingContext = RenderOpen();
        // The pen for the current State sets the outline colour, and hidden is always false for
        // this visual.
        _waypointRenderer.DrawWaypoint(drawingContext, renderTo, maybeBoatPosition.Value, _waypoint.WaypointViewModel, Pens[State], hidden: false);
    }
}
