using System;
using System.Collections.Generic;
using GalteZo.GeoPlotter;

namespace GalteZo.ViewModels
{
    /// <summary>
    /// A source of assets that the map's SelectionManager can select.
    /// </summary>
    public interface ISelectableItemsHolder
    {
        event EventHandler<AssetSelectionChangedEventArgs> AssetSelectionChanged;

        void SetSelectedItems(object sender, IEnumerable<VisualAsset> items);

        IEnumerable<VisualAsset> SelectableItems { get; }

        Type SelectableItemType { get; }
    }
}
