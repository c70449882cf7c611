/*
 * Runs the main map view as one shared instance. It builds a stack of asset collections for
 * waypoints, trails, routes, optional waypoint clusters and background images, and a selection
 * manager over the workspace's waypoint, trail and route collections. It wires copy, paste, edit,
 * delete, crop, undo and other commands into a CommandSink and builds the map's context menu.
 * Route editing and trail-to-route conversion each add their own layer and turn off normal
 * selection; route editing also swaps in a temporary selection manager, undo stack and mouse mode.
 * Each Add method must be paired with its Remove method, in that order. Turning the sonar view on
 * adds a boat-position layer on top.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using LorroZo.Core.Geo.Geometry;
using LorroZo.FileHandling.GoogleEarth.LorroZo.FileHandling.GoogleEarth;
using LorroZo.Models.GoogleEarth;
using LorroZo.Models.GPSAssets;
using LorroZo.Models.GPSAssets.Trails;
using LorroZo.Models.GPSAssets.Waypoints;
using GalteZo.Commands;
using GalteZo.Core;
using GalteZo.GeoPlotter;
using GalteZo.GeoPlotter.VisualAssetCollections;
using GalteZo.GeoPlotter.VisualAssetCollections.LorroZo.UserControls.GeoPlotter.AssetCollections;
using GalteZo.GeoPlotter.VisualLayers;
using GalteZo.Properties;
using GalteZo.SonarViewer;
using GalteZo.UserSettings;
using GalteZo.ViewModels.Commands;
using VMCommanding;
using Point = LorroZo.Core.Geo.Geometry.Point;


namespace GalteZo.ViewModels
{
    public class MainDisplayViewModel : ObservableObject, IGeoPlotterProvider, IContextMenuItemProvider
    {
        #region Member Variables
        /// <summary>
        /// Created on the first read of Instance and reused for the rest of the run; the
        /// constructor is private, so this is the only way to get one.
        /// </summary>
        private static MainDisplayViewModel _instance;

        private readonly VisualLayerVisualAssets _assetsLayer;
        private readonly VisualAssetCollectionWaypoints _waypointsLayer;
        private readonly VisualAssetCollectionTrails _trailsLayer;
        private readonly VisualAssetCollectionRoutes _routesLayer;
        /// <summary>
        /// Not readonly because SettingsChanged adds and removes it at run time; it is null
        /// whenever clustering is off.
        /// </summary>
        private VisualAssetCollectionWaypointClusters _waypointClustersLayer;

        private bool _isEditingRoute;
        private bool _showDraw;
        private eVisualPlotterMouseMode _visualPlotterMouseMode;
        /// <summary>
        /// Holds a single saved mode, not a stack: a second PushMouseMode before PopMouseMode
        /// overwrites the first saved mode.
        /// </summary>
        private eVisualPlotterMouseMode _pushMouseModeStack;

        private VisualAssetCollectionEditingRoute _componentEditingLayer;
        private SelectionManager _editingRouteSelectionManager;
        /// <summary>
        /// Keeps the normal selection manager while route editing has swapped in its own; it is
        /// restored and cleared in RemoveRouteEditingLayer.
        /// </summary>
        private SelectionManager _cachedSelectionManager;
        private EditingRouteViewModel _editingRoute;

        private WaypointCollectionViewModel _editingRouteWaypointCollectionViewModel;

        private RouteFromTrailViewModel _routeFromTrailViewModel;
        /// <summary>
        /// The trail-to-route view lives in a separate visual layer added straight to the plotter,
        /// not in _assetsLayer.
        /// </summary>
        private VisualLayerVisualAssets _routeFromTrailLayer;
        private VisualAssetCollectionTrailToRoute _routeFromTrailAssetCollection;

        private SonarViewerViewModel _sonarViewerViewModel;
        private bool _hasSonar;
        private bool _showSonar;
        private VisualLayerBoatPosition _boatPositionLayer;

        #endregion Member Variables

        #region Properties

        public static MainDisplayViewModel Instance => _instance ?? (_instance = new MainDisplayViewModel());
        public GeoPlotterVisualProvider VisualProvider { get; set; }
        public SelectionManager SelectionManager { get; private set; }
        public CommandSink CommandSink { get; }

        /// <summary>
        /// Setting this also raises IsEditingComponent, because that property is computed from it.
        /// </summary>
        public bool IsEditingRoute
        {
            get => _isEditingRoute;
            set
            {
                _isEditingRoute = value;
                NotifyPropertyChanged("IsEditingRoute");
                NotifyPropertyChanged("IsEditingComponent");
            }
        }

        /// <summary>
        /// True in either editing mode; IsEditing returns the same test to gate the cancel and
        /// commit commands.
        /// </summary>
        public bool IsEditingComponent => IsEditingRoute || IsCreatingRouteFromTrail;

        private bool _includeWaypoints = true;
        private Point _mousePosition = new Point(0, 0);
        private bool _showSnapshotDataPanel = true;
        private bool _selectionEnabled = true;

        #endregion Properties

        private MainDisplayViewModel()
        {
            _assetsLayer = new VisualLayerVisualAssets();

            // Background images must be displayed first
            _assetsLayer.AddAssetCollection(0,new VisualAssetCollectionBackgroundImages(BackgroundImagesCollectionViewModel.Instance));

            // The numeric keys set a fixed order for the collections: background 0, routes 300,
            // trails 400, waypoints 500, clusters 550 and the editing route 600.
            _assetsLayer.AddAssetCollection(500,  _waypointsLayer = new VisualAssetCollectionWaypoints(WorkspaceViewModel.Instance.WaypointCollectionViewModel));

            if (ApplicationSettingsViewModel.Instance.UseWaypointClustering)
                AddWaypointClusterLayer();

            _assetsLayer.AddAssetCollection(400, _trailsLayer = new VisualAssetCollectionTrails(WorkspaceViewModel.Instance.TrailCollectionViewModel));
            _assetsLayer.AddAssetCollection(300, _routesLayer = new VisualAssetCollectionRoutes(WorkspaceViewModel.Instance.RouteCollectionViewModel));

            VisualProvider = new GeoPlotterVisualProvider(_assetsLayer) {ContextMenuGenerator = new ContextMenuGenerator(this)};
            // The normal selection spans exactly the three workspace collections; route editing
            // later replaces this manager with one over the route being edited.
            SelectionManager = new SelectionManager(new List<ISelectableItemsHolder> { WorkspaceViewModel.Instance.WaypointCollectionViewModel,
                                                                                      WorkspaceViewModel.Instance.TrailCollectionViewModel,
                                                                                      WorkspaceViewModel.Instance.RouteCollectionViewModel });

            VisualProvider.SetSelectionManager(SelectionManager);
            // A pin dropped on the map becomes a waypoint at the dropped latitude and longitude.
            VisualProvider.GeoPlotterVisualPinDropped += (sender, args) => WorkspaceViewModel.Instance.WaypointCollectionViewModel.DropPin(args.Latitude, args.Longitude, 0);
            CommandSink = new CommandSink();
            // New is always enabled and drops a waypoint at latitude 0, longitude 0.
            CommandSink.RegisterCommand(ApplicationCommands.New, p => true, p => WorkspaceViewModel.Instance.WaypointCollectionViewModel.DropPin(0, 0, 0));
            CommandSink.RegisterCommand(RoutedUICommands.Edit, p => CanEditSelectedAssets(),
                                        p => EditSelectedAssets());
            // Delete is disabled while a trail is being converted to a route, even when assets are
            // selected.
            CommandSink.RegisterCommand(ApplicationCommands.Delete, p => AssetsSelected() && !IsCreatingRouteFromTrail
                                        , p => DeleteSelectedAssets());
            CommandSink.RegisterCommand(ApplicationCommands.Save, p => AssetsSelected(),
                                        p => SaveSelectedAssets());
            CommandSink.RegisterCommand(ApplicationCommands.Undo, p => UndoManager.Instance.CanUndo,
                                        p => UndoManager.Instance.Undo());
            CommandSink.RegisterCommand(ApplicationCommands.Redo, p => UndoManager.Instance.CanRedo,
                            p => UndoManager.Instance.Redo());
            // KML text on the clipboard is an export, so like every export it needs an activated licence.
            CommandSink.RegisterCommand(ApplicationCommands.Copy, p => AssetsSelected() && Ta.Instance.IsActivated,
                                        p => CopySelectedAssets());
            // CanPasteAssets parses the whole clipboard text as KML each time WPF re-queries the
            // command.
            CommandSink.RegisterCommand(ApplicationCommands.Paste, p => CanPasteAssets(),
                                        p => PasteAssets());
            CommandSink.RegisterCommand(ApplicationCommands.SelectAll, p => true,
                                        p => SelectAll());
            // Cancel and commit share the same gate, so both are enabled in either editing mode.
            CommandSink.RegisterCommand(RoutedUICommands.CancelEdit, p => IsEditing(),
                                        p => CancelEdit());
            CommandSink.RegisterCommand(RoutedUICommands.CommitEdit, p => IsEditing(),
                                        p => CommitEdit());
            CommandSink.RegisterCommand(RoutedUICommands.Crop, p => CanCrop(),
                                        p => Crop());

            // Subscribes for the singleton's lifetime so the cluster layer follows the clustering
            // setting at run time.
            ApplicationSettingsViewModel.Instance.PropertyChanged += SettingsChanged;
        }

        /// <summary>
        /// Clusters are drawn from the waypoint collection's WaypointClusters, so they track the
        /// same waypoints as the waypoint layer.
        /// </summary>
        private void AddWaypointClusterLayer()
        {
            _assetsLayer.AddAssetCollection(550, _waypointClustersLayer = new VisualAssetCollectionWaypointClusters(WorkspaceViewModel.Instance.WaypointCollectionViewModel.WaypointClusters));
        }

        private void RemoveWaypointClusterLayer()
        {
            _assetsLayer.RemoveAssetCollection(_waypointClustersLayer);
            _waypointClustersLayer = null;
        }

        private void SettingsChanged(object sender, PropertyChangedEventArgs e)
        {
            // Adds or removes the layer only when its current state disagrees with the setting. A
            // repeated notification with the same value then never adds a second cluster layer or
            // removes a missing one.
            if (e.PropertyName == nameof(ApplicationSettingsViewModel.UseWaypointClustering))
            {
                if (ApplicationSettingsViewModel.Instance.UseWaypointClustering && _waypointClustersLayer == null)
                    AddWaypointClusterLayer();
                else if (!ApplicationSettingsViewModel.Instance.UseWaypointClustering && _waypointClustersLayer != null)
                    RemoveWaypointClusterLayer();
            }
        }

        private void SelectAll()
        {
            SelectionManager.SelectAll();
        }

        /// <summary>
        /// Puts the selected waypoints, trails and routes on the clipboard as KML text, the form
        /// PasteAssets reads.
        /// </summary>
        private void CopySelectedAssets()
        {
            // Only waypoint, trail and route view models are taken; any other selected asset, such
            // as an editing-route point, is dropped by the OfType filters.
            var selected = SelectionManager.SelectedAssets;
            var waypoints = selected.OfType<WaypointViewModel>().Select(w => w.Model).ToList();
            // Trails are written with their display colour, so a paste brings the colour back with
            // the trail.
            var trails = selected.OfType<TrailViewModel>().Select(t => new Tuple<Trail, Color>(t.Model, t.TrailColour)).ToList();
            var routes = selected.OfType<RouteViewModel>().Select(r => r.Model).ToList();
            if (!waypoints.Any() && !trails.Any() && !routes.Any())
                return;

            // A fresh GUID name keeps concurrent copies from sharing a temp file; the writer needs
            // a file path, so the text goes through disk before reaching the clipboard.
            var tempFile = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".kml");
            try
            {
                // The image list is empty, so no waypoint images go into the copied KML.
                KmlWriter.WriteGoogleEarthFile(waypoints, trails, routes,
                    new List<Tuple<Waypoint, BitmapSource>>(), tempFile);
                Clipboard.SetText(File.ReadAllText(tempFile));
            }
            finally
            {
                // Runs in finally so the temp file is removed even when writing or reading fails;
                // the exception still reaches the caller.
                if (File.Exists(tempFile))
                    File.Delete(tempFile);
            }
        }

        private bool CanPasteAssets()
        {
            // Pasting is offered only when the clipboard holds text that the KML reader turns into
            // a non-null result; any other text disables the command.
            return Clipboard.ContainsText() && KmlReader.ImportComponentsFromString(Clipboard.GetText()) != null;
        }

        private void PasteAssets()
        {
           // The clipboard is read and parsed again here rather than reusing the check, so text
           // that changed since CanPasteAssets ran is still handled by the null test.
           var assets= KmlReader.ImportComponentsFromString(Clipboard.GetText());

           if (assets == null)
               return;

            // The false argument is passed on unchanged to the workspace's AddAssets.
            WorkspaceViewModel.Instance.AddAssets(assets,false);

        }

        /// <summary>
        /// Edit is blocked only for several selected assets whose first item is a route. For
        /// example, two selected routes give false, while one route or three waypoints give true.
        /// An empty selection also gives true, but EditSelectedAssets then does nothing.
        /// </summary>
        private bool CanEditSelectedAssets() => !SelectionManager.SelectedAssets.Any() ||! (SelectionManager.SelectedAssets[0].GetType() == typeof(RouteViewModel)) || SelectionManager.SelectedAssets.Count == 1;
        /// <summary>
        /// Crop needs both a selection and a drawn selection box; Crop clears the box, so the
        /// command turns off again after use.
        /// </summary>
        private bool CanCrop() => AssetsSelected() && VisualProvider.SelectionBox != null;
        private bool AssetsSelected() => SelectionManager.SelectedAssets.Count > 0;

        public WaypointCollectionViewModel WaypointCollectionViewModel => WorkspaceViewModel.Instance.WaypointCollectionViewModel;
        public TrailCollectionViewModel TrailCollectionViewModel => WorkspaceViewModel.Instance.TrailCollectionViewModel;
        public RouteCollectionViewModel RouteCollectionViewModel => WorkspaceViewModel.Instance.RouteCollectionViewModel;


        private void EditSelectedAssets()
        {
            // Mixed selections are ignored. An empty selection gives a Distinct count of 0, so it
            // returns here as well.
            if (SelectionManager.SelectedAssets.Select(p => p.GetType()).Distinct().Count() != 1)
                return;

            // Dispatch uses the exact runtime type, so a subclass of one of these view models
            // would match no branch.
            var selectedType = SelectionManager.SelectedAssets[0].GetType();

            if (selectedType == typeof(WaypointViewModel))
                WorkspaceViewModel.Instance.WaypointCollectionViewModel.EditAssets(SelectionManager.SelectedAssets.Cast<WaypointViewModel>());
            else if (selectedType == typeof(TrailViewModel))
                WorkspaceViewModel.Instance.TrailCollectionViewModel.EditAssets(SelectionManager.SelectedAssets.Cast<TrailViewModel>());
            else if (selectedType == typeof(RouteViewModel))
                WorkspaceViewModel.Instance.RouteCollectionViewModel.EditAssets(SelectionManager.SelectedAssets.Cast<RouteViewModel>());
            else if (selectedType == typeof(EditingRoutePointViewModel))
                _editingRoute?.EditSelectedAssets();
        }

        /// <summary>
        /// Crop keeps the selection and deletes everything else. It collects every unselected item
        /// from all holders, route-only points left to their routes, into one undoable delete. The
        /// selection box is then cleared, which disables CanCrop until a new box is drawn.
        /// </summary>
        private void Crop()
        {
            var assetsToDelete = new List<VisualAsset>();
            foreach (var selectableItemsHolder in SelectionManager.SelectableItemHolders)
                assetsToDelete.AddRange(selectableItemsHolder.SelectableItems.Where(asset => asset.State != VisualAsset.SelectedState.Selected && (asset as WaypointViewModel)?.IsRoutePointOnly != true));

            // All deletions go through one command, so a single undo restores everything the crop
            // removed.
            UndoManager.Instance.ExecuteCommand(new DeleteAssetsModelCommand(assetsToDelete));
            VisualProvider.SelectionBox = null;
        }

        private void DeleteSelectedAssets()
        {
            // While a route is being edited, the active selection manager holds that route's
            // points, so deletion goes to the editing route instead of the workspace-level
            // undoable delete.
            if (IsEditingRoute)
                WorkspaceViewModel.Instance.RouteCollectionViewModel.EditingRoute.DeleteSelectedAssets();
            else
                UndoManager.Instance.ExecuteCommand(new DeleteAssetsModelCommand(SelectionManager.SelectedAssets));
        }

        private void SaveSelectedAssets()
        {
            // Save hands off to the export view model with SelectedOnly; the null first argument
            // is passed through as is.
            WorkspaceViewModel.Instance.ExportAssetsViewModel.Save(null, ExportAssetsViewModel.EExportType.SelectedOnly);
        }
        /// <summary>
        /// Builds the map's right-click menu from the current state. With selection on and assets
        /// selected, it lists each collection's own items, then Save, Crop when a box exists, and
        /// Delete. Otherwise, during route editing, the editing route supplies the whole menu. In
        /// any other case it offers create-waypoint at the click, new route, the lock toggle, Paste
        /// when possible and the undo items.
        /// </summary>
        public IEnumerable<object> ProvideMenuItems(Point mousePosition)
        {
            var menuItems = new List<object>();

            // Route editing and trail conversion both set SelectionEnabled to false, so in those
            // modes the selected-assets branch is skipped even when items are selected.
            if (SelectionEnabled && SelectionManager?.SelectedAssets.Count > 0)
            {
                menuItems.AddRange(WorkspaceViewModel.Instance.WaypointCollectionViewModel.ProvideMenuItems(mousePosition));
                menuItems.AddRange(WorkspaceViewModel.Instance.TrailCollectionViewModel.ProvideMenuItems(mousePosition));
                menuItems.AddRange(WorkspaceViewModel.Instance.RouteCollectionViewModel.ProvideMenuItems(mousePosition));
                menuItems.Add(new Separator());
                menuItems.Add(new MenuItem() { Header = "Save Selected", Command = ApplicationCommands.Save, Icon = new Image() { Source = new BitmapImage(new Uri("pack://application:,,,/Resources/Images/Save23.png")) } });

                menuItems.Add(new Separator());
                if (CanCrop())
                    menuItems.Add(new MenuItem() { Command = RoutedUICommands.Crop, Icon = new Image() { Source = new BitmapImage(new Uri("pack://application:,,,/Resources/Images/Crop.png")) } });
                menuItems.Add(new MenuItem() { Command = ApplicationCommands.Delete, Icon = new Image() { Source = new BitmapImage(new Uri("pack://application:,,,/Resources/Images/Trash.png")) } });
            }
            else
            {
                // Since SelectionEnabled is false during route editing, any right-click while
                // editing a route reaches this branch and gets only the editing route's menu.
                if (IsEditingRoute)
                    return _editingRoute.ProvideMenuItems(mousePosition);

                // The click position is captured in the lambda, so the waypoint is dropped where
                // the menu was opened, not where the mouse is when the item is chosen.
                menuItems.Add(new MenuItem() { Header = Resources.ContextMenu_create_waypoint, Command = new DelegateCommand(p => WorkspaceViewModel.Instance.WaypointCollectionViewModel.DropPin(mousePosition.Latitude, mousePosition.Longitude, 0)), Icon = new Image() { Margin = new Thickness(-1), Source = new BitmapImage(new Uri("pack://application:,,,/Resources/Images/WaypointControlBar/PushPin30.png")) } });
                menuItems.Add(new MenuItem() { Icon = new Image() { Margin = new Thickness(-2), Source = new BitmapImage(new Uri("pack://application:,,,/Resources/Images/RouteIcon.png")) }, Header = Resources.ContextMenu_create_route, Command = new DelegateCommand(p => WorkspaceViewModel.Instance.RouteCollectionViewModel.NewAsset()) });
                menuItems.Add(new Separator());
                var mi = new MenuItem { Header = Resources.WaypointPanel_lock_waypoints, IsCheckable = true };
                // Binding to this view model's LockWaypoints lets the check mark follow the
                // waypoint collection's flag through the wrapper property below.
                mi.SetBinding(MenuItem.IsCheckedProperty, new Binding("LockWaypoints") { Source = this });
                menuItems.Add(mi);

                if (CanPasteAssets())
                {
                    menuItems.Add(new Separator());
                    menuItems.Add(new MenuItem() { Command = ApplicationCommands.Paste, Icon = new Image() { Source = new BitmapImage(new Uri("pack://application:,,,/Resources/Images/Paste16.png")) } });
                }

                menuItems.Add(new Separator());
                // The undo manager's items come last, after a separator.
                foreach (var item in UndoManager.Instance.ProvideMenuItems())
                    menuItems.Add(item);
            }

            return menuItems;
        }

        /// <summary>
        /// Wraps the waypoint collection's flag; the change is raised here so the menu binding
        /// above, whose source is this object, refreshes.
        /// </summary>
        public bool LockWaypoints
        {
            get => WorkspaceViewModel.Instance.WaypointCollectionViewModel.LockWaypoints;
            set
            {
                WorkspaceViewModel.Instance.WaypointCollectionViewModel.LockWaypoints = value;
                NotifyPropertyChanged("LockWaypoints");
            }
        }



        /// <summary>
        /// Widens every side of the extent by bufferDegrees so the assets are not drawn on the edge
        /// of the view. For example, longitudes 10 to 11 with a buffer of 0.5 become 9.5 to 11.5. A
        /// null extent is ignored.
        /// </summary>
        public void ZoomToExtent(GeographicExtent extent, double bufferDegrees = 0.0033333333333333335)
        {
            if (extent == null)
                return;

            VisualProvider.DesiredExtent = new GeographicExtent {MaxLongitude = extent.MaxLongitude + bufferDegrees, MinLongitude = extent.MinLongitude - bufferDegrees, MaxLatitude = extent.MaxLatitude + bufferDegrees, MinLatitude = extent.MinLatitude - bufferDegrees };
        }

        /// <summary>
        /// Always false, so height measuring is never shown from this view model.
        /// </summary>
        public bool ShowMeasureHeight => false;

        public bool ShowDraw
        {
            get => _showDraw;
            set
            {
                _showDraw = value;
                NotifyPropertyChanged("ShowDraw");
            }
        }

        public eVisualPlotterMouseMode VisualPlotterMouseMode
        {
            get => _visualPlotterMouseMode;
            set
            {
                _visualPlotterMouseMode = value;
                NotifyPropertyChanged("VisualPlotterMouseMode");
                // The icon path is computed from the mode, so its change is raised alongside the
                // mode's.
                NotifyPropertyChanged("SelectedMouseModeImage");
            }
        }

        public string SelectedMouseModeImage
        {
            get
            {
                switch (VisualPlotterMouseMode)
                {
                    // Select, Calibrate and MeasureHeight share the pointer icon.
                    case eVisualPlotterMouseMode.Select:
                    case eVisualPlotterMouseMode.Calibrate:
                    case eVisualPlotterMouseMode.MeasureHeight:
                        return "pack://application:,,,/Resources/Images/MouseModeIcons/PointerN50.png";
                    case eVisualPlotterMouseMode.Move:
                        return "pack://application:,,,/Resources/Images/MouseModeIcons/GrabN50.png";
                    case eVisualPlotterMouseMode.Zoom:
                        return "pack://application:,,,/Resources/Images/MouseModeIcons/ZoomN50.png";
                    case eVisualPlotterMouseMode.RegionSelect:
                        return "pack://application:,,,/Resources/Images/MouseModeIcons/SelectRegionN50.png";
                    case eVisualPlotterMouseMode.DropPin:
                        return "pack://application:,,,/Resources/Images/MouseModeIcons/DropPinN50.png";
                    case eVisualPlotterMouseMode.Ruler:
                        return "pack://application:,,,/Resources/Images/MouseModeIcons/RulerN50.png";
                    case eVisualPlotterMouseMode.Draw:
                        return "pack://application:,,,/Resources/Images/MouseModeIcons/EditN50.png";
                    case eVisualPlotterMouseMode.DefineMap:
                        return "pack://application:,,,/Resources/Images/MouseModeIcons/DefineMapRegionN50.png";
                    case eVisualPlotterMouseMode.LassoSelect:
                        return "pack://application:,,,/Resources/Images/Lasso.png";
                    default:
                        // Any mode not listed here throws when the icon is read, so a new mode
                        // value needs a case added here.
                        throw new ArgumentOutOfRangeException();
                }
            }
        }

        /// <summary>
        /// Returns the mode that was active before the switch; PopMouseMode restores that same
        /// single saved value.
        /// </summary>
        public eVisualPlotterMouseMode PushMouseMode(eVisualPlotterMouseMode newMode)
        {
            _pushMouseModeStack = VisualPlotterMouseMode;
            VisualPlotterMouseMode = newMode;
            return _pushMouseModeStack;
        }

        public bool SelectionEnabled
        {
            get => _selectionEnabled;
            set
            {
                _selectionEnabled = value;
                NotifyPropertyChanged("SelectionEnabled");
            }
        }

        public void PopMouseMode() => VisualPlotterMouseMode = _pushMouseModeStack;


        #region Route Editing
        /// <summary>
        /// Enters route editing. The order matters: draw mode and the editing panel come first,
        /// then the route receives the plotter's mouse events and gets its own collection above all
        /// others. The normal selection manager is cached and replaced by one over the route and
        /// its existing waypoints. A temporary undo stack keeps route edits apart from workspace
        /// history. IsEditingRoute is set last, so its notifications fire once the swap is
        /// complete.
        /// </summary>
        public void AddRouteEditingLayer(EditingRouteViewModel route)
        {
            ShowDraw = true;
            PushMouseMode(eVisualPlotterMouseMode.Draw);
            _editingRoute = route;

            (Application.Current.MainWindow as MainWindow).TogglePanel(true);

            VisualProvider.GeoPlotterVisualMouseDown += route.GeoPlotterVisualMouseDown;
            VisualProvider.GeoPlotterVisualMouseUp += route.GeoPlotterVisualMouseUp;
            VisualProvider.GeoPlotterVisualMouseMoved += route.GeoPlotterVisualMouseMoved;
            VisualProvider.GeoPlotterVisualMouseLeave += route.GeoPlotterVisualMouseLeave;

            _componentEditingLayer = new VisualAssetCollectionEditingRoute(route);
            _assetsLayer.AddAssetCollection(600,_componentEditingLayer);

            _cachedSelectionManager = SelectionManager;
            _editingRouteSelectionManager = new SelectionManager(new List<ISelectableItemsHolder> { route,route.ExtantWaypointSelectableItemsHolder });
            WorkspaceViewModel.Instance.SetEditingRoute(route);
            // Turning selection off makes the context menu defer to the editing route.
            SelectionEnabled = false;
            SelectionManager = _editingRouteSelectionManager;
            VisualProvider.SetSelectionManager(_editingRouteSelectionManager);

            UndoManager.Instance.PushTemporaryUndoStack();

            IsEditingRoute = true;
        }

        /// <summary>
        /// Leaves route editing by reversing AddRouteEditingLayer. The mouse mode, undo stack,
        /// panel and editing collection are restored even when route is null. The event handlers,
        /// selection manager and IsEditingRoute are reset only with a non-null route, which must be
        /// the same instance that was added so the -= lines detach its handlers.
        /// </summary>
        public void RemoveRouteEditingLayer(EditingRouteViewModel route)
        {
            ShowDraw = false;
            PopMouseMode();

            // Popping the temporary stack here pairs with the push in AddRouteEditingLayer.
            UndoManager.Instance.PopTemporaryUndoStack();

            (Application.Current.MainWindow as MainWindow).TogglePanel(false);

            if (_componentEditingLayer != null)
                _assetsLayer.RemoveAssetCollection(_componentEditingLayer);

            if (route == null)
                return;

            VisualProvider.GeoPlotterVisualMouseDown -= route.GeoPlotterVisualMouseDown;
            VisualProvider.GeoPlotterVisualMouseUp -= route.GeoPlotterVisualMouseUp;
            VisualProvider.GeoPlotterVisualMouseMoved -= route.GeoPlotterVisualMouseMoved;
            VisualProvider.GeoPlotterVisualMouseLeave -= route.GeoPlotterVisualMouseLeave;

            _assetsLayer.RemoveAssetCollection(_componentEditingLayer);
            // The plotter and the SelectionManager property both return to the manager cached when
            // editing started.
            VisualProvider.SetSelectionManager(_cachedSelectionManager);
            _editingRouteSelectionManager = null;

            SelectionManager = _cachedSelectionManager;
            _cachedSelectionManager = null;

            _componentEditingLayer = null;
            WorkspaceViewModel.Instance.SetEditingRoute(null);
            SelectionEnabled = true;
            _editingRoute = null;

            IsEditingRoute = false;
        }

        private bool IsEditing() => IsEditingRoute || IsCreatingRouteFromTrail;

        /// <summary>
        /// Route editing is cancelled through the route collection. A trail conversion is simply
        /// discarded by removing its layer, without committing.
        /// </summary>
        private void CancelEdit()
        {
            if (IsEditingRoute)
                WorkspaceViewModel.Instance.RouteCollectionViewModel.CancelEditingRoute();
            else if (IsCreatingRouteFromTrail)
                RemoveRouteFromTrailLayer();
        }

        private void CommitEdit()
        {
            if (IsEditingRoute)
                WorkspaceViewModel.Instance.RouteCollectionViewModel.CommitEditingRoute();
            else if (IsCreatingRouteFromTrail)
            {
                // The commit must come before RemoveRouteFromTrailLayer, which sets
                // RouteFromTrailViewModel to null.
                WorkspaceViewModel.Instance.RouteCollectionViewModel.CommitConvertedTrail(_routeFromTrailViewModel);
                RemoveRouteFromTrailLayer();
            }
        }

        #endregion Route Editing

        #region Trail to Route
        public void ConvertTrailToRoute(TrailViewModel trail)
        {
            // AddRouteFromTrailLayer throws if a conversion is already active, so only one trail
            // can be converted at a time.
            AddRouteFromTrailLayer(new RouteFromTrailViewModel(trail,1.0));
        }

        /// <summary>
        /// Computed from RouteFromTrailViewModel, so the Add and Remove methods raise its change by
        /// hand.
        /// </summary>
        public bool IsCreatingRouteFromTrail => RouteFromTrailViewModel != null;

        public RouteFromTrailViewModel RouteFromTrailViewModel
        {
            get => _routeFromTrailViewModel;
            set
            {
                _routeFromTrailViewModel = value;
                NotifyPropertyChanged("RouteFromTrailViewModel");
            }
        }

        /// <summary>
        /// Starts a trail-to-route conversion. It marks the workspace as converting, turns off
        /// selection, and shows the conversion in its own layer at key 40000 on the plotter. It
        /// then zooms to the conversion's extent with the default buffer.
        /// </summary>
        public void AddRouteFromTrailLayer(RouteFromTrailViewModel routeFromTrailViewModel)
        {
            if (RouteFromTrailViewModel != null)
                throw new Exception("RouteFromTrailViewModel != null");

            WorkspaceViewModel.Instance.SetCreatingRouteFromTrail(true);
            SelectionEnabled = false;
            RouteFromTrailViewModel = routeFromTrailViewModel;
            _routeFromTrailAssetCollection = new VisualAssetCollectionTrailToRoute(routeFromTrailViewModel);
            _routeFromTrailLayer = new VisualLayerVisualAssets();
            _routeFromTrailLayer.AddAssetCollection(1, _routeFromTrailAssetCollection);
            VisualProvider.AddVisualLayer(40000, _routeFromTrailLayer);

            NotifyPropertyChanged("IsCreatingRouteFromTrail");
            NotifyPropertyChanged("IsEditingComponent");

            ZoomToExtent(routeFromTrailViewModel.Extent);
        }

        public void RemoveRouteFromTrailLayer()
        {
            // Throws when no conversion is active; CancelEdit and CommitEdit check
            // IsCreatingRouteFromTrail before calling this.
            if (RouteFromTrailViewModel == null)
                throw new Exception("RouteFromTrailViewModel == null");

            WorkspaceViewModel.Instance.SetCreatingRouteFromTrail(false);
            SelectionEnabled = true;

            VisualProvider.RemoveVisualLayer(_routeFromTrailLayer);
            _routeFromTrailLayer = null;
            _routeFromTrailAssetCollection = null;
            RouteFromTrailViewModel = null;

            NotifyPropertyChanged("IsCreatingRouteFromTrail");
            NotifyPropertyChanged("IsEditingComponent");
        }
        #endregion Trail to Route

        #region Sonar Viewer

        /// <summary>
        /// A non-null value turns HasSonar on, but setting null leaves HasSonar as it was.
        /// </summary>
        public SonarViewerViewModel SonarViewerViewModel
        {
            get => _sonarViewerViewModel;
            set
            {
                _sonarViewerViewModel = value;
                if (value != null)
                    HasSonar = true;

                NotifyPropertyChanged("SonarViewerViewModel");
            }
        }

     



        public bool HasSonar
        {
            get => _hasSonar;
            set
            {
                _hasSonar = value;
                NotifyPropertyChanged("HasSonar");
            }
        }
        /// <summary>
        /// The boat-position layer follows this flag, added when set true and removed when set
        /// false.
        /// </summary>
        public bool ShowSonar
        {
            get => _showSonar;
            set
            {
                _showSonar = value;
                ShowBoatPosition(_showSonar);
                NotifyPropertyChanged("ShowSonar");
            }
        }

        /// <summary>
        /// Adds the boat layer at key 50000 only if none exists, so showing twice keeps one layer.
        /// Hiding removes the layer if present and always clears the field. The layer is built from
        /// the SonarViewerViewModel current at the moment it is shown.
        /// </summary>
        public void ShowBoatPosition(bool show)
        {
            if (show && _boatPositionLayer == null)
            {
                _boatPositionLayer = new VisualLayerBoatPosition(SonarViewerViewModel);
                VisualProvider.AddVisualLayer(50000, _boatPositionLayer);
            }
            else if (!show)
            {
                if (_boatPositionLayer != null)
                    VisualProvider.RemoveVisualLayer(_boatPositionLayer);

                _boatPositionLayer = null;
            }
        }
        #endregion Sonar Viewer

        private bool _showMap = true;
        public bool ShowMap
        {
            get => _showMap;
            set
            {
                _showMap = value;
                NotifyPropertyChanged("ShowMap");
            }
        }
    }
}
