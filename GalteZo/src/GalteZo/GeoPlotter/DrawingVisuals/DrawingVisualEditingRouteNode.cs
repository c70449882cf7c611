/*
 * Draws one point of the route being edited and lets the user drag it. DragStart stores the
 * point's position, Dragging sets the point to that stored position plus the offset passed in, and
 * DragEnd sends a move command with the stored position to the undo manager. Render draws a full
 * waypoint through WaypointRenderer. An anonymous route point is drawn as a triangle turned toward
 * the next point, or as a circle. Brushes and pens come from static tables keyed by the selection
 * state.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using GalteZo.ViewModels;
using GalteZo.ViewModels.Commands;
using Point = System.Windows.Point;

namespace GalteZo.GeoPlotter.DrawingVisuals;

public class DrawingVisualEditingRouteNode : DrawingVisualComponentAsset
{
    /// <summary>
    /// Holds the node's position at drag start and is null at every other time. Dragging does
    /// nothing while it is null.
    /// </summary>
    private LorroZo.Core.Geo.Geometry.Point _dragStart;
    private readonly EditingRoutePointViewModel _routeNode;

    /// <summary>
    /// Selected and Dragging map to the same aqua brush and pen, so a dragged node looks like a
    /// selected one.
    /// </summary>
    private static readonly Dictionary<VisualAsset.SelectedState, Brush> Brushes;
    private static readonly Dictionary<VisualAsset.SelectedState, Pen> Pens;

    static DrawingVisualEditingRouteNode()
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

    private readonly WaypointRenderer _waypointRenderer;

    public DrawingVisualEditingRouteNode(EditingRoutePointViewModel routeNode) : base(routeNode)
    {
        _routeNode = routeNode;
        AcceptsMouseEvents = true;
        _waypointRenderer = new WaypointRenderer();
    }

    /// <summary>
    /// The offset is added to the start position, not to the current one, so repeated calls do not
    /// add up. Example: a start latitude of 50.0 and deltaLatLon.Y of 0.01 give 50.01 however many
    /// times Dragging runs. X carries longitude and Y carries latitude.
    /// </summary>
    public override void Dragging(Point deltaLatLon)
    {
        if (_dragStart != null)
        {
            _routeNode.Latitude = _dragStart.Latitude + deltaLatLon.Y;
            _routeNode.Longitude = _dragStart.Longitude + deltaLatLon.X;
        }
    }

    public override void DragStart()
    {
        // This Point constructor takes latitude first and longitude second, the reverse of
        // MapCoordsToControlCoords.
        _dragStart = new LorroZo.Core.Geo.Geometry.Point(_routeNode.Latitude, _routeNode.Longitude);
        base.DragStart();
    }

    public override void DragEnd()
    {
        // The command gets the route, the node and the position from before the drag, so the
        // node's new place and its old one are both known to it.
        UndoManager.Instance.ExecuteCommand(
            new MoveRouteNodeCommand(_routeNode.EditingRouteViewModel, _routeNode, _dragStart));

        // Clearing the start position after the command is built stops later Dragging calls from
        // moving the node.
        _dragStart = null;
        base.DragEnd();
    }

    public override void Render(GeoPlotterVisual renderTo)
    {
        Point? maybeBoatPosition = renderTo.MapCoordsToControlCoords(_routeNode.Longitude, _routeNode.Latitude);
        if (maybeBoatPosition == null) return;

        // Rounding to whole pixels keeps the outlines sharp.
        maybeBoatPosition = new Point(Math.Round(maybeBoatPosition.Value.X), Math.Round(maybeBoatPosition.Value.Y));
        // The triangle size and the circle radius below always come from the Selected entry,
        // whatever the current State; only the colours follow State.
        double tsize = DrawingVisualRouteBase.TriangleSizes[VisualAsset.SelectedState.Selected];

        using DrawingContext drawingContext = RenderOpen();
        // The context is already open, so closing it here leaves an empty drawing and clears a
        // node that has left the visible extent.
        if (!renderTo.RenderExtent.Contains(new LorroZo.Core.Geo.Geometry.Point(_routeNode.Latitude, _routeNode.Longitude)))
        {
            drawingContext.Close();
            return;
        }

        // A node that is also a real waypoint is drawn by the shared waypoint renderer with the
        // pen for the current state, and the anonymous-node shapes below are skipped.
        if (!_routeNode.WaypointViewModel.IsRoutePointOnly)
        {
            _waypointRenderer.DrawWaypoint(drawingContext, renderTo, maybeBoatPosition.Value, _routeNode.WaypointViewModel,
                Pens[State], hidden: false);
            return;
        }

        // A non-negative distance to the next point draws a triangle turned by the bearing to that
        // point; a negative distance draws a circle.
        if (_routeNode.DistanceNextPointMetres >= 0)
        {
            // The translate puts the box corner half a size up and left of the node, so the
            // rotation centre (tsize/2, tsize/2) lands exactly on the node. Example: with tsize 10
            // and the node at (100, 50), the corner moves to (95, 45) and the rotation turns about
            // (100, 50).
            drawingContext.PushTransform(new TranslateTransform(maybeBoatPosition.Value.X -  tsize/2, maybeBoatPosition.Value.Y -  tsize/2));
            drawingContext.PushTransform(new RotateTransform(_routeNode.BearingNextPoint, tsize/2 , tsize/2 ));
            drawingContext.DrawGeometry(Brushes[State], Pens[State],
                DrawingVisualRouteBase.Triangles[VisualAsset.SelectedState.Selected]);
            drawingContext.Pop();
            drawingContext.Pop();
        }
        else
        {
            drawingContext.DrawEllipse(Brushes[State], Pens[State], maybeBoatPosition.Value,
                DrawingVisualRouteBase.NodeRadii[VisualAsset.SelectedState.Selected],
                DrawingVisualRouteBase.NodeRadii[VisualAsset.SelectedState.Selected]);
        }
    }
}
