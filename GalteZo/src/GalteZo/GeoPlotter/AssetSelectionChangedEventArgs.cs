/*
 * Carries a selection change from an items holder: who raised it, the newly selected assets, and
 * the asset type they replace.
 */
using System;
using System.Collections.Generic;

namespace GalteZo.GeoPlotter
{
    public class AssetSelectionChangedEventArgs : EventArgs
    {
        public object Originator { get; set; }
        public IEnumerable<VisualAsset> SelectedItems { get; set; }

        public Type AssetType { get; set; }
    }
}
