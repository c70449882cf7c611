/*
 * Shows every cluster from every layer of an AssetAggregator as a visual asset. The list is
 * rebuilt whenever the aggregator reports that AssetClusterLayers changed, which
 * ReCreateClusterLayers does.
 */
using System.ComponentModel;
using GalteZo.ViewModels;
using GalteZo.WeakEventListeners;
using LorroZo.Core.Geo.Geometry;
using LorroZo.Core.Geo.Projections;

namespace GalteZo.GeoPlotter.VisualAssetCollections
{
    public class VisualAssetCollectionWaypointClusters : VisualAssetCollection
    {
        private readonly WeakEventListener<PropertyChangedEventArgs> _assetAggregatorPropertyChangedListener;

        public override GeographicExtent Extent
        {
            get
            {
                // No extent while waypoints are hidden; otherwise the aggregator's composite
                // extent over all layers is used.
                if (!ApplicationSettingsViewModel.Instance.ShowWaypoints)
                    return null;

                return AssetAggregator?.Extent;
            }
        }

        public AssetAggregator AssetAggregator { get; }

        public VisualAssetCollectionWaypointClusters(AssetAggregator assetAggregator)
        {
            this.AssetAggregator = assetAggregator;
            _assetAggregatorPropertyChangedListener = new WeakEventListener<PropertyChangedEventArgs>(AssetAggregatorOnPropertyChanged);
            // Registered for AssetClusterLayers only, and the handler checks the property name
            // again.
            PropertyChangedEventManager.AddListener(AssetAggregator, _assetAggregatorPropertyChangedListener, nameof(AssetAggregator.AssetClusterLayers));
            GenerateVisualAssets();
        }

        private void AssetAggregatorOnPropertyChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
        {
            if (propertyChangedEventArgs.PropertyName == nameof(AssetAggregator.AssetClusterLayers))
                GenerateVisualAssets();
        }

        /// <summary>
        /// This parameterless overload is separate from the base
        /// GenerateVisualAssets(IEnumerable&lt;VisualAsset&gt;).
        /// </summary>
        private void GenerateVisualAssets()
        {
            // Clears first so that a rebuild replaces the list rather than appending to it. Only
            // AssetCluster objects are added here; unclustered waypoints never are.
            this.ClearAssets();

            //Add VisualAssets for each cluster via the AssetAggregator
            foreach (var clusterLayer in this.AssetAggregator.AssetClusterLayers)
                foreach (var cluster in clusterLayer.Clusters)
                    this.AddAsset(cluster as VisualAsset);
        }
    }
}
