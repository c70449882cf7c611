/*
 * Wraps one Route model for display and editing, keeping RoutePoints in the same order as the
 * model's Waypoints list. Each structural or positional change goes through RouteUpdated. It
 * rebuilds the simplified line used for area selection, recomputes each point's bearings and
 * distances, refreshes the bound totals and the model's extent, then asks for a redraw. Route
 * point view models reuse the waypoint view models held by the workspace's waypoint collection, so
 * a waypoint edited anywhere is reflected in the route.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using LorroZo.Core.Geo.Geometry;
using LorroZo.Core.Geo.Operations;
using LorroZo.Models.GPSAssets;
using LorroZo.Models.GPSAssets.Routes;
using LorroZo.Models.GPSAssets.Waypoints;
using GalteZo.Core;
using GalteZo.GeoPlotter;
using GalteZo.ViewModels.Commands;
using GalteZo.WeakEventListeners;

namespace GalteZo.ViewModels;

public class RouteViewModel : VisualAsset, IContextMenuItemProvider, IGpsAssetViewModel
{
    private readonly Route _route;
    /// <summary>
    /// A reduced copy of the route's line, used only for hit-testing in MultiSelect; it is null
    /// until RouteUpdated first runs.
    /// </summary>
    private PolyLine _simplifiedPolyLine;
    protected readonly WeakEventListener<NotifyCollectionChangedEventArgs> _waypointCollectionChangedListener;
    private bool _isEditing;
    public Route Model => _route;
    GPSAsset IGpsAssetViewModel.Model => Model;

    public override GeographicExtent Extent => _route?.Extent;

    public string Name
    {
        get => _route.Name;
        set
        {
            _route.Name = value;
            NotifyPropertyChanged(nameof(Name));
        }
    }

    public bool ListBoxVisible
    {
        get => Visible;
        set
        {
            // When this route is part of the selection shown in the toolbar, the change goes
            // through the toolbar so every selected route changes together. Otherwise one undoable
            // command changes only this route.
            if (WorkspaceViewModel.Instance.RouteCollectionViewModel.RoutesToolBarEditControlViewModel != null && WorkspaceViewModel.Instance.RouteCollectionViewModel.SelectedAssets.Contains(this))
            {
                WorkspaceViewModel.Instance.RouteCollectionViewModel.RoutesToolBarEditControlViewModel.Visible = value;
            }
            else
            {
                UndoManager.Instance.ExecuteCommand(new UpdateRoutesVisibilityCommand(WorkspaceViewModel.Instance.RouteCollectionViewModel, new List<Route> { Model }, value));
            }
        }
    }

    public bool Visible
    {
        get => _route.Visible;
        // Writes the model directly without an undo entry; ListBoxVisible is the undoable path and
        // reads this value back.
        set
        {
            _route.Visible = value;
            NotifyPropertyChanged(nameof(Visible));
            NotifyPropertyChanged(nameof(ListBoxVisible));
        }
    }

    public int NumWaypoints => RoutePoints.Count;

    public double RouteDistance => DistanceCalculations.DistanceForPath(_route.Waypoints);

    public ObservableNotifiableCollection<RoutePointViewModel> RoutePoints { get; }

    public RouteViewModel(Route route)
    {
        _route = route;

        RoutePoints = new ObservableNotifiableCollection<RoutePointViewModel>();

        PopulateWaypointViewModelList();
        // A moved point changes the line, the legs and the extent, so it needs the full recompute,
        // while any other item change only needs a redraw.
        RoutePoints.ItemPropertyChanged += (sender, args) =>
        {
            if (args.PropertyName is nameof(RoutePointViewModel.Latitude) or nameof(RoutePointViewModel.Longitude))
            {
                RouteUpdated();
            }
            else
            {
                VisualAssetChanged?.Invoke(this);
            }
        };
    }

    private void RouteUpdated()
    {
        UpdateSimplifiedPolyLine();
        this.UpdateBearingsAndDistances();
        NotifyPropertyChanged(nameof(RoutePoints));
        NotifyPropertyChanged(nameof(RouteDistance));
        NotifyPropertyChanged(nameof(NumWaypoints));
        _route.UpdateExtent();
        VisualAssetChanged?.Invoke(this);
    }

    public void ReverseRoute()
    {
        // Both lists are reversed so their indexes stay paired. ToList takes the reversed order
        // before Clear, because a lazy Reverse would be read only after the collection is emptied
        // and would add nothing back.
        Model.Waypoints.Reverse();
        var reversed = RoutePoints.Reverse().ToList();
        RoutePoints.Clear();
        foreach (var p in reversed)
        {
            RoutePoints.Add(p);
        }

        RouteUpdated();
    }

    public void RemoveRoutePoint(RoutePointViewModel routePoint)
    {
        // remove waypoint from route
        _route.Waypoints.RemoveAll(p => p.GUID == routePoint.WaypointViewModel.Model.GUID);

        RoutePoints.Remove(routePoint);
    }

    public void RemoveRoutePoint(Waypoint waypoint)
    {
        // remove waypoint from route
        _route.Waypoints.RemoveAll(p => p.GUID == waypoint.GUID);

        // remove view model
        var vm = RoutePoints.FirstOrDefault(p => p.WaypointViewModel.Model.GUID == waypoint.GUID);
        if (vm != null)
        {
            RoutePoints.Remove(vm);
        }

        RouteUpdated();
    }

    /// <summary>
    /// The index is a position in both lists and must be between 0 and the point count; List.Insert
    /// throws outside that range before the view model is built.
    /// </summary>
    public void AddRoutePoint(Waypoint waypoint, int index)
    {
        _route.Waypoints.Insert(index, waypoint);
        RoutePoints.Insert(index, CreateRoutePointViewModel(waypoint));

        RouteUpdated();
    }

    /// <summary>
    /// Matches by GUID and returns the first occurrence, or -1 when the waypoint is not on this
    /// route.
    /// </summary>
    public int IndexOfWaypoint(Waypoint waypoint)
    {
        var vm = RoutePoints.FirstOrDefault(p => p.WaypointViewModel.Model.GUID == waypoint.GUID);
        if (vm != null)
        {
            return RoutePoints.IndexOf(vm);
        }

        return -1;
    }

    private void UpdateSimplifiedPolyLine()
    {
        _simplifiedPolyLine = PolyLineSimplification.SimplifyPolyLine(new PolyLine(RoutePoints.Select(p => new Point(p.Latitude, p.Longitude))), 5);
    }

    public void UpdateBearingsAndDistances()
    {
        UpdateBearingsAndDistances(RoutePoints.ToList());
    }

    /// <summary>
    /// For points A, B, C: A gets the bearing and distance of A to B as next and -1 as previous.
    /// B's previous values copy A's next values, so they describe the A to B leg, not B back to A.
    /// C gets -1 as next. A single point gets -1 on all four, and an empty list changes nothing.
    /// </summary>
    public static void UpdateBearingsAndDistances(List<RoutePointViewModel> routePoints)
    {
        /* Calculate distances and bearings between points */
        for (var i = 0; i < routePoints.Count; i++)
        {
            if (i == routePoints.Count - 1)
            {
                routePoints[i].BearingNextPoint = -1d;
                routePoints[i].DistanceNextPointMetres = -1d;
            }
            else
            {
                routePoints[i].BearingNextPoint = DistanceCalculations.bearing_point_to_point_degrees(routePoints[i].Latitude, routePoints[i].Longitude, routePoints[i + 1].Latitude, routePoints[i + 1].Longitude);
                routePoints[i].DistanceNextPointMetres = DistanceCalculations.DistancePointToPointMetres(routePoints[i], routePoints[i + 1]);
            }

            if (i > 0)
            {
                routePoints[i].DistanceFromPreviousPointMetres = routePoints[i - 1].DistanceNextPointMetres;
                routePoints[i].BearingFromPreviousPoint = routePoints[i - 1].BearingNextPoint;
            }
            else
            {
                routePoints[i].DistanceFromPreviousPointMetres = -1d;
                routePoints[i].BearingFromPreviousPoint = -1d;
            }
        }
    }

    /// <summary>
    /// Throws rather than returning null when the waypoint has no view model in the workspace
    /// collection, so every route point shares a workspace waypoint view model.
    /// </summary>
    private RoutePointViewModel CreateRoutePointViewModel(Waypoint waypoint)
    {
        var vm = WorkspaceViewModel.Instance.WaypointCollectionViewModel.Assets.FirstOrDefault(p => p.Model.GUID == waypoint.GUID);
        if (vm != null)
        {
            return new RoutePointViewModel(vm);
        }

        throw new Exception("Route point not found in global waypoint collection");
    }

    private void PopulateWaypointViewModelList()
    {
        foreach (var waypoint in _route.Waypoints)
        {
            var vm = CreateRoutePointViewModel(waypoint);
            if (vm != null)
            {
                RoutePoints.Add(vm);
            }
        }

        RouteUpdated();
    }

    public IEnumerable<object> ProvideMenuItems(Point mouse_position)
    {
        return Enumerable.Empty<object>();
    }

    public override bool MultiSelect(Polygon polygon)
    {
        // Hidden routes can be selected only when hidden assets are shown. No route can be
        // selected while routes are switched off or before a simplified line exists.
        if (Model.IsVisible || ApplicationSettingsViewModel.Instance.ShowHiddenAssets)
        {
            if (ApplicationSettingsViewModel.Instance.ShowRoutes && _simplifiedPolyLine != null && polygon != null)
            {
                return PolyLineIntersection.PolyLineIntersectsPolygon(_simplifiedPolyLine, polygon);
            }
        }

        return false;
    }

    public bool IsEditing
    {
        get => _isEditing;
        // Runs even when the value is unchanged. Hiding applies to every workspace waypoint that
        // is not route-point-only, not just the waypoints on this route.
        set
        {
            _isEditing = value;
            NotifyPropertyChanged(nameof(IsEditing));
            HideLinkedWaypointsDuringEditing(value);
            VisualAssetChanged?.Invoke(this);
        }
    }

    private void HideLinkedWaypointsDuringEditing(bool hide)
    {
        foreach (var w in WorkspaceViewModel.Instance.WaypointCollectionViewModel.Assets.Where(p => !p.IsRoutePointOnly))
        {
            w.HideDuringRouteEditing = hide;
        }
    }

    public override void Edit()
    {
        WorkspaceViewModel.Instance.RouteCollectionViewModel.EditRoute(this, false);
    }
}
