/*
 * Base for map layers that hold a list of VisualAsset objects and relay their changes to two
 * delegate properties. AddAsset and RemoveAsset keep the list and the per-asset event
 * subscriptions in step. The OnAssetSource handlers let a subclass mirror a source collection into
 * the list: adds, removes, resets, clears and item changes. Subclasses supply Extent and choose
 * which source events to wire up.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using GalteZo.Core;
using GalteZo.GeoPlotter.VisualAssetCollections;
using GalteZo.WeakEventListeners;
using LorroZo.Core.Geo.Geometry;
using LorroZo.Core.Geo.Projections;


namespace GalteZo.GeoPlotter.VisualAssetCollections
{
    public abstract class VisualAssetCollection : ObservableObject, IGeographicExtentProvider
    {
        #region Private Members

        private ObservableCollection<VisualAsset> _visualAssets;

        private readonly WeakEventListener<ItemPropertyChangedEventArgs> _assetSourceItemChangedListener;
        private readonly WeakEventListener<NotifyCollectionChangedEventArgs> _assetSourceChangedListener;
        private readonly WeakEventListener<EventArgs> _assetSourceClearedListener;
        #endregion

        #region Public Properties
        public abstract GeographicExtent Extent { get; }
        #endregion

        #region Properties

        /// <summary>
        /// Created on first access, so the constructor's subscription always has a collection to
        /// attach to.
        /// </summary>
        public ObservableCollection<VisualAsset> VisualAssets => _visualAssets ?? (_visualAssets = new ObservableCollection<VisualAsset>());
        public bool ExtentProvider { get; set; } = true;
        #endregion

        #region Constructor

        protected VisualAssetCollection()
        {
            VisualAssets.CollectionChanged += OnVisualAssetsCollectionChanged;
        }

        #endregion

        #region Event

        /// <summary>
        /// These are plain settable properties, so assigning one replaces any handler already set.
        /// </summary>
        public VisualAssetCollectionChanged VisualAssetCollectionChanged { get; set; }
        public VisualAssetCollectionAssetChanged VisualAssetCollectionAssetChanged { get; set; }
        #endregion

        #region Protected Methods

        protected virtual void OnVisualAssetsCollectionChanged(object sender, NotifyCollectionChangedEventArgs args)
        {
            // Forwards every add, remove or reset of VisualAssets, including those caused by
            // ClearAssets.
            this.VisualAssetCollectionChanged?.Invoke(this, args);
        }

        protected virtual void OnVisualAssetsItemPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            this.VisualAssetCollectionAssetChanged?.Invoke(this, sender as VisualAsset);
        }

        protected virtual void AddAsset(VisualAsset asset)
        {
            asset.VisualAssetChanged += OnVisualAssetChanged;
            asset.PropertyChanged += OnVisualAssetsItemPropertyChanged;
            VisualAssets.Add(asset);
        }

        protected virtual void RemoveAsset(VisualAsset asset)
        {
            asset.VisualAssetChanged -= OnVisualAssetChanged;
            asset.PropertyChanged -= OnVisualAssetsItemPropertyChanged;
            VisualAssets.Remove(asset);
        }

        protected virtual void ClearAssets()
        {
            // Iterates over a copy because RemoveAsset changes VisualAssets during the loop.
            foreach (var asset in new List<VisualAsset>(VisualAssets)) RemoveAsset(asset);
        }

        protected virtual void OnVisualAssetChanged(VisualAsset asset)
        {
            // Relays an asset's own VisualAssetChanged. Subclasses also call it on every asset to
            // force a redraw after a settings change.
            this.VisualAssetCollectionAssetChanged?.Invoke(this, asset);
        }

        protected virtual void GenerateVisualAssets(IEnumerable<VisualAsset> assetSource)
        {
            foreach (var asset in assetSource) AddAsset(asset);
        }

        protected virtual void OnAssetSourceCleared(object sender, EventArgs args)
        {
            ClearAssets();
        }

        /// <summary>
        /// A Reset rebuilds the list from the sender, which is expected to be an enumerable of
        /// VisualAsset. Any OldItems and NewItems in the same notification are still applied
        /// afterwards.
        /// </summary>
        protected virtual void OnAssetSourceChanged(object sender, NotifyCollectionChangedEventArgs args)
        {
            if (args.Action == NotifyCollectionChangedAction.Reset)
            {
                ClearAssets();
                GenerateVisualAssets(sender as IEnumerable<VisualAsset>);
            }

            if (args.OldItems != null)
                foreach (var asset in args.OldItems)
                {
                    // Matches by reference, so only the exact instance added earlier is removed;
                    // items that were never added are skipped.
                    var va = VisualAssets.FirstOrDefault(a => a == asset);
                    if (va != null)
                        RemoveAsset(va);
                }
            if (args.NewItems != null)
                foreach (var asset in args.NewItems)
                    AddAsset(asset as VisualAsset);

            // Raised after every source change, whatever the action, so bindings to Extent
            // recompute.
            this.NotifyPropertyChanged(nameof(Extent));
        }

        protected virtual void OnAssetSourcePropertyChanged(object sender, ItemPropertyChangedEventArgs args)
        {

            // Changes from items that are not in VisualAssets are dropped.
            var asset = VisualAssets.FirstOrDefault(a => a == sender);

            if (asset != null)
                this.VisualAssetCollectionAssetChanged?.Invoke(this, asset);
        }
        #endregion
    }
}
