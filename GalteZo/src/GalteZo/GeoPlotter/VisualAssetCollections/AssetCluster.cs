/*
 * Represents a group of nearby assets at one map scale, and the group can itself be a member of a
 * coarser cluster. AddAsset links a child by setting its Parent, widening the composite extent and
 * subscribing to the child's property changes. AssetCount is the sum of the visible children's
 * counts. It is recomputed when a child's visibility or count changes, or when display settings
 * change. Because a child cluster raises AssetCount when it recounts, a change at a waypoint
 * propagates up through every enclosing cluster.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using GalteZo.Core;
using GalteZo.ViewModels;
using GalteZo.WeakEventListeners;
using LorroZo.Core.Geo.Geometry;
using LorroZo.Core.Geo.Projections;

namespace GalteZo.GeoPlotter.VisualAssetCollections
{
    public class AssetCluster : VisualAsset, IClusterableAsset
    {
        private readonly WeakEventListener<PropertyChangedEventArgs> _childrenPropertyEventListener;
        private readonly WeakEventListener<PropertyChangedEventArgs> _settingsPropertyEventListener;
        private readonly CompositeGeographicExtent _assetsExtent;
        private readonly AssetAggregator _aggregator;

        public override GeographicExtent Extent => _assetsExtent?.Extent;

        public List<IClusterableAsset> Assets { get; }
        public double MetresPerPixel { get; }

        public void AddAsset(IClusterableAsset asset)
        {
            // Duplicates are ignored, so each child is counted and subscribed to only once.
            if (!this.Assets.Contains(asset))
            {
                this.Assets.Add(asset);
                asset.Parent = this;
                _assetsExtent.ExtentProviderAdded(asset);

                // Hidden children add nothing here, and CountAssets applies the same rule when it
                // recounts.
                if(asset.Visible)
                    this.AssetCount += asset.AssetCount;

                PropertyChangedEventManager.AddListener(asset, _childrenPropertyEventListener, string.Empty);
                this.NotifyPropertyChanged(nameof(Extent));
                this.NotifyPropertyChanged(nameof(AssetCount));
            }
        }

        /// <summary>
        /// Clusters are always visible, so a parent cluster always includes this cluster's count.
        /// </summary>
        public bool Visible { get; } = true;

        public AssetCluster(AssetAggregator aggregator, double metresPerPixel)
        {
            _aggregator = aggregator;
            this.MetresPerPixel = metresPerPixel;
            this.Assets = new List<IClusterableAsset>();
            // The extent is built over the same Assets list that AddAsset fills, and
            // ExtentProviderAdded reports each addition to it.
            _assetsExtent = new CompositeGeographicExtent(this.Assets);

            _settingsPropertyEventListener = new WeakEventListener<PropertyChangedEventArgs>(ApplicationSettingsPropertyChangedListener);
            PropertyChangedEventManager.AddListener(ApplicationSettingsViewModel.Instance, _settingsPropertyEventListener, string.Empty);

            _childrenPropertyEventListener = new WeakEventListener<PropertyChangedEventArgs>(OnChildPropertyChanged);
        }

        private void ApplicationSettingsPropertyChangedListener(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(ApplicationSettingsViewModel.Instance.ShowHiddenAssets)
                || e.PropertyName == nameof(ApplicationSettingsViewModel.Instance.ShowWaypoints))
                this.CountAssets();
        }

        private void OnChildPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(Visible) || e.PropertyName == nameof(AssetCount) ||
                e.PropertyName == "IsRoutePointOnly")
                this.CountAssets();
        }

        private void CountAssets()
        {
            // Example: children counting 1 (visible), 1 (hidden) and 4 (a cluster) give an
            // AssetCount of 5.
            this.AssetCount = Assets.Where(p => p.Visible).Sum(child => child.AssetCount);
            this.NotifyPropertyChanged(nameof(AssetCount));
            VisualAssetChanged?.Invoke(this);
        }

        public int AssetCount { get; private set; }
        public bool Selected { get; }
        public IClusterableAsset Parent { get; set; }

        /// <summary>
        /// Walks the tree depth first, listing each child cluster before its own descendants. The
        /// cluster itself is not included.
        /// </summary>
        public IEnumerable<AssetCluster> ChildClusters()
        {
            var children = new List<AssetCluster>();
            foreach (var asset in Assets)
            {
                if (asset is AssetCluster)
                {
                    children.Add(asset as AssetCluster);
                    children.AddRange((asset as AssetCluster).ChildClusters());
                }
            }
            return children;
        }

        /// <summary>
        /// Collects waypoints at any depth. Any child that is not a WaypointViewModel is treated as
        /// an AssetCluster and searched in turn.
        /// </summary>
        public IEnumerable<WaypointViewModel> LeafAssets()
        {
            var children = new List<WaypointViewModel>();
            foreach (var asset in Assets)
            {
                if (asset is WaypointViewModel)
                {
                    children.Add(asset as WaypointViewModel);
                }
                else
                {
                    children.AddRange((asset as AssetCluster).LeafAssets());
                }
            }
            return children;

        }

        public override bool Select(bool selected, bool multipleSelections)
        {
            return base.Select(selected, multipleSelections);
        }
    }
}
