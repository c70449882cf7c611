/*
 * Groups one layer's source items into clusters at a single scale. Two items join when one's
 * centre lies inside a box reaching metresPerPixel × distancePixels metres around the other's
 * centre. Only items that find a neighbour end up in a cluster. Clusters lists just the new
 * AssetCluster objects, and the aggregator passes leftover items on to the next layer.
 */
using System.Collections.Generic;
using System.Linq;
using LorroZo.Core.Geo.Geometry;
using LorroZo.Core.Geo.Operations;
using LorroZo.Core.Geo.Projections;

namespace GalteZo.GeoPlotter.VisualAssetCollections
{
    public class AssetClusterLayer : IGeographicExtentProvider
    {
        public List<IClusterableAsset> Clusters => _clusters;
        public GeographicExtent Extent => _extent?.Extent;
        private readonly List<IClusterableAsset> _clusters;
        private readonly double _metresPerPixel;
        private readonly double _distancePixels;
        private readonly AssetAggregator _aggregator;
        private readonly CompositeGeographicExtent _extent;

        public AssetClusterLayer(AssetAggregator aggregator, IEnumerable<IClusterableAsset> sourceAssets, double metresPerPixel, double distancePixels)
        {
            _aggregator = aggregator;
            _clusters = new List<IClusterableAsset>();
            _metresPerPixel = metresPerPixel;
            _distancePixels = distancePixels;
            CreateClusterLayer(sourceAssets);
            // Built after clustering, so it covers the finished _clusters list.
            _extent = new CompositeGeographicExtent(_clusters);
        }

        private void CreateClusterLayer(IEnumerable<IClusterableAsset> sourceAssets)
        {
            var assetClusterDictionary = new Dictionary<IClusterableAsset, AssetCluster>();

            foreach (var mainAsset in sourceAssets)
            {
                // Example: 64 m/px with a 40 px threshold gives 2560 m to each side, a box about
                // 5.1 km across.
                var distance = _metresPerPixel * _distancePixels;
                var searchExtent = new GeographicExtent(
                    DistanceCalculations.longitude_at_distance_from_origin_metres(mainAsset.Extent.Center, -distance),
                    DistanceCalculations.latitude_at_distance_from_origin_metres(mainAsset.Extent.Center, distance),
                    DistanceCalculations.longitude_at_distance_from_origin_metres(mainAsset.Extent.Center, distance), 
                    DistanceCalculations.latitude_at_distance_from_origin_metres(mainAsset.Extent.Center, -distance));

                // Every ordered pair is compared, so cost grows with the square of the source
                // count and the result depends on source order.
                foreach (var childAsset in sourceAssets)
                {
                    if (mainAsset != childAsset && searchExtent.Contains(childAsset.Extent.Center))
                    {
                        // When both items already have a cluster, nothing changes, even if they
                        // are in different clusters; those clusters stay separate.
                        if (!assetClusterDictionary.ContainsKey(childAsset) ||
                            !assetClusterDictionary.ContainsKey(mainAsset))
                        {
                            // If only one side has a cluster, the other joins it and is mapped to
                            // it. Clusters therefore grow by chaining neighbours of neighbours.
                            if (assetClusterDictionary.ContainsKey(mainAsset))
                            {
                                assetClusterDictionary[mainAsset].AddAsset(childAsset);
                                assetClusterDictionary[childAsset] = assetClusterDictionary[mainAsset];
                            }
                            else if (assetClusterDictionary.ContainsKey(childAsset))
                            {
                                assetClusterDictionary[childAsset].AddAsset(mainAsset);
                                assetClusterDictionary[mainAsset] = assetClusterDictionary[childAsset];
                            }
                            else
                            {
                                // AddAsset sets Parent on both items, which removes them from the
                                // next layer's sources.
                                var cluster = new AssetCluster(_aggregator, _metresPerPixel);
                                cluster.AddAsset(mainAsset);
                                cluster.AddAsset(childAsset);
                                assetClusterDictionary[mainAsset] = cluster;
                                assetClusterDictionary[childAsset] = cluster;
                                _clusters.Add(cluster);
                            }
                        }
                    }
                }
            }
        }
    }
}
