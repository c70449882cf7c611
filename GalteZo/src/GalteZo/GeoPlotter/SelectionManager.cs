/*
 * Keeps one shared list of selected map assets and keeps it in step with a set of item holders.
 * Plotter events feed it: a click goes through Select, an area through UpdateMultiSelectedAssets,
 * and a double-click through Edit. Holders' own AssetSelectionChanged events also feed it, through
 * one listener. After plotter-driven changes, OnSelectionChanged re-flags each asset's
 * multiple-selection state. It then pushes each holder the selected assets of its exact type,
 * naming this manager as originator.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GalteZo.Core;
using GalteZo.ViewModels;
using GalteZo.WeakEventListeners;
using System.Collections.Concurrent;
using System.Threading.Tasks;
using LorroZo.Core.Geo.Geometry;
namespace GalteZo.GeoPlotter
{
    public class SelectionManager : ObservableObject
    {
        /// <summary>
        /// SelectedAssets creates this lazily, so callers never see null.
        /// </summary>
        private List<VisualAsset>? _selectedAssets;
        private readonly WeakEventListener<AssetSelectionChangedEventArgs> _assetSelectionChangedlistener;
    


        public List<ISelectableItemsHolder> SelectableItemHolders { get; }
        public List<VisualAsset> SelectedAssets => _selectedAssets ??= new List<VisualAsset>();

        public bool SelectionEnabled { get; set; } = true;

        public SelectionManager(IEnumerable<ISelectableItemsHolder> selectableItemsHolders)
        {
            SelectableItemHolders = new List<ISelectableItemsHolder>(selectableItemsHolders);
            // Held in a field so one instance serves every holder, including holders added later
            // by AddSelectableItemsHolder.
            _assetSelectionChangedlistener = new WeakEventListener<AssetSelectionChangedEventArgs>(ItemHolderOnAssetSelectionChanged);

            foreach (var itemHolder in SelectableItemHolders)
            {
                AssetSelectionChangedEventManager.AddListener(itemHolder, _assetSelectionChangedlistener);
            }
        }
        private void ItemHolderOnAssetSelectionChanged(object? sender, AssetSelectionChangedEventArgs assetSelectionChangedEventArgs)
        {
            // Events whose originator is this manager are skipped; OnSelectionChanged passes this
            // manager as originator to SetSelectedItems.
            if (assetSelectionChangedEventArgs.Originator == this) return;
            // Only assets of the event's exact type are replaced, and selections of other types
            // stay. No OnSelectionChanged follows, so nothing is pushed back to the holders.
            ClearSelectedAssets(assetSelectionChangedEventArgs.AssetType);
            // Each item is flagged multi when the event carries two or more. Count() enumerates
            // SelectedItems once before the loop enumerates it again.
            var isList = assetSelectionChangedEventArgs.SelectedItems.Count() > 1;
            foreach (var asset in assetSelectionChangedEventArgs.SelectedItems)
            {
                asset.Select(true, isList);
                SelectedAssets.Add(asset);
            }
        }


        private void ClearSelectedAssets(Type assetType)
        {
            if (!AssetsSelected) return;
            // The match is on exact runtime type, so subclasses of assetType are kept. Each match
            // is unselected before it is dropped from the list.
            foreach (var selectedAsset in SelectedAssets.Where(p => p.GetType() == assetType))
            {
                selectedAsset.Select(false, false);
            }

            SelectedAssets.RemoveAll(p => p.GetType() == assetType);
        }

        private void ClearSelectedAssets()
        {
            if (!AssetsSelected) return;
            foreach (var selectedAsset in SelectedAssets)
            {
                selectedAsset.Select(false, false);
            }

            SelectedAssets.Clear();
        }

        private bool IsSelected(VisualAsset asset)
        {
            return SelectedAssets.Contains(asset);
        }

        private bool AssetsSelected => SelectedAssets.Count > 0;

        private void SelectAsset(VisualAsset asset, bool? multiSelected = null)
        {
            // This path refuses duplicates, so an asset added here appears once in the list.
            if (SelectedAssets.Contains(asset)) return;
            // By default the asset is flagged as multi if something was already selected;
            // OnSelectionChanged then re-flags every selected asset.
            asset?.Select(true, multiSelected ?? SelectedAssets.Any());
            SelectedAssets.Add(asset);
        }

        private void DeSelectAsset(VisualAsset asset)
        {
            if (!SelectedAssets.Contains(asset)) return;
            asset?.Select(false, false);
            SelectedAssets.Remove(asset);
        }

        /// <summary>
        /// Null clears everything. Without Ctrl the asset replaces the selection, and with Ctrl it
        /// is toggled. Every path that changes the list ends in OnSelectionChanged.
        /// </summary>
        public void Select(VisualAsset? asset, bool ctrlPressed = false)
        {
            if (asset == null)
            {
                ClearSelectedAssets();
                OnSelectionChanged();
                return;
            }

            if (!ctrlPressed)
            {
                // Clicking an already selected asset leaves the whole selection unchanged, even
                // when other assets are selected with it, and raises no change.
                if (IsSelected(asset)) return;
                ClearSelectedAssets();
                SelectAsset(asset);
                OnSelectionChanged();
                return;
            }

            if (IsSelected(asset))
            {
                DeSelectAsset(asset);
            }
            else
            {
                SelectAsset(asset);
            }

            OnSelectionChanged();
        }

        public void OnGeoPlotterVisualSelectionChanged(object sender, GeoPlotterVisualSelectionChangedEventArgs args)
        {
            // An extent selection is turned into its polygon; otherwise the drawn polygon is used.
            // The complete handler below does the same work.
            UpdateMultiSelectedAssets(args.SelectionType== SelectionType.Extent? args.Extent?.ExtentAsPolygon : args.Polygon);
        }

        public void OnGeoPlotterVisualSelectionComplete(object sender, GeoPlotterVisualSelectionCompleteEventArgs args)
        {
            UpdateMultiSelectedAssets(args.SelectionType == SelectionType.Extent ? args.Extent?.ExtentAsPolygon : args.Polygon);
        }

        public void OnGeoPlotterVisualSelected(object sender, GeoPlotterVisualSelectedEventArgs args)
        {
            if (SelectionEnabled) Select(args.Asset, args.ControlPressed);
        }

        public void OnGeoPlotterDoubleClickVisual(object sender, EventArgs args)
        {
            if (SelectedAssets.Count == 1)
                SelectedAssets[0]?.Edit();
        }


        /// <summary>
        /// Makes the selection equal to the set of assets the polygon hits across all holders, so
        /// earlier click selections outside the area are dropped.
        /// </summary>
        private void UpdateMultiSelectedAssets(Polygon polygon)
        {
            var multiSelectedAssets = new ConcurrentBag<VisualAsset>();
            foreach (var selectableItemHolder in SelectableItemHolders)
            {
                // Hit tests run in parallel, which is why results go into a ConcurrentBag.
                // MultiSelect overrides therefore get called from worker threads.
                Parallel.ForEach(selectableItemHolder.SelectableItems, p =>
                {
                    if (p.MultiSelect(polygon))
                    {
                        multiSelectedAssets.Add(p);
                    }
                });
            }
            // toBeAdded skips hits already in the Selected state, and toBeRemoved holds selected
            // assets the polygon no longer hits. Example: selection {A, B} with hits {B, C}
            // removes A and adds C.
            var toBeAdded = multiSelectedAssets.Where(p => p.State != VisualAsset.SelectedState.Selected).ToList();
            var toBeRemoved = SelectedAssets.Where(p => !multiSelectedAssets.Contains(p)).ToList();
            // An unchanged hit set returns here, so no change is raised and nothing is pushed to
            // holders.
            if (!toBeRemoved.Any() && !toBeAdded.Any()) return;
            foreach (var asset in toBeRemoved)
            {
                DeSelectAsset(asset);
            }

            foreach (var asset in toBeAdded)
            {
                // The multi flag comes from the number of hits in the area, until
                // OnSelectionChanged re-flags from the total selection.
                SelectAsset(asset,multiSelectedAssets.Count > 1);
            }

            OnSelectionChanged();
        }


        protected void OnSelectionChanged()
        {
            // Each selected asset is flagged multi exactly when more than one is selected.
            foreach (var asset in SelectedAssets.Where(p => p.MultipleSelections != SelectedAssets.Count > 1))
            {
                asset.Select(true, SelectedAssets.Count > 1);
            }
            // Each holder gets only the selected assets whose runtime type equals its
            // SelectableItemType.
            foreach (var selectable in SelectableItemHolders)
            {
                selectable.SetSelectedItems(this,SelectedAssets.Where(p=>selectable.SelectableItemType==p.GetType()).ToList());
            }
        }

        public void SelectAll()
        {
            foreach (var itemHolder in SelectableItemHolders)
            {
                // Assets already in the Selected state are skipped, and SelectAsset also skips any
                // already in the list.
                foreach (var asset in itemHolder.SelectableItems.Where(p => p.State != VisualAsset.SelectedState.Selected))
                {
                    SelectAsset(asset);
                }
            }

            OnSelectionChanged();
        }

        public void AddSelectableItemsHolder(ISelectableItemsHolder holder)
        {
            // This check keeps a holder from being listed and subscribed twice.
            if (!SelectableItemHolders.Contains(holder))
            {
                SelectableItemHolders.Add(holder);
                AssetSelectionChangedEventManager.AddListener(holder, _assetSelectionChangedlistener);
            }
        }

        public void RemoveSelectableItemsHolder(ISelectableItemsHolder holder)
        {
            if (SelectableItemHolders.Contains(holder))
            {
                // Once removed, the holder takes no part in hit tests, SelectAll or pushes.
                SelectableItemHolders.Remove(holder);
            }
        }

        public bool IsAssetSelectable(VisualAsset? asset)
        {

            // Returns true when some holder's SelectableItemType equals the asset's exact runtime
            // type; a subclass does not match.
            foreach (var holder in SelectableItemHolders)
            {
                if (holder.SelectableItemType == asset?.GetType())
                    return true;
            }
            return false;
        }

     

    }
}
