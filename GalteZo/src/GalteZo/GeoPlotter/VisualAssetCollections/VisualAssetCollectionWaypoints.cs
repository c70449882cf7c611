/*
 * Mirrors the waypoint collection's WaypointViewModel items into map visual assets. The
 * constructor registers weak listeners for display settings, source clearing, add/remove/reset and
 * item property changes. It then builds the initial assets. Extent follows the waypoint and
 * hidden-asset settings.
 */
using System;
using System.Collections.Specialized;
using System.ComponentModel;
using GalteZo.Core;
using GalteZo.GeoPlotter.VisualAssetCollections;
using GalteZo.ViewModels;
using GalteZo.WeakEventListeners;
using LorroZo.Core.Geo.Geometry;
using LorroZo.Core.Geo.Projections;


namespace GalteZo.GeoPlotter.VisualAssetCollections
{
    internal sealed class VisualAssetCollectionWaypoints : VisualAssetCollection
    {
        private readonly WeakEventListener<ItemPropertyChangedEventArgs> _waypointItemChangedListener;
        private readonly WeakEventListener<NotifyCollectionChangedEventArgs> _waypointsChangedListener;
        private readonly WeakEventListener<EventArgs> _waypointsClearedListener;
        private readonly WeakEventListener<PropertyChangedEventArgs> _settingsViewModelPropertyListener;


        public VisualAssetCollectionWaypoints(WaypointCollectionViewModel waypoints)
        {
            this.WaypointViewModel = waypoints;

            // The listeners are held in fields, so this collection keeps them referenced for its
            // own lifetime.
            _settingsViewModelPropertyListener = new WeakEventListener<PropertyChangedEventArgs>((sender, args) =>
            {
                // Toggling hidden assets, clustering or waypoint display re-announces every asset
                // as changed so each can redraw. The asset list itself stays the same.
                if (args.PropertyName == nameof(ApplicationSettingsViewModel.Instance.ShowHiddenAssets) || args.PropertyName == nameof(ApplicationSettingsViewModel.Instance.UseWaypointClustering) ||
                    args.PropertyName == nameof(ApplicationSettingsViewModel.Instance.ShowWaypoints))
                {
                    foreach (var asset in this.VisualAssets) this.OnVisualAssetChanged(asset);
                }
            });
            PropertyChangedEventManager.AddListener(ApplicationSettingsViewModel.Instance, _settingsViewModelPropertyListener, string.Empty);


            _waypointsClearedListener = new WeakEventListener<EventArgs>(OnAssetSourceCleared);
            ObservableNotifiableCollectionClearedEventManager<WaypointViewModel>.AddListener(this.WaypointViewModel.Assets, _waypointsClearedListener);

            _waypointsChangedListener = new WeakEventListener<NotifyCollectionChangedEventArgs>(OnAssetSourceChanged);
            CollectionChangedEventManager.AddListener(this.WaypointViewModel.Assets, _waypointsChangedListener);

            _waypointItemChangedListener = new WeakEventListener<ItemPropertyChangedEventArgs>(OnAssetSourcePropertyChanged);
            ItemPropertyChangedEventManager<WaypointViewModel>.AddListener(this.WaypointViewModel.Assets, _waypointItemChangedListener);
            // Called last, after every listener is in place.
            GenerateVisualAssets(this.WaypointViewModel.Assets);
        }

        /// <summary>
        /// The source collection; its Assets list is the one mirrored into VisualAssets.
        /// </summary>
        public WaypointCollectionViewModel WaypointViewModel { get; private set; }

        public override GeographicExtent Extent
        {
            get
            {
                // With waypoints off, the layer gives no extent. With hidden assets off, only
                // visible waypoints count; otherwise all waypoints do.
                if (!ApplicationSettingsViewModel.Instance.ShowWaypoints)
                    return null;

                if (!ApplicationSettingsViewModel.Instance.ShowHiddenAssets)
                    return WaypointViewModel?.VisibleExtent;

                return WaypointViewModel?.Extent;
            }
        }
    }
}
