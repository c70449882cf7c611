using LorroZo.Core.Geo.Geometry;
using GalteZo.Core;
using GalteZo.ViewModels;
using GalteZo.WeakEventListeners;
using System;
using System.Collections.Specialized;
using System.ComponentModel;

namespace GalteZo.GeoPlotter.VisualAssetCollections
{
    /// <summary>
    /// maintain a collection of visual assets representing a set of routes
    /// </summary>
	public class VisualAssetCollectionRoutes : VisualAssetCollection
    {
        private readonly WeakEventListener<PropertyChangedEventArgs> _routeCollectionPropertyListener;
        private readonly WeakEventListener<ItemPropertyChangedEventArgs> _routeItemChangedListener;
        private readonly WeakEventListener<NotifyCollectionChangedEventArgs> _routesChangedListener;
		private readonly WeakEventListener<PropertyChangedEventArgs> _settingsViewModelPropertyListener;
		private readonly WeakEventListener<EventArgs> _routesClearedListener;

        /// <summary>
        /// geographic extent
        /// </summary>
		public override GeographicExtent Extent => ApplicationSettingsViewModel.Instance.ShowRoutes ? (ApplicationSettingsViewModel.Instance.ShowHiddenAssets ? RouteCollectionViewModel?.Extent : RouteCollectionViewModel?.VisibleExtent) : null;

        /// <summary>
        /// the route collection observed
        /// </summary>
        public RouteCollectionViewModel RouteCollectionViewModel { get; }

        /// <summary>
        /// create a visual asset collection containing visual assets of a given route collection
        /// </summary>
        /// <param name="routes"></param>
        public VisualAssetCollectionRoutes(RouteCollectionViewModel routes) : base()
        {
            RouteCollectionViewModel = routes;

            // Set before the listeners and assets are created so the owning layer sees this
            // collection as an extent provider when it is added.
            ExtentProvider = true;

            // the VisualAssetCollection is a class managing its own consistency w.r.t. Visual Assets to be handled
            _settingsViewModelPropertyListener = new WeakEventListener<PropertyChangedEventArgs>((sender, args) =>
            {
                // Both settings change what the extent and visibility of every route asset depend
                // on, so each asset is re-announced.
                if (args.PropertyName == nameof(ApplicationSettingsViewModel.ShowHiddenAssets) || (args.PropertyName == (nameof(ApplicationSettingsViewModel.ShowRoutes))))
                    foreach (var asset in VisualAssets)
                        OnVisualAssetChanged(asset);
            });
            // Weak listeners keep the long-lived settings singleton from holding this collection
            // alive; the listener fields keep the handlers themselves from being collected.
            PropertyChangedEventManager.AddListener(ApplicationSettingsViewModel.Instance, _settingsViewModelPropertyListener, string.Empty);

            // observe property changes of the route collection
            _routeCollectionPropertyListener = new WeakEventListener<PropertyChangedEventArgs>(OnRoutesCollectionPropertyChanged);
            PropertyChangedEventManager.AddListener(RouteCollectionViewModel, _routeCollectionPropertyListener, string.Empty);

            // observe route collection changes
			_routesClearedListener = new WeakEventListener<EventArgs>(OnAssetSourceCleared);
			// Cleared is listened to separately from CollectionChanged so a clear of the route
			// collection is handled by OnAssetSourceCleared.
			ObservableNotifiableCollectionClearedEventManager<RouteViewModel>.AddListener(RouteCollectionViewModel.Assets, _routesClearedListener);
			_routesChangedListener = new WeakEventListener<NotifyCollectionChangedEventArgs>(OnAssetSourceChanged);
            CollectionChangedEventManager.AddListener(RouteCollectionViewModel.Assets, _routesChangedListener);
            _routeItemChangedListener = new WeakEventListener<ItemPropertyChangedEventArgs>(OnAssetSourcePropertyChanged);
            ItemPropertyChangedEventManager<RouteViewModel>.AddListener(RouteCollectionViewModel.Assets, _routeItemChangedListener);

            // get visual assets from the routes in the route collection
            GenerateVisualAssets(RouteCollectionViewModel.Assets);
        }

        /// <summary>
        /// Routes property changed: "Extent" changed
        /// </summary>
        private void OnRoutesCollectionPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            // Only the collection's Extent change is forwarded; the override above also depends on
            // the settings flags, whose changes re-announce the assets instead.
            if (args.PropertyName == nameof(this.Extent))
                NotifyPropertyChanged(nameof(Extent));
        }
    }
}
