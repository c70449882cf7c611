/*
 * An asset that can take part in clustering: it has a geographic extent, raises property changes
 * and may belong to a parent asset.
 */
using System.Windows;
using System.Collections.Specialized;
using System.ComponentModel;

using LorroZo.Core.Geo.Geometry;
using SharpDX.Direct3D9;


namespace GalteZo.GeoPlotter.VisualAssetCollections
{
    public interface IClusterableAsset : IGeographicExtentProvider, INotifyPropertyChanged
    {
        bool Visible { get;}
        bool Selected { get; }
        /// <summary>
        /// This is settable, so assets can be regrouped under another parent.
        /// </summary>
        IClusterableAsset Parent { get; set; }
        double MetresPerPixel { get; }

        int AssetCount { get; }

    }

    /// <summary>
    /// These delegates report changes to a whole collection and to a single asset within it.
    /// </summary>
    public delegate void VisualAssetCollectionChanged(VisualAssetCollection sender, NotifyCollectionChangedEventArgs args);
    public delegate void VisualAssetCollectionAssetChanged(VisualAssetCollection sender, VisualAsset asset);
}
