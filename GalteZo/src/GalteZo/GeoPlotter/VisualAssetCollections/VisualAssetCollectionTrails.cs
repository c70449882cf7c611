/*
 * Mirrors the trail collection's TrailViewModel items into map visual assets and keeps the layer's
 * extent in step with the display settings. The constructor registers weak listeners for setting
 * changes, trail-collection property changes, source clearing, add/remove/reset and item property
 * changes. It then builds the initial assets. Setting toggles re-announce every asset as changed
 * so the map can redraw them.
 */
using System;
using System.Collections.Specialized;
using System.ComponentModel;
using GalteZo.Core;
using GalteZo.GeoPlotter.VisualAssetCollections;
using GalteZo.ViewModels;
using GalteZo.WeakEventListeners;
using LorroZo.Core.Geo.Geometry;
using LorroZo.Core.Geo.Projections;

namespace GalteZo.GeoPlotter.VisualAssetCollections
{
    public class VisualAssetCollectionTrails : VisualAssetCollection
    {
        private readonly WeakEventListener<PropertyChangedEventArgs> _trailCollectionPropertyListener;
        private readonly WeakEventListener<ItemPropertyChangedEventArgs> _trailItemChangedListener;
        private readonly WeakEventListener<NotifyCollectionChangedEventArgs> _trailsChangedListener;
        private readonly WeakEventListener<EventArgs> _trailsClearedListener;
        private readonly WeakEventListener<PropertyChangedEventArgs> _settingsViewModelPropertyListener;


        public override GeographicExtent Extent
        {
            get
            {
                // With trails off, the layer gives no extent. With hidden assets not shown, only
                // the visible trails' extent counts; otherwise the full extent is used.
                if (!ApplicationSettingsViewModel.Instance.ShowTrails)
                    return null;

                if (!ApplicationSettingsViewModel.Instance.ShowHiddenAssets)
                    return TrailCollectionViewModel?.VisibleExtent;

                return TrailCollectionViewModel?.Extent;
            }
        }

        public TrailCollectionViewModel TrailCollectionViewModel { get; }

        public VisualAssetCollectionTrails(TrailCollectionViewModel trails)
        {
            this.TrailCollectionViewModel = trails;
            ExtentProvider = true;

            // Each listener is kept in a field, so this collection holds a reference to it for its
            // own lifetime.
            _settingsViewModelPropertyListener = new WeakEventListener<PropertyChangedEventArgs>((sender, args) =>
            {
                if (args.PropertyName == nameof(ApplicationSettingsViewModel.Instance.ShowHiddenAssets)
                    || args.PropertyName == nameof(ApplicationSettingsViewModel.Instance.ShowTrails))
                {
                    // Assets are not rebuilt here; each one is only re-announced through
                    // VisualAssetCollectionAssetChanged so its drawing can react to the setting.
                    foreach (var asset in this.VisualAssets) this.OnVisualAssetChanged(asset);
                }
            });
            PropertyChangedEventManager.AddListener(ApplicationSettingsViewModel.Instance, _settingsViewModelPropertyListener, string.Empty);

            _trailCollectionPropertyListener = new WeakEventListener<PropertyChangedEventArgs>(OnTrailsCollectionPropertyChanged);
            PropertyChangedEventManager.AddListener(TrailCollectionViewModel, _trailCollectionPropertyListener, string.Empty);

            _trailsClearedListener = new WeakEventListener<EventArgs>(OnAssetSourceCleared);
            ObservableNotifiableCollectionClearedEventManager<TrailViewModel>.AddListener(TrailCollectionViewModel.Assets, _trailsClearedListener);

            _trailsChangedListener = new WeakEventListener<NotifyCollectionChangedEventArgs>(OnAssetSourceChanged);
            CollectionChangedEventManager.AddListener(TrailCollectionViewModel.Assets, _trailsChangedListener);

            _trailItemChangedListener = new WeakEventListener<ItemPropertyChangedEventArgs>(OnAssetSourcePropertyChanged);
            ItemPropertyChangedEventManager<TrailViewModel>.AddListener(TrailCollectionViewModel.Assets, _trailItemChangedListener);
            // Runs after all listeners are registered, so source changes from this point on reach
            // the handlers.
            GenerateVisualAssets(TrailCollectionViewModel.Assets);
        }

        private void OnTrailsCollectionPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            // Only the trail collection's Extent change is relayed; its other properties are
            // ignored.
            if (args.PropertyName == nameof(Extent))
                this.NotifyPropertyChanged(nameof(Extent));
        }
    }
}
