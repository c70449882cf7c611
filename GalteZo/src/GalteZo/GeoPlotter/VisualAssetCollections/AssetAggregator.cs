/*
 * Builds a stack of waypoint cluster layers, one per scale in ClusterLayersMetresPerPixel, running
 * from finest to coarsest. Each layer is built from whatever is still top-level after the layers
 * before it: source assets and earlier clusters whose Parent is still null, since
 * AssetCluster.AddAsset sets Parent on anything it absorbs. The layers also feed a composite
 * extent, and ReCreateClusterLayers rebuilds them in place and raises a change on
 * AssetClusterLayers so views can regenerate.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GalteZo.Core;
using GalteZo.ViewModels;
using GalteZo.WeakEventListeners;
using LorroZo.Core.Geo.Geometry;
using LorroZo.Core.Geo.Operations;
using LorroZo.Core.Geo.Projections;

namespace GalteZo.GeoPlotter.VisualAssetCollections
{
    public class AssetAggregator : ObservableObject, IGeographicExtentProvider
    {
        private readonly double _distancePixels;
        private readonly CompositeGeographicExtent _extent;
        /// <summary>
        /// Scales in metres per pixel, in ascending order. The list is read whenever layers are
        /// built, so edits take effect only on the next construction or rebuild.
        /// </summary>
        public static List<double> ClusterLayersMetresPerPixel;

        static AssetAggregator()
        {
            ClusterLayersMetresPerPixel = new List<double>()
            {
                8, 16, 32, 64, 128, 256, 1024, 2048, 5000
            };

        }

        public GeographicExtent Extent => _extent?.Extent;
        public List<AssetClusterLayer> AssetClusterLayers { get;  }

        #region Events

        public event EventHandler<AssetSelectionChangedEventArgs> AssetSelectionChanged;
        #endregion
        public AssetAggregator(IEnumerable<IClusterableAsset> assets, double distancePixels)
        {
            _distancePixels = distancePixels;
            this.AssetClusterLayers = CreateAssetClusterLayers(assets, distancePixels);
            _extent = new CompositeGeographicExtent(AssetClusterLayers);
        }

        public List<AssetClusterLayer> CreateAssetClusterLayers(IEnumerable<IClusterableAsset> assets,
            double distancePixels)
        {
            var assetClusterLayers = new List<AssetClusterLayer>();
            
              foreach (var mpp in ClusterLayersMetresPerPixel)
              {
                  // Example: if the 8 m/px layer grouped waypoints A and B, both now have a
                  // Parent. The 16 m/px layer then sees waypoint C plus that cluster, not A and B.
                  var sourceAssets = new List<IClusterableAsset>(assets.Where(p => p.Parent == null));
                  foreach (var cluster in assetClusterLayers)
                  {
                      sourceAssets.AddRange(cluster.Clusters.Where(p => p.Parent == null));
                  }
                  assetClusterLayers.Add(new AssetClusterLayer(this, sourceAssets, mpp, distancePixels));
              }
            
            return assetClusterLayers;
        }

        public void ReCreateClusterLayers(IEnumerable<IClusterableAsset> assets)
        {
            foreach (var asset in assets)
                asset.Parent = null;

            // Clearing and refilling keeps the same list instance that _extent was built with,
            // rather than assigning a new list.
            this.AssetClusterLayers.Clear();
            this.AssetClusterLayers.AddRange(CreateAssetClusterLayers(assets, _distancePixels));
            _extent.ExtentProvidersChanged(null);
            this.NotifyPropertyChanged(nameof(AssetClusterLayers));
        }
    }
}
