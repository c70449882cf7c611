/*
 * Keeps the asset collection in step with one route being edited. On construction it adds the node
 * insert position, the route itself, its waypoints and its route points. It then listens to both
 * the route point and the waypoint collections. Single add, remove and replace notifications are
 * applied item by item, while a reset is answered by comparing the assets against the current
 * route points and waypoints. The extent reported is the route's own.
 */
using LorroZo.Core.Geo.Geometry;
using GalteZo.ViewModels;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;

namespace GalteZo.GeoPlotter.VisualAssetCollections
{
    /// <summary>
    /// asset collection of an EditingRouteViewModel
    /// </summary>
    class VisualAssetCollectionEditingRoute : VisualAssetCollection
    {
        /// <summary>
        /// The edited route. The reset handling keeps it and its node insert position in the
        /// collection even though neither is a route point or a waypoint.
        /// </summary>
        private readonly EditingRouteViewModel _route;

        public VisualAssetCollectionEditingRoute(EditingRouteViewModel route)
        {
            // Must be set before CreateAssets runs, because that method reads the route's members.
            this._route = route;

            // generate the assets
            CreateAssets();

            // react to changes
            route.RoutePoints.CollectionChanged += (sender, args) =>
            {
                switch (args.Action)
                {
                    case NotifyCollectionChangedAction.Add:
                    case NotifyCollectionChangedAction.Remove:
                    case NotifyCollectionChangedAction.Replace:
                        // Replace supplies both lists, so the new item is added and the old one
                        // removed in the same pass.
                        if (args.NewItems != null)
                            foreach (var object_item in args.NewItems)
                                AddAsset(object_item as RoutePointViewModel);

                        if (args.OldItems != null)
                            foreach (var object_item in args.OldItems)
                                RemoveAsset(object_item as RoutePointViewModel);
                        break;

                    case NotifyCollectionChangedAction.Reset:

                        // need to synchronize our own asset collection with the changed route points
                        foreach (var item in route.RoutePoints)
                            if (!VisualAssets.Contains(item))
                                AddAsset(item);

                        // Waypoints are compared as well, since on a reset the assets are matched
                        // against both sources, not only the one that raised the event.
                        foreach (var item in route.Waypoints)
                            if (!VisualAssets.Contains(item))
                                AddAsset(item);

                        // if our visual asset collection contains the items not present as route points / synthetic waypoints, remove them
                        var to_be_deleted = new List<VisualAsset>();
                        // Removals are gathered first and applied afterwards, so VisualAssets is
                        // not changed while it is being enumerated.
                        foreach (var va in VisualAssets)
                            if ((!route.RoutePoints.Contains(va) && !route.Waypoints.Contains(va))
                                && (!ReferenceEquals(va, this._route.NodeInsertPositionViewModel))
                                && !ReferenceEquals(va, this._route))
                                to_be_deleted.Add(va);

                        foreach (var item in to_be_deleted)
                            RemoveAsset(item);

                        break;

                    // A move changes only the order of points, not which assets exist, so nothing
                    // is done.
                    case NotifyCollectionChangedAction.Move:
                        break;

                    default:
                        // Any action outside the five handled ones throws.
                        throw new ArgumentOutOfRangeException();
                }
            };

            // Waypoints changed
            route.Waypoints.CollectionChanged += (sender, args) =>
            {
                // Waypoint changes skip the action switch: new items are added and old items
                // removed whenever those lists are present. This covers add, remove and replace
                // alike, and a notification without item lists changes nothing here.
                if (args.NewItems != null)
                foreach (var of_item in args.NewItems)
                    AddAsset(of_item as ExtantWaypointViewModel);

            if (args.OldItems != null)
                foreach (var of_item in args.OldItems)
                    RemoveAsset(of_item as ExtantWaypointViewModel);
            };
        }

        /// <summary>
        /// create the assets using the route
        /// </summary>
        private void CreateAssets()
        {
            // node insert position
            AddAsset(this._route.NodeInsertPositionViewModel);

            // the route
            AddAsset(this._route);

            // waypoints
            foreach (var waypoint in this._route.Waypoints)
                AddAsset(waypoint);

            // the points
            foreach (var route_point in this._route.RoutePoints)
                AddAsset(route_point);
        }

        /// <summary>
        /// extent
        /// </summary>
        public override GeographicExtent Extent => this._route.Extent;
    }
}
