using LorroZo.Core.Geo.Geometry;
using GalteZo.Core;
using GalteZo.GeoPlotter.DrawingVisuals;
using GalteZo.GeoPlotter.VisualAssetCollections;
using GalteZo.ViewModels;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows.Media;

namespace GalteZo.GeoPlotter.VisualLayers
{
    /// <summary>
    /// base class for a visual layer containing VisualAssets
    /// </summary>
	public class VisualLayerVisualAssets : ObservableObject, IVisualLayer, INotifyPropertyChanged, INotifyVisualComponents
    {
        /// <summary>
        /// Selected or hovered visuals are moved to their collection's z-order plus this offset, so
        /// they draw above every unselected visual as long as collection z-orders stay below 1000
        /// apart.
        /// </summary>
        protected const int LayerSelectedVisual = 1000;                  // the visual component Z-order offset when the corresponding visual asset is selected

        /// <summary>
        /// Keyed by z-order; SortedList keeps keys ascending, so enumeration walks layers from back
        /// to front.
        /// </summary>
        private SortedList<int, List<VisualAssetCollection>> _assetCollections;
        /// <summary>
        /// Only collections whose ExtentProvider flag was set when added; Extent unions just these.
        /// </summary>
        private List<VisualAssetCollection> _extentProviders;
        private LayeredVisualComponents _visualComponents;

        // asset collections displayed in this layer
        private List<VisualAssetCollection> ExtentProviders => _extentProviders ?? (_extentProviders = new List<VisualAssetCollection>());

        public SortedList<int, List<VisualAssetCollection>> AssetCollections
        {
            get => _assetCollections ?? (_assetCollections = new SortedList<int, List<VisualAssetCollection>>());
            internal set => _assetCollections = value;
        }

        // collection of visual components for this layer
        public virtual LayeredVisualComponents VisualComponents
        {
            get => _visualComponents ?? (_visualComponents = new LayeredVisualComponents());
            internal set => _visualComponents = value;
        }

        /// <summary>
        /// Extent is providing extent as union of extent of extent providing assets
        /// </summary>
        public bool ExtentProvider => true;

        public GeographicExtent Extent
        {
            get
            {
                // With no extent providers the layer reports the whole world rather than an empty
                // extent.
                if (ExtentProviders?.Count > 0)
                    return new CompositeGeographicExtent(ExtentProviders).Extent;
                else
                    return GeographicExtent.WholeWorld;
            }
        }

        /// <summary>
        /// ensures that the visual components collection stays synchronized with the Visual Assets
        /// </summary>
        public void GenerateVisualComponents()
        {
            // Rebuilds from scratch; existing visuals are unsubscribed and reported as removed
            // first.
            foreach (var visual in VisualComponents.GetAsList().OfType<DrawingVisualComponentAsset>())
                RemoveVisualComponent(visual.VisualAsset);
            VisualComponents.Clear();
            foreach (var z_order in AssetCollections)
                foreach (var asset in z_order.Value.SelectMany(vac => vac.VisualAssets))
                    AddVisualComponent(asset, z_order.Key);
        }

        /// <summary>
        /// VisualComponentProvider: the number of visual components
        /// </summary>
        public virtual int VisualComponentCount => VisualComponents.Count;

        /// <summary>
        /// VisualComponentProvider: the visual component at the given index
        /// </summary>
        public virtual DrawingVisualComponent GetVisualComponent(int index)
        {
            return VisualComponents.Get(index);
        }

        public VisualComponentItemChangedEvent VisualComponentItemChangedEvent { get; set; }         // event when single decoration changes
        public VisualComponentsChangedEvent VisualComponentsChangedEvent { get; set; }               // event when decorations are added / removed / in Z_Order changed


        /// <summary>
        /// add / remove lists of Visual Assets
        /// </summary>
        public void RemoveAssetCollection(VisualAssetCollection collection)
        {
            // Only the first z-order holding the collection is cleaned up, because of the break
            // below; a collection added under two z-orders keeps its other entry.
            foreach (var z_order in this.AssetCollections)
            {
                // if contained in the collection, remove it
                if (z_order.Value.Contains(collection))
                {
                    // stop listening to the collection
                    z_order.Value.Remove(collection);
                    collection.VisualAssetCollectionChanged -= OnVisualAssetCollectionChanged;
                    collection.VisualAssetCollectionAssetChanged -= OnVisualAssetCollectionAssetChanged;
                    collection.PropertyChanged -= OnVisualAssetCollectionPropertyChanged;

                    // Removing the key while enumerating AssetCollections is tolerated only
                    // because the loop breaks right after; continuing the loop would throw.
                    if (z_order.Value.Count == 0)
                        this.AssetCollections.Remove(z_order.Key);

                    // remove decorations
                    foreach (var decoration in collection.VisualAssets)
                        RemoveVisualComponent(decoration);

                    // Checked before iterating further because a collection can be an extent
                    // provider without being in any z-order list.
                    if (this.ExtentProviders.Remove(collection))
                        NotifyPropertyChanged(nameof(Extent));
                    break;
                }

                // if in extent providers, remove it
                else if (this.ExtentProviders.Contains(collection))
                {
                    // This branch also edits ExtentProviders, not AssetCollections, so the
                    // enumeration stays valid while the loop continues.
                    this.ExtentProviders.Remove(collection);
                    NotifyPropertyChanged(nameof(Extent));
                }
            }
        }

