/*
 * Wraps a GpsAssetCollection model in a generic view model that keeps a matching observable list
 * of per-asset view models and a list of the selected ones. Adding and removing assets updates the
 * model and the view-model list together, then raises a Header change. A CommandSink ties New,
 * Edit, Delete, Save, Undo, Redo and GoToAsset to actions that depend on the selection, and the
 * Delete command goes through UndoManager. SetSelectedItems is the single entry point for changing
 * the selection: it raises AssetSelectionChanged and refreshes the AssetsSelected and ContextMenu
 * bindings. Derived classes supply Header, EditAssets and NewAsset.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using LorroZo.Core.Geo.Geometry;
using LorroZo.Models.GPSAssets;
using GalteZo.Commands;
using GalteZo.Core;
using GalteZo.GeoPlotter;
using GalteZo.ViewModels.Commands;
using VMCommanding;

namespace GalteZo.ViewModels
{
    public interface IGpsAssetCollectionViewModel
    {
        GpsAssetCollection AssetCollection { get; }
        bool CanEditAssets();
        bool AssetsSelected { get; }

        GeographicExtent Extent { get; }
        GeographicExtent VisibleExtent { get; }
        List<GPSAsset> AddAssets(IEnumerable<GPSAsset> assets);
        void DeleteAssets(IEnumerable<GPSAsset> assets);
    }
    public abstract class GpsAssetCollectionViewModel<TAssetViewModelType> : ObservableObject, ISelectableItemsHolder,
        IContextMenuItemProvider, IGpsAssetCollectionViewModel
        where TAssetViewModelType : VisualAsset, IGpsAssetViewModel
    {
        /// <summary>
        /// Defaults to true. The setter raises a change notification even when the value does not
        /// change.
        /// </summary>
        private bool _selectionEnabled = true;

        protected GpsAssetCollectionViewModel(GpsAssetCollection assetCollection)
        {
            AssetCollection = assetCollection;
           
            // Starts empty, and this constructor does not fill it from assetCollection; in this
            // class, view models are only added through AddAssets.
            Assets = new ObservableNotifiableCollection<TAssetViewModelType>();

            // Each registration takes a can-execute delegate and then an execute delegate. Edit,
            // Delete, Save and GoToAsset are enabled only while the current selection allows them.
            CommandSink = new CommandSink();
            CommandSink.RegisterCommand(ApplicationCommands.New, p => true,
                p => { NewAsset(); });
            CommandSink.RegisterCommand(GalteZo.Commands.RoutedUICommands.Edit, 
                p => AssetsSelected,
                p => { EditAssets(SelectedAssets); });
            // SelectedAssets is a list of view models, so this call resolves to the view-model
            // overload of DeleteAssets, which runs the deletion as an undoable command.
            CommandSink.RegisterCommand(ApplicationCommands.Delete, p => AssetsSelected,
                p =>
                {
                    DeleteAssets(SelectedAssets);
                });
            CommandSink.RegisterCommand(ApplicationCommands.Save, p => AssetsSelected, p => { SaveAssets(SelectedAssets); });
            // Undo and Redo act on the shared UndoManager singleton, so they are not limited to
            // commands issued by this collection.
            CommandSink.RegisterCommand(ApplicationCommands.Undo, p => UndoManager.Instance.CanUndo, p => UndoManager.Instance.Undo());
            CommandSink.RegisterCommand(ApplicationCommands.Redo, p => UndoManager.Instance.CanRedo, p => UndoManager.Instance.Redo());
            CommandSink.RegisterCommand(GalteZo.Commands.RoutedUICommands.GoToAsset,
                p => SelectedAssets?.Count == 1, p =>
                {
                    GoToSelectedAsset();
                });
        }

        public GpsAssetCollection AssetCollection { get; }

        public bool SelectionEnabled
        {
            get => _selectionEnabled;
            set
            {
                _selectionEnabled = value;
                NotifyPropertyChanged(nameof(SelectionEnabled));
            }
        }

        public ObservableNotifiableCollection<TAssetViewModelType> Assets { get; }

        public virtual List<GPSAsset> AddAssets(IEnumerable<GPSAsset> assets)
        {
            // Keeps only incoming assets that no stored asset reports as a duplicate, using each
            // stored asset's IsDuplicate. Duplicates inside the incoming batch itself are not
            // filtered against each other, so two equal new items are both added. Returns the added
            // assets, so an undo removes only those.
            List<GPSAsset> addedAssets = assets.Where(p => AssetCollection.Assets.FirstOrDefault(p.IsDuplicate) == null)
                .ToList();
            // The model receives the filtered list first. Then one view model per added asset is
            // appended, in the same order.
            AssetCollection.AddAssets(addedAssets);
            foreach (var asset in addedAssets)
            {
                Assets.Add(GpsAssetViewModelFactory.CreateViewModelForAsset(asset) as TAssetViewModelType);
            }

            // Header is defined by the derived class; the notification makes bindings read it
            // again after the contents change.
            NotifyPropertyChanged(nameof(Header));
            return addedAssets;
        }
        
        public abstract string Header { get; }
        public virtual bool AssetsSelected => SelectedAssets.Count > 0;

        private List<TAssetViewModelType> _selectedAssets;
        /// <summary>
        /// Created lazily and never null. SetSelectedItems clears and refills this same instance,
        /// and passes it in the event args, so listeners hold a live list rather than a snapshot.
        /// </summary>
        public List<TAssetViewModelType> SelectedAssets => _selectedAssets ?? (_selectedAssets = new List<TAssetViewModelType>());

        public virtual void DeleteAssets(IEnumerable<GPSAsset> assets)
        {
            // Selection is shrunk to the survivors before the view models are removed, so
            // AssetSelectionChanged and the context menu never refer to items that are about to
            // disappear. The survivors are listed first, because SetSelectedItems clears
            // SelectedAssets before it reads them.
            var selectedItemsToSet = SelectedAssets.Where(p => assets.FirstOrDefault(q => q.GUID == p.Model.GUID) == null).ToList();
            SetSelectedItems(this, selectedItemsToSet);

            // Each view model is matched by GUID. An asset that has no view model is skipped here
            // but is still passed to the model deletion below.
            foreach (GPSAsset asset in assets)
            {
                TAssetViewModelType visualObject =
                    Assets.FirstOrDefault(p => p.Model.GUID == asset.GUID);
                if (visualObject != null && Assets.Contains(visualObject))
                {
                    Assets.Remove(visualObject);
                }
            }

            AssetCollection.DeleteAssets(assets);
            NotifyPropertyChanged(nameof(Header));
        }

        /// <summary>
        /// Does not delete directly. It wraps the view models in a DeleteAssetsModelCommand and
        /// runs it through UndoManager so it can be undone. A null or empty input does nothing.
        /// </summary>
        public virtual void DeleteAssets(IEnumerable<TAssetViewModelType> assetViewModels)
        {
            if (assetViewModels != null && assetViewModels.Count() > 0)
            {
                UndoManager.Instance.ExecuteCommand(new DeleteAssetsModelCommand(assetViewModels.Cast<VisualAsset>().ToList()));
            }
        }

        public ICommand EditSelectedAssets
        {
            get
            {
                // Builds a new DelegateCommand on every get. Its can-execute check calls the
                // virtual CanEditAssets, so derived overrides decide whether Edit is enabled.
                return new DelegateCommand((p) =>
                {
                    EditAssets(SelectedAssets);
                }, (p) =>
                {
                    return CanEditAssets();
                });
            }
        }

        public virtual bool CanEditAssets()
        {
            return AssetsSelected;
        }

        public abstract void EditAssets(IEnumerable<TAssetViewModelType> assets);
        public abstract void NewAsset();

        public void GoToSelectedAsset()
        {
            // Zooming applies only to exactly one selected asset, which matches the can-execute
            // rule of the GoToAsset command.
            if (SelectedAssets.Count != 1)
            {
                return;
            }
            // Zooms the main display to the single selected view model's Extent, passing a fixed
            // second argument.
            MainDisplayViewModel.Instance.ZoomToExtent(SelectedAssets[0].Extent, 0.0033333333333333335);
        }

        public virtual void SaveAssets(IEnumerable<TAssetViewModelType> assets)
        {
            // Exports through the workspace-wide ExportAssetsViewModel in SelectedOnly mode,
            // passing null as the first argument.
            WorkspaceViewModel.Instance.ExportAssetsViewModel.Save(null, ExportAssetsViewModel.EExportType.SelectedOnly);
        }

        /// <summary>
        /// Both extents are null when AssetCollection is null.
        /// </summary>
        public GeographicExtent Extent => AssetCollection?.Extent;
        public GeographicExtent VisibleExtent => AssetCollection?.VisibleExtent;

        public event EventHandler<AssetSelectionChangedEventArgs> AssetSelectionChanged;

        /// <summary>
        /// The default accepts every asset. Overrides act as a filter inside SetSelectedItems.
        /// </summary>
        public virtual bool CanSelectAsset(VisualAsset asset)
        {
            return true;
        }

        public void SetSelectedItems(object sender, IEnumerable<VisualAsset> items)
        {
            // Clearing first means the new selection fully replaces the old one. For example,
            // DeleteAssets passes three survivors out of five selected items and ends with exactly
            // those three, minus any that CanSelectAsset rejects.
            SelectedAssets.Clear();
            foreach (var asset in items.Where(CanSelectAsset))
            {
                SelectedAssets.Add(asset as TAssetViewModelType);
            }
          

            // The event fires before the AssetsSelected and ContextMenu notifications, and its
            // Originator lets a listener recognise a change it started itself.
            AssetSelectionChanged?.Invoke(this, new AssetSelectionChangedEventArgs() { Originator = sender, SelectedItems = SelectedAssets, AssetType = typeof(TAssetViewModelType)});
            NotifyPropertyChanged(nameof(AssetsSelected));
            NotifyPropertyChanged(nameof(ContextMenu));

            // The switch to the EDIT tab happens only for a non-empty selection. It relies on
            // Application.Current.MainWindow being a MainWindow.
            if (SelectedAssets.Count > 0)
            {
                (Application.Current.MainWindow as MainWindow).SetSelectedTab("EDIT");
            }
            
        }

        public IEnumerable<VisualAsset> SelectableItems => Assets;
        public Type SelectableItemType => typeof(TAssetViewModelType);

        /// <summary>
        /// Rebuilt on every get, with a null mouse position, so the Save, Delete and GoTo entries
        /// are included. That is why SetSelectedItems raises a change for this property.
        /// </summary>
        public ContextMenu ContextMenu => new ContextMenuGenerator(this).GenerateMenu(null);

        /// <summary>
        /// Edit appears whenever something is selected. Save, Delete and the single-item GoTo entry
        /// are added only when mousePosition is null.
        /// </summary>
        public virtual IEnumerable<object> ProvideMenuItems(LorroZo.Core.Geo.Geometry.Point mousePosition)
        {
            List<object> contextMenuItems = new List<object>();
            if (SelectedAssets.Count > 0)
            {
                contextMenuItems.Add(new MenuItem()
                {
                    Header = "Edit",
                    Command = EditSelectedAssets,
                    Icon = new Image() {Source = new BitmapImage(new Uri("pack://application:,,,/Resources/Images/Edit.png")) }
                });
            }
  
            if (mousePosition == null)
            {
                contextMenuItems.Add(new MenuItem()
                {
                    Header = "Save Selected",
                    Command = ApplicationCommands.Save,
                    Icon = new Image() {Source = new BitmapImage(new Uri("pack://application:,,,/Resources/Images/Save23.png"))}
                });

                // No Header is set, so WPF shows the routed command's own text as the label; the
                // same applies to the GoTo entry below.
                contextMenuItems.Add(new MenuItem()
                {
                    Command = ApplicationCommands.Delete,
                    Icon = new Image() { Source = new BitmapImage(new Uri("pack://application:,,,/Resources/Images/Trash.png")) }
                });

                if (SelectedAssets.Count == 1)
                {
                    contextMenuItems.Add(new Separator());
                    contextMenuItems.Add(new MenuItem() { Command = GalteZo.Commands.RoutedUICommands.GoToAsset, 
                        Icon = new Image() { Width = 16, Height = 16, Source = new BitmapImage(new Uri("pack://application:,,,/Resources/Images/goto20.png")) }
                    });
                }

                
            }

            return contextMenuItems;
        }


        public CommandSink CommandSink { get; }
    }
}
