/*
 * Manages the user-added map sources shown in a dialog, backed by the GlobalMapSourceManager
 * singleton. The visible list mirrors the manager's non-built-in sources. Add, edit and delete
 * each open a modal dialog owned by the main window and, only when it returns true, change the
 * manager first and then the list. Adding appends one row, while editing rebuilds the whole list
 * and reselects the edited source by CacheId.
 */
using GalteZo.Controls;
using GalteZo.Core;
using GalteZo.MapTiles;
using System;
using System.Linq;
using System.Windows.Input;

namespace GalteZo.ViewModels
{
    public class ManageMapSourcesViewModel : DialogPopupViewModel
    {
        private MapSourceViewModel _selectedMapSource;
        public ManageMapSourcesViewModel()
        {
            MapSources = new ObservableNotifiableCollection<MapSourceViewModel>();

            UpdateMapSourcesList();
        }

        /// <summary>
        /// Rebuilds from scratch, so every row is a new MapSourceViewModel and any earlier
        /// SelectedMapSource reference no longer matches a row.
        /// </summary>
        public void UpdateMapSourcesList()
        {
            MapSources.Clear();
            foreach (var mapsource in GlobalMapSourceManager.Instance.MapSources)
            {
                if (!mapsource.BuiltIn)
                {
                    MapSources.Add(new MapSourceViewModel(mapsource));
                }
            }
        }

        public ObservableNotifiableCollection<MapSourceViewModel> MapSources { get; }

        public MapSourceViewModel SelectedMapSource
        {
            get => _selectedMapSource;
            set
            {
                _selectedMapSource = value; 
                NotifyPropertyChanged(nameof(SelectedMapSource));
            }
        }

        /// <summary>
        /// Commands are recreated on each read; delete is allowed only while a selection exists and
        /// it is not built-in.
        /// </summary>
        public ICommand DeleteSelectedMapSourceCommand => new DelegateCommand(p => DeleteSelectedMapSource(), p=>SelectedMapSource != null && !SelectedMapSource.BruTileMapTileSource.BuiltIn);

        public ICommand AddHTTPMapSourceCommand => new DelegateCommand(p=>AddMapSource(BruTileMapTileSource.eBrutileMapSourceType.HTTP));

        public ICommand AddWMTSMapSourceCommand => new DelegateCommand(p => AddMapSource(BruTileMapTileSource.eBrutileMapSourceType.WMTS));

        private void DeleteSelectedMapSource()
        {
            var vm = new DialogPopupViewModel();
            var dlg = new ConfirmDeleteMapSource()
            {
                DataContext = vm,
                Owner = System.Windows.Application.Current.MainWindow,
                WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner
            };

            // ShowDialog returns a nullable bool; false and null both count as cancel.
            var isOk = dlg.ShowDialog();
            if (isOk == true)
            {
                //delete it
                GlobalMapSourceManager.Instance.RemoveMapSource(SelectedMapSource?.BruTileMapTileSource);
                
                MapSources.Remove(_selectedMapSource);
            }
        }

        /// <summary>
        /// With no existing source this yields an empty editor for adding; with one, an editor for
        /// that source. Types other than WMTS and HTTP yield null.
        /// </summary>
        private AddMapSourceViewModel CreateAddOrEditMapSourceViewModel(BruTileMapTileSource.eBrutileMapSourceType mapSourceType, MapSourceViewModel existingMapSource = null)
        {
            switch (mapSourceType)
            {
                case BruTileMapTileSource.eBrutileMapSourceType.WMTS:
                    return new AddWMTSMapSourceViewModel(existingMapSource?.BruTileMapTileSource);
                case BruTileMapTileSource.eBrutileMapSourceType.HTTP:
                    return new AddHTTPMapSourceViewModel(existingMapSource?.BruTileMapTileSource);
                default:
                    return null;
            }
        }

        private void AddMapSource(BruTileMapTileSource.eBrutileMapSourceType mapSourceType)
        {
            var vm = CreateAddOrEditMapSourceViewModel(mapSourceType);
            

            var dlg = new AddMapSource
            {
                Owner = System.Windows.Application.Current.MainWindow,
                WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner,
                DataContext = vm
            };

            var isOk = dlg.ShowDialog();
            // A null NewMapSource is treated like a cancel, so nothing reaches the manager or the
            // list.
            if (isOk == true && vm.NewMapSource != null)
            {
                GlobalMapSourceManager.Instance.AddMapSource(vm.NewMapSource);
                MapSources.Add(new MapSourceViewModel(vm.NewMapSource));   //refresh display                
            }
        }

        public ICommand EditMapSourceCommand => new DelegateCommand(p => EditSelectedMapSource(), p => SelectedMapSource != null );
        
        private void EditSelectedMapSource()
        {
            if (SelectedMapSource?.BruTileMapTileSource == null) return;

            var vm = CreateAddOrEditMapSourceViewModel(SelectedMapSource.Type, SelectedMapSource);
            // WMS sources have no editor.
            if (vm == null) return;

            var dlg = new AddMapSource
            {
                Owner = System.Windows.Application.Current.MainWindow,
                WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner,
                DataContext = vm
            };

            var isOk = dlg.ShowDialog();
            if (isOk == true && vm.NewMapSource != null)
            {
                GlobalMapSourceManager.Instance.UpdateMapSource(vm.NewMapSource);
                // Rebuilt after the update so the row shows the edited source; the selection is
                // then replaced because its old row object is gone.
                UpdateMapSourcesList();

                SelectedMapSource = MapSources.FirstOrDefault(p => p.BruTileMapTileSource.CacheId == vm.NewMapSource.CacheId);

                // Clears the map cache for the edited CacheId only after the manager and the list
                // already hold the new version.
                BruTileMapTileLoader.ClearMapCache(vm.NewMapSource.CacheId);
            }
        }
    }
}