        public void AddAssetCollection(int z_order, VisualAssetCollection collection)
        {
            // Extent membership is deduplicated, but the z-order list below is not, so adding the
            // same collection twice creates duplicate visuals and duplicate handler subscriptions.
            if (collection.ExtentProvider && (!this.ExtentProviders.Contains(collection)))
            {
                this.ExtentProviders.Add(collection);
                NotifyPropertyChanged(nameof(Extent));
            }

            if (!this.AssetCollections.ContainsKey(z_order))
                this.AssetCollections.Add(z_order, new List<VisualAssetCollection>());

            // remember collection in the appropriate layer
            this.AssetCollections[z_order].Add(collection);

            // Subscribed after the collection is registered in AssetCollections, since
            // OnVisualAssetCollectionChanged throws if the sender cannot be found there.
            collection.VisualAssetCollectionChanged += OnVisualAssetCollectionChanged;
            collection.VisualAssetCollectionAssetChanged += OnVisualAssetCollectionAssetChanged;
            collection.PropertyChanged += OnVisualAssetCollectionPropertyChanged;

            // create visual components from the new asset collection
            foreach (var asset in collection.VisualAssets)
                AddVisualComponent(asset, z_order);
        }

        /// <summary>
        /// invalidate visual components regarding decorations
        /// - decoration must be changed already
        /// </summary>
        public void Invalidate(DrawingVisualComponent asset)
        {
            // Reported as a removal followed by an addition so listeners redraw the component
            // without a separate "changed" notification; order matters so the re-add is the final
            // state.
            VisualComponentsChangedEvent?.Invoke(this, new VisualComponentsChangedEventArgs(null, asset));
            VisualComponentsChangedEvent?.Invoke(this, new VisualComponentsChangedEventArgs(asset, null));
        }

        /// <summary>
        /// Visual Asset Collection changed: add / remove / clear
        /// </summary>
        private void OnVisualAssetCollectionChanged(VisualAssetCollection sender, NotifyCollectionChangedEventArgs args)
        {
            // process added / removed items
            var z_order = int.MinValue;
            // If the sender sits under several z-orders, the last (highest) key wins.
            foreach (var zo in from z_order_item in this.AssetCollections from collection in z_order_item.Value where ReferenceEquals(collection, sender) select z_order_item.Key)
            {
                z_order = zo;
            }

            // int.MinValue serves as the "not found" marker, so a collection registered at z-order
            // int.MinValue would be treated as missing.
            if (z_order == int.MinValue)
                throw new Exception("VisualLayerVisualAssets.OnVisualAssetCollectionChanged: asset collection not present in layer");

            // Replace events carry both lists: new items are added before old ones are removed.
            if (args.NewItems != null)
                foreach (VisualAsset item in args.NewItems)
                    AddVisualComponent(item, z_order);

            if (args.OldItems != null)
                foreach (VisualAsset item in args.OldItems)
                    RemoveVisualComponent(item);
        }

        private void OnVisualAssetCollectionAssetChanged(VisualAssetCollection sender, VisualAsset asset)
        {
            DrawingVisualComponent related_component = null;

            // check, whether related component exists - not true, f. e. for decorations which depend on nodes
            if (asset != null)
                related_component = VisualComponents.FirstOrDefault(c => c?.VisualAsset == asset);

            // A null asset still raises the event with a null component, signalling a change not
            // tied to one visual; a non-null asset with no visual is ignored.
            if (related_component != null || asset == null)
                VisualComponentItemChangedEvent?.Invoke(this, new VisualComponentItemChangedEventArgs(related_component));
        }

        private void OnVisualAssetCollectionPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            if (args.PropertyName == nameof(this.Extent))
                NotifyPropertyChanged(nameof(Extent));
        }

