/*
 * A layer of drawable components that notifies on change, reports a geographic extent and builds
 * its components on request.
 */
using System.ComponentModel;
using GalteZo.GeoPlotter.VisualAssetCollections;
using LorroZo.Core.Geo.Geometry;

namespace GalteZo.GeoPlotter
{
    public interface IVisualLayer: INotifyPropertyChanged, INotifyVisualComponents
    {
        int VisualComponentCount { get; }
        GeographicExtent Extent { get; }
        bool ExtentProvider { get; }

        /// <summary>
        /// Components are fetched by position, and VisualComponentCount gives how many there are.
        /// </summary>
        DrawingVisualComponent GetVisualComponent(int index);

        void GenerateVisualComponents();
    }

}
