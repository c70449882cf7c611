/*
 * Declares the callback raised with the visual asset that changed.
 */
using System.Windows;
using LorroZo.Core.Geo.Geometry;
using GalteZo.GeoPlotter.VisualAssetCollections;

namespace GalteZo.GeoPlotter
{   
    public delegate void VisualAssetChanged(VisualAsset sender);
}