        /// <summary>
        /// returns the visual representation of a given decoration
        /// </summary>
        public virtual DrawingVisualComponentAsset GetVisualForAsset(VisualAsset asset)
        {
            DrawingVisualComponentAsset component = null;

            if (asset != null)
                component = VisualComponents.FirstOrDefault(c => c?.VisualAsset == asset);

            return component;
        }

        /// <summary>
        /// Remove a decoration with its visual representation
        /// </summary>
		protected void RemoveVisualComponent(VisualAsset asset)
        {
            // find visual asset component
            var visual = VisualComponents.FirstOrDefault(c => c?.VisualAsset == asset);
            // Unknown assets are ignored, so removing twice or removing an asset that never got a
            // visual is harmless.
            if (visual == null)
                return;

            // Listeners are told of the removal before the visual leaves VisualComponents, so they
            // can still resolve it.
            VisualComponentsChangedEvent?.Invoke(this, new VisualComponentsChangedEventArgs(null, visual));

            // remove events
            asset.DrawingVisualSelected -= OnVisualSelected;

            visual.DrawingVisualMouseOver -= OnVisualMouseOver;
            visual.DrawingVisualMouseLeave -= OnVisualMouseLeave;
            visual.DrawingVisualStartDrag -= OnVisualStartDrag;
            visual.DrawingVisualDrag -= OnVisualDragging;
            visual.DrawingVisualEndDrag -= OnVisualEndDrag;

            // Removes only the first matching visual; an asset added twice leaves a second visual
            // behind.
            VisualComponents.Remove(visual);
        }

        /// <summary>
        /// Add a decoration with its visual representation
        /// </summary>
        protected void AddVisualComponent(VisualAsset asset, int z_index)
        {
            // A new visual is created on every call; the layer does not check whether the asset
            // already has one.
            var visual = DrawingVisualFactory.CreateDrawingVisual(asset, this);

            VisualComponents.Add(visual, z_index);

            asset.DrawingVisualSelected += OnVisualSelected;

            visual.DrawingVisualMouseOver += OnVisualMouseOver;
            visual.DrawingVisualMouseLeave += OnVisualMouseLeave;
            visual.DrawingVisualStartDrag += OnVisualStartDrag;
            visual.DrawingVisualDrag += OnVisualDragging;
            visual.DrawingVisualEndDrag += OnVisualEndDrag;

            // Raised last, after the visual is in VisualComponents and wired, so listeners can
            // query it immediately.
            VisualComponentsChangedEvent?.Invoke(this, new VisualComponentsChangedEventArgs(visual, null));
        }

        /// <summary>
        /// find out on which layer an asset is located
        /// </summary>
        private int LayerForAsset(VisualAsset asset)
        {
            foreach (var z_order in this.AssetCollections)
                foreach (var collection in z_order.Value)
                {
                    if (collection.VisualAssets.Contains(asset))
                        return z_order.Key;
                }
            // -1 means the asset is in no collection; selecting such an asset still raises it to
            // -1 + 1000 = 999.
            return -1;
        }

        /// <summary>
        /// highlight selection, if asset selected
        /// </summary>
		protected virtual void OnVisualSelected(object sender, bool selected)
        {
            // select / deselect decoration
            if (!(GetVisualForAsset(sender as VisualAsset) is DrawingVisualComponentAsset visual))
                return;

            // Deselection or mouse leave restores the base z-order only when the asset is still
            // found in a collection.
            if (selected)
                ChangeVisualZOrder(visual, LayerForAsset(visual.VisualAsset) + LayerSelectedVisual);
            else if (LayerForAsset(visual.VisualAsset) != -1)
                ChangeVisualZOrder(visual, LayerForAsset(visual.VisualAsset));
        }

        /// <summary>
        /// event handler mouse over node / decoration: change Z-order of visual Component
        /// </summary>
        protected virtual void OnVisualMouseOver(object sender, DrawingVisualMouseEventArgs args)
        {
            // Assumes the sender is a DrawingVisualComponentAsset; any other sender throws a
            // NullReferenceException.
            ChangeVisualZOrder(sender as DrawingVisualComponentAsset, LayerForAsset((sender as DrawingVisualComponentAsset).VisualAsset) + LayerSelectedVisual);
        }

        /// <summary>
        /// event handler mouse leaves node / decoration: restore Z-order of visual Component
        /// </summary>
        protected virtual void OnVisualMouseLeave(object sender)
        {
            if (LayerForAsset((sender as DrawingVisualComponentAsset).VisualAsset) != -1)
                ChangeVisualZOrder(sender as DrawingVisualComponentAsset, LayerForAsset((sender as DrawingVisualComponentAsset).VisualAsset));
        }

