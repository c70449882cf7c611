/*
 * Exposes the two visual component change notifications as settable delegate properties.
 */
using GalteZo.GeoPlotter.VisualAssetCollections;
using LorroZo.Core.Geo.Geometry;


namespace GalteZo.GeoPlotter
{
    public interface INotifyVisualComponents
    {
        /// <summary>
        /// Because this is a property rather than an event, assigning it replaces any handler
        /// already stored.
        /// </summary>
        VisualComponentItemChangedEvent VisualComponentItemChangedEvent { get; set; }
        VisualComponentsChangedEvent VisualComponentsChangedEvent { get; set; }
    }
}
