/*
 * Presents a fixed set of visual assets as selectable items of type ExtantWaypointViewModel;
 * SetSelectedItems does nothing, and this class never raises AssetSelectionChanged.
 */
using System;
using System.Collections.Generic;
using GalteZo.GeoPlotter;

namespace GalteZo.ViewModels
{
    public class ExtantWaypointSelectableItemsHolder : ISelectableItemsHolder
    {
        public ExtantWaypointSelectableItemsHolder(IEnumerable<VisualAsset> assets)
        {
            SelectableItems = assets;
        }

        public event EventHandler<AssetSelectionChangedEventArgs> AssetSelectionChanged;

        public void SetSelectedItems(object sender, IEnumerable<VisualAsset> items) { }

        public IEnumerable<VisualAsset> SelectableItems { get; }

        public Type SelectableItemType => typeof(ExtantWaypointViewModel);
    }
}