        /// <summary>
        /// event handler visual component drag - position
        /// </summary> 
        protected virtual void OnVisualStartDrag(object sender)
        {
            VisualComponentItemChangedEvent?.Invoke(this, new VisualComponentItemChangedEventArgs(sender as DrawingVisualComponent));
        }

        /// <summary>
        /// event handler visual component drag - position
        /// </summary> 
        protected virtual void OnVisualDragging(object sender, DrawingVisualMouseEventArgs args)
        {
            VisualComponentItemChangedEvent?.Invoke(this, new VisualComponentItemChangedEventArgs(sender as DrawingVisualComponent));
        }

        /// <summary>
        /// event handler visual component drag - position
        /// </summary>
        protected virtual void OnVisualEndDrag(object sender)
        {
            VisualComponentItemChangedEvent?.Invoke(this, new VisualComponentItemChangedEventArgs(sender as DrawingVisualComponent));
        }

        /// <summary>
        /// change Z order of a visual asset
        /// </summary>
		protected void ChangeVisualZOrder(DrawingVisualComponentAsset visual, int new_z_order)
        {
            // Unknown visuals are ignored so a late event for a removed visual does not re-add it.
            if (!VisualComponents.Contains(visual))
                return;

            // Remove and re-add puts the visual at the end of its new z-order list, so it draws
            // above its peers there.
            VisualComponents.Remove(visual);
            VisualComponentsChangedEvent?.Invoke(this, new VisualComponentsChangedEventArgs(null, visual));

            VisualComponents.Add(visual, new_z_order);
            VisualComponentsChangedEvent?.Invoke(this, new VisualComponentsChangedEventArgs(visual, null));
        }
    }

    /// <summary>
    /// class wrapping DrawingVisualComponents ordered by a set of indices 
    /// </summary>
    public class LayeredVisualComponents
    {
        /// <summary>
        /// Ordered by index ascending; Get and GetAsList flatten it in that order, giving
        /// back-to-front draw order.
        /// </summary>
        private readonly SortedDictionary<int, List<DrawingVisualComponentAsset>> _visual_components = new SortedDictionary<int, List<DrawingVisualComponentAsset>>();

        public LayeredVisualComponents()
        {
            Count = 0;
        }

        /// <summary>
        /// Tracked separately so Count is O(1); Add and Remove must keep it in step with the lists.
        /// </summary>
        public int Count { get; private set; }

        public void Clear()
        {
            this._visual_components.Clear();
            Count = 0;
        }

        public void Add(DrawingVisualComponentAsset component, int index)
        {
            if (!this._visual_components.ContainsKey(index))
                this._visual_components[index] = new List<DrawingVisualComponentAsset>();

            this._visual_components[index].Add(component);
            Count++;
        }

        public bool Remove(DrawingVisualComponentAsset component)
        {
            foreach (var visual_componnent in this._visual_components)
            {
                if (visual_componnent.Value.Remove(component))
                {
                    // Empty buckets are dropped so Get never walks zero-length lists; mutating the
                    // dictionary here is fine because the method returns immediately.
                    if (visual_componnent.Value.Count == 0)
                        this._visual_components.Remove(visual_componnent.Key);
                    Count--;

                    return true;
                }
            }
            return false;
        }

        public bool Contains(DrawingVisualComponentAsset component)
        {
            return this._visual_components.Any(c => c.Value.Contains(component));
        }

        /// <summary>
        /// Flat index across buckets, e.g. buckets of sizes 2 and 3: index 3 → second bucket,
        /// position 1.
        /// </summary>
        public DrawingVisualComponent Get(int index)
        {
            var i = 0;
            foreach (var visual_componnent in this._visual_components)
            {
                if (i + visual_componnent.Value.Count > index)
                    return visual_componnent.Value[index - i];
                i += visual_componnent.Value.Count;
            }

            // Thrown for a negative index or one at or beyond Count.
            throw new Exception("LayeredVisualComponents: index out of range");
        }

        public List<DrawingVisualComponent> GetAsList()
        {
            var result = new List<DrawingVisualComponent>();

            foreach (var visual_component in this._visual_components)
                foreach (var item in visual_component.Value)
                    result.Add(item);

            return result;
        }

        public DrawingVisualComponentAsset FirstOrDefault(Func<DrawingVisualComponentAsset, bool> predicate)
        {
            foreach (var visual_componnent in this._visual_components)
            {
                var component = visual_componnent.Value?.FirstOrDefault(predicate);
                if (component != null)
                    return component;
            }

            return null;
        }
    }
}
