/*
 * Collection view model for waypoints. It derives the header text, the toolbar editor and the
 * context menu from the current selection, and it opens the quick edit dialog for new and existing
 * waypoints. Every add, delete or explicit update rebuilds the clustering aggregator from all
 * assets. Route-only points stay in the asset list but are left out of the header count and cannot
 * be selected. A weak listener on the GPS display setting re-raises the coordinate string names so
 * bound views refresh when units change.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using LorroZo.Core.Geo;
using LorroZo.Core.Geo.Geometry;
using LorroZo.Models.GPSAssets;
using LorroZo.Models.GPSAssets.Waypoints;
using GalteZo.Controls;
using GalteZo.Core;
using GalteZo.GeoPlotter;
using GalteZo.GeoPlotter.VisualAssetCollections;
using GalteZo.Properties;
using GalteZo.UserSettings;
using GalteZo.ViewModels.Commands;
using GalteZo.WeakEventListeners;
using Point = LorroZo.Core.Geo.Geometry.Point;

namespace GalteZo.ViewModels
{
    public class WaypointCollectionViewModel : GpsAssetCollectionViewModel<WaypointViewModel>
    {
        private WaypointToolbarEditControlViewModel _waypointToolbarEditControlViewModel;
        private readonly WeakEventListener<EventArgs> _unitsChangedListener;

        #region WaypointToolbarEditControlViewModel

        public WaypointToolbarEditControlViewModel WaypointToolbarEditControlViewModel
        {
            get { return _waypointToolbarEditControlViewModel; }
            private set { _waypointToolbarEditControlViewModel = value; NotifyPropertyChanged(nameof(WaypointToolbarEditControlViewModel)); }
        }

        #endregion

        #region Header

        public override string Header
        {
            get
            {
                // Only assets that are not route-point-only are counted. For example, three
                // waypoints plus two route-only points give "3 Waypoints", one gives "1 Waypoint",
                // and zero gives "0 Waypoints".
                return Assets.Where(p => !p.IsRoutePointOnly).Count() != 1
                    ? $"{Assets.Where(p => !p.IsRoutePointOnly).Count()} Waypoints"
                    : $"{Assets.Where(p => !p.IsRoutePointOnly).Count()} Waypoint";
            }
        }

        public string EditMenuBarHeader
        {
            get
            {
                // Any count other than one, including zero, uses the plural.
                if (SelectedAssets.Count != 1)
                {
                    return $"{SelectedAssets.Count} Waypoints Selected";
                }

                return $"{SelectedAssets.Count} Waypoint Selected";
            }
        }
        #endregion

        #region WaypointsChangedSinceSave

        /// <summary>
        /// AddWaypoint sets this flag for additions that do not come from a file.
        /// </summary>
        public bool WaypointsChangedSinceSave { get; set; }

        #endregion

        #region FilteredAssets

        public CollectionView FilteredAssets { get; }

        #endregion

        #region LockWaypoints

        private bool _lockWaypoints = true;
        public bool LockWaypoints
        {
            get { return _lockWaypoints; }
            set { _lockWaypoints = value; NotifyPropertyChanged(nameof(LockWaypoints)); }
        }

        #endregion

        #region CanSelectAsset

        public override bool CanSelectAsset(VisualAsset asset)
        {
            // A non-waypoint asset yields null, which does not equal false, so it cannot be
            // selected either.
            return (asset as WaypointViewModel)?.IsRoutePointOnly == false;
        }

        #endregion

        public WaypointViewModel.EPinSize PinSize
        {
            get
            {
                // Always Large, whatever the settings.
                return WaypointViewModel.EPinSize.Large;
            }
        }

        #region ShowLabels

        private bool _showLabels;
        public bool ShowLabels
        {
            get { return _showLabels; }
            set { _showLabels = value; NotifyPropertyChanged(nameof(ShowLabels)); }
        }

        #endregion

        #region Constructor

        public WaypointCollectionViewModel(GpsAssetCollection model) : base(model)
        {
            WaypointsChangedSinceSave = false;
            _unitsChangedListener = new WeakEventListener<EventArgs>(OnUnitsChanged);
            // Only changes to GPSDisplaySetting are observed. The weak listener keeps the settings
            // singleton from holding this collection alive.
            PropertyChangedEventManager.AddListener(ApplicationSettingsViewModel.Instance, _unitsChangedListener, nameof(ApplicationSettingsViewModel.GPSDisplaySetting));

            // Clusters are built from the current assets here and later rebuilt by
            // UpdateWaypointClusters.
            WaypointClusters = new AssetAggregator(Assets, 15);

            AssetSelectionChanged += WaypointCollectionViewModel_AssetSelectionChanged;
        }


        private void WaypointCollectionViewModel_AssetSelectionChanged(object sender, AssetSelectionChangedEventArgs e)
        {
            UpdateWaypointToolbarEditControlViewModel();
        }

        /// <summary>
        /// A fresh editor is created on each selection change while anything is selected, so it
        /// reflects the current selection; with no selection it becomes null. The edit bar header
        /// is refreshed in both cases.
        /// </summary>
        private void UpdateWaypointToolbarEditControlViewModel()
        {
            if (SelectedAssets.Count > 0)
            {
                WaypointToolbarEditControlViewModel = new WaypointToolbarEditControlViewModel(this);
            }
            else
            {
                WaypointToolbarEditControlViewModel = null;
            }

            NotifyPropertyChanged(nameof(EditMenuBarHeader));
        }
        #endregion
        /// <summary>
        /// With no selection the menu is empty. The items come in this order: symbol selector,
        /// visibility picker, create-route entry when more than one waypoint is selected,
        /// separator, then the base items. When a mouse position is given and the overall selection
        /// spans more than one asset type, all items are wrapped in a single "Selected Waypoints"
        /// submenu.
        /// </summary>
        public override IEnumerable<object> ProvideMenuItems(Point mousePosition)
        {
            var items = new List<object>();

            if (!SelectedAssets.Any())
                return items;

            items.Add(new MenuItem
            {
                Header = new ContextMenuWaypointSymbolSelector
                {
                    DataContext = WaypointToolbarEditControlViewModel?.WaypointSymbolSelectorViewModel,
                    Width = 175
                },
                Icon = new Image
                {
                    Margin = new Thickness(-3),
                    Source = new System.Windows.Media.Imaging.BitmapImage(new Uri($"pack://application:,,,/Resources/Images/Pin50.png"))
                }
            });

            items.Add(new MenuItem
            {
                Header = new WaypointVisibilityEnumPicker
                {
                    DataContext = WaypointToolbarEditControlViewModel,
                    Height = 30,
                    Width = 175
                }
            });

            if (SelectedAssets.Count > 1)
            {
                items.Add(new MenuItem
                {
                    Icon = new Image
                    {
                        Margin = new Thickness(-2),
                        Source = new System.Windows.Media.Imaging.BitmapImage(new Uri($"pack://application:,,,/Resources/Images/RouteIcon.png"))
                    },
                    Header = Resources.WaypointPanel_create_route,
                    Command = new DelegateCommand(p =>
                    {
                        CreateRouteFromSelectedWaypoints();
                    },
                    p => { return SelectedAssets.Count > 1; })
                });
            }

            items.Add(new Separator());

            foreach (var obj in base.ProvideMenuItems(mousePosition))
            {
                items.Add(obj);
            }

            if (mousePosition != null)
            {
                if (MainDisplayViewModel.Instance.SelectionManager.SelectedAssets.Select(p => p.GetType()).Distinct().Count() > 1)
                {
                    var waypointSubMenu = new MenuItem { Header = "Selected Waypoints" };
                    foreach (var item in items)
                    {
                        waypointSubMenu.Items.Add(item);
                    }

                    return new List<object> { waypointSubMenu };
                }
            }

            return items;
        }

        public ICommand CreateRouteFromSelectedWaypointsCommand
        {
            get
            {
                return new DelegateCommand(p =>
                {
                    CreateRouteFromSelectedWaypoints();
                },
                p => { return SelectedAssets.Count > 1; });
            }
        }

        public void CreateRouteFromSelectedWaypoints()
        {
            // The selected waypoints are handed to the route collection, which builds the route.
            WorkspaceViewModel.Instance.RouteCollectionViewModel.CreateRoute(SelectedAssets);
        }

        /// <summary>
        /// The dialog starts from the recent settings saved by the new waypoint dialog, an empty
        /// GUID, and the depth rounded to a whole number, so 152.6 becomes 153. The dialog view
        /// model adds a new waypoint with its own fresh GUID; this placeholder waypoint is never
        /// added itself.
        /// </summary>
        public void DropPin(double latitude, double longitude, double depthCm = 0)
        {
            var vm = new WaypointQuickEditDlg();

            var recentSettings = UserSettingsSerializer.RecentWaypointSettings;
            var waypointVm = new NewWaypointViewModel(
                new WaypointViewModel(
                    new Waypoint("NewWaypoint", Guid.Empty, null)
                    {
                        Latitude = latitude,
                        Longitude = longitude,
                        Time = DateTime.Now,
                        DepthCm = Math.Round(depthCm),
                        Symbol = recentSettings.Symbol,
                        Colour = recentSettings.ColourId,
                        DisplayStatus = recentSettings.DisplayStatus
                    }, this), this);

            vm.DataContext = waypointVm;
            vm.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            vm.Owner = Application.Current.MainWindow;
            vm.ShowDialog();
        }

        /// <summary>
        /// Pins dropped on the map use the default depth of 0.
        /// </summary>
        public void OnGeoPlotterVisualPinDropped(object sender, GeoPlotterVisualPinDroppedEventArgs args)
        {
            DropPin(args.Latitude, args.Longitude);
        }

        #region Latitude Longitude Accessors

        /// <summary>
        /// These property names are raised as strings, so renaming those properties will not update
        /// these calls.
        /// </summary>
        private void OnUnitsChanged(object sender, EventArgs args)
        {
            NotifyPropertyChanged("MinLatitudeString");
            NotifyPropertyChanged("MinLongitudeString");
            NotifyPropertyChanged("MaxLatitudeString");
            NotifyPropertyChanged("MaxLongitudeString");
        }
        #endregion

        #region Add Delete Waypoint

        public override void DeleteAssets(IEnumerable<GPSAsset> waypoints)
        {
            // Clusters are rebuilt after the base class has removed the assets.
            base.DeleteAssets(waypoints);
            UpdateWaypointClusters();
        }

        public override List<GPSAsset> AddAssets(IEnumerable<GPSAsset> assets)
        {
            // Clusters are rebuilt after the base class has added the assets, and the base result
            // is returned unchanged.
            var addedAssets = base.AddAssets(assets);
            UpdateWaypointClusters();
            return addedAssets;
        }

        public void AddWaypoint(Waypoint waypoint, bool fromFile = false)
        {
            // Passing fromFile as true leaves the changed-since-save flag as it is, so loading
            // from a file does not mark the collection as changed.
            if (!fromFile)
                WaypointsChangedSinceSave = true;

            AddAssets(new List<Waypoint> { waypoint });
        }
        #endregion

        public override void EditAssets(IEnumerable<WaypointViewModel> assets)
        {
            var vm = new WaypointQuickEditDlg();
            // All given waypoints are edited together in one dialog.
            var waypointVm = new WaypointEditDialogViewModel(new List<WaypointViewModel>(assets));
            vm.DataContext = waypointVm;
            vm.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            vm.Owner = Application.Current.MainWindow;

            // Only a true result with Deleted set runs the undoable delete of those waypoints. The
            // toolbar editor is rebuilt afterwards in every case so it shows the edited values.
            if (vm.ShowDialog() == true && waypointVm.Deleted)
            {
                UndoManager.Instance.ExecuteCommand(new DeleteWaypointsCommand(this, new List<Waypoint>(assets.Select(p => p.Model)))); // new waypoints list
            }

            UpdateWaypointToolbarEditControlViewModel();
        }

        #region DropNewWaypointCommand

        public ICommand NewWaypointCommand
        {
            get
            {
                return new DelegateCommand(p =>
                {
                    NewAsset();
                });
            }
        }

        public override void NewAsset()
        {
            // The new pin goes at the first selected waypoint's position, or at latitude 0 and
            // longitude 0 when nothing is selected.
            if (SelectedAssets.Count > 0)
            {
                DropPin(SelectedAssets[0].Latitude, SelectedAssets[0].Longitude);
            }
            else
            {
                DropPin(0, 0);
            }
        }
        #endregion
        
        #region Methods

        public WaypointViewModel WaypointForGUID(Guid guid)
        {
            // Returns null when no asset has this GUID; if several share it, the first one wins.
            return Assets.FirstOrDefault(p => p.Model.GUID == guid);
        }

        /// <summary>
        /// Refreshes the header count and rebuilds the clusters for changes that do not go through
        /// AddAssets or DeleteAssets.
        /// </summary>
        public void WaypointsUpdated()
        {
            NotifyPropertyChanged(nameof(Header));
            UpdateWaypointClusters();
        }
        #endregion

        #region ManageDuplicatesCommand

        public ICommand ManageDuplicatesCommand
        {
            get
            {
                return new DelegateCommand(p =>
                {
                    ManageDuplicates();
                },
                p => { return Assets.Count > 1; });
            }
        }

        #endregion

        private void ManageDuplicates()
        {
            // The manager opens modally with a null argument, and its result is not used here.
            var viewModel = new DuplicateWaypointManagerWindowViewModel(null);
            var window = new DuplicateWaypointsManagementWindow
            {
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                Owner = Application.Current.MainWindow,
                DataContext = viewModel
            };

            window.ShowDialog();
        }

        #region WaypointClusters

        public AssetAggregator WaypointClusters { get; }

        private void UpdateWaypointClusters()
        {
            WaypointClusters.ReCreateClusterLayers(Assets);
        }

        #endregion
    }
}
