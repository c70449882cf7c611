/*
 * Backs the map view as one shared instance, built on first use of Instance. It stacks waypoint,
 * trail and route layers, plus an optional waypoint cluster layer, into a LayerStack drawn through
 * a MapVisualProvider, and binds the routed commands to handlers that act on the current
 * selection. Two editing modes reshape this setup. BeginRouteEdit and EndRouteEdit swap in a
 * route-edit layer, mouse handlers and a separate selection manager, then restore them.
 * StartRouteFromTrail and EndRouteFromTrail add and remove a route-from-trail overlay.
 * Property-change notices keep bound controls in step with both modes, the mouse mode and the
 * sonar overlay.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using AppViewModels;
using LorroZo.Core.Geo.Geometry;
using LorroZo.FileHandling.GoogleEarth.LorroZo.FileHandling.GoogleEarth;
using GalteZo.Commands;
using GalteZo.ViewModels;
using Point = LorroZo.Core.Geo.Geometry.Point;

namespace Views
{
    public sealed partial class MapViewModel : ILoadableViewModel, IMenuItemProvider, IMapSurface
    {
        /// <summary>
        /// Backing field for the lazily created singleton returned by Instance.
        /// </summary>
        private static MapViewModel instance;

        /// <summary>
        /// Holds the asset layers, each keyed by the number passed to Add: route edit 600, clusters
        /// 550, waypoints 500, trails 400, routes 300.
        /// </summary>
        private readonly LayerStack layerStack;
        private readonly WaypointLayer waypointLayer;
        private readonly TrailLayer trailLayer;
        private readonly RouteLayer routeLayer;
        /// <summary>
        /// Non-null only while waypoint clustering is on; AddClusterLayer and RemoveClusterLayer
        /// keep this in step with the layer stack.
        /// </summary>
        private WaypointClusterLayer clusterLayer;
        private readonly CommandBinder commandSink;
        private bool editingRoute;
        private bool showDraw;
        private PlotterMouseMode mouseMode;
        /// <summary>
        /// Holds a single level of history: each SetMouseMode call overwrites it, so
        /// RestoreMouseMode returns only to the mode just before the latest change.
        /// </summary>
        private PlotterMouseMode priorMouseMode;
        private bool selectionEnabled = true;
        private RouteEditLayer routeEditLayer;
        private AssetSelectionManager editSelMgr;
        /// <summary>
        /// Keeps the normal selection manager while a route edit runs, so that EndRouteEdit can put
        /// it back in place of editSelMgr.
        /// </summary>
        private AssetSelectionManager hiddenSelMgr;
        private EditingRouteViewModel editingRouteViewModel;
        private TrailRouteViewModel routeFromTrailViewModel;
        private LayerStack routeFromTrailLayers;
        private RouteFromTrailOverlay routeFromTrailOverlay;
        private LorroZo.ViewModels.TrackViewModel trackViewModel;
        private SonarViewerModel sonarViewerViewModel;
        private bool hasSonar;
        private bool showSonar;
        private SonarOverlay sonarOverlay;
        private bool showMap = true;

        /// <summary>
        /// The constructor is private so that callers go through Instance. Layers are added before
        /// the visual provider is built, because the provider is given the stack at construction.
        /// </summary>
        private MapViewModel()
        {
            layerStack = new LayerStack();
            layerStack.Add(500, waypointLayer = new WaypointLayer(AssetSessionStatics.WaypointCollectionViewModel));
            // The cluster layer starts only when the setting is already on. Later changes to the
            // setting are picked up by OnGeoSettingsPropertyChanged.
            if (GeoSettings.Instance.UseWaypointClustering)
            {
                AddClusterLayer();
            }
            layerStack.Add(400, trailLayer = new TrailLayer(AssetSessionStatics.TrailCollectionViewModel));
            layerStack.Add(300, routeLayer = new RouteLayer(AssetSessionStatics.RouteCollectionViewModel));
            VisualProvider = new MapVisualProvider(layerStack) { ContextMenuGenerator = new MenuGenerator(this) };
            // The main selection manager spans the three asset collections, so a selection can mix
            // waypoints, trails and routes.
            SelectionManager = new AssetSelectionManager(new List<ISelectableHolder>
            {
                AssetSessionStatics.WaypointCollectionViewModel,
                AssetSessionStatics.TrailCollectionViewModel,
                AssetSessionStatics.RouteCollectionViewModel
            });
            // The provider must know the selection manager; BeginRouteEdit and EndRouteEdit call
            // this again each time the manager is swapped.
            VisualProvider.SetSelectionManager(SelectionManager);
            VisualProvider.GeoPlotterVisualPinDropped += new PinDroppedHandler(DelegateCache.Instance.OnPinDropped);
            commandSink = new CommandBinder();
            // Each binding pairs a command with a can-execute test and a handler. Several of them
            // come from the shared DelegateCache rather than from this class.
            CommandSink.Bind(ApplicationCommands.New, DelegateCache.Instance.CanExecuteNew, DelegateCache.Instance.ExecuteNew);
            CommandSink.Bind(RoutedUICommands.Edit, CanExecuteEdit, ExecuteEdit);
            CommandSink.Bind(ApplicationCommands.Delete, CanExecuteDelete, ExecuteDelete);
            CommandSink.Bind(ApplicationCommands.Save, CanExecuteSave, ExecuteSave);
            CommandSink.Bind(ApplicationCommands.Undo, DelegateCache.Instance.CanExecuteUndo, DelegateCache.Instance.ExecuteUndo);
            CommandSink.Bind(ApplicationCommands.Redo, DelegateCache.Instance.CanExecuteRedo, DelegateCache.Instance.ExecuteRedo);
            CommandSink.Bind(ApplicationCommands.Copy, CanExecuteCopy, ExecuteCopy);
            CommandSink.Bind(ApplicationCommands.Paste, CanExecutePaste, ExecutePaste);
            CommandSink.Bind(ApplicationCommands.SelectAll, DelegateCache.Instance.CanExecuteSelectAll, ExecuteSelectAll);
            CommandSink.Bind(RoutedUICommands.CancelEdit, CanExecuteCancelEdit, ExecuteCancelEdit);
            CommandSink.Bind(RoutedUICommands.CommitEdit, CanExecuteCommitEdit, ExecuteCommitEdit);
            CommandSink.Bind(RoutedUICommands.Crop, CanExecuteCrop, ExecuteCrop);
            // Subscribing here lets the cluster layer follow the clustering setting for the life
            // of the singleton.
            GeoSettings.Instance.PropertyChanged += new PropertyChangedEventHandler(OnGeoSettingsPropertyChanged);
        }

        public static MapViewModel Instance
        {
            // The instance is created on the first read; every later read returns that same
            // object.
            get { return instance ?? (instance = new MapViewModel()); }
        }

        public MapVisualProvider VisualProvider { get; set; }

        public AssetSelectionManager SelectionManager { get; private set; }

        public CommandBinder CommandSink
        {
            get { return commandSink; }
        }

        public bool IsEditingRoute
        {
            get { return editingRoute; }
            // Both notices are raised because IsEditingComponent is derived from this flag and has
            // no setter of its own to raise its change.
            set
            {
                editingRoute = value;
                OnPropertyChanged("IsEditingRoute");
                OnPropertyChanged("IsEditingComponent");
            }
        }

        /// <summary>
        /// True while either edit mode is active; bindings use it to show the shared commit and
        /// cancel controls.
        /// </summary>
        public bool IsEditingComponent
        {
            get { return IsEditingRoute || IsCreatingRouteFromTrail; }
        }

        #region Waypoint clustering

        private void AddClusterLayer()
        {
            // The cluster layer is keyed at 550, just above the waypoint layer at 500, and it
            // reads the cluster list of the same waypoint collection.
            layerStack.Add(550, clusterLayer = new WaypointClusterLayer(AssetSessionStatics.WaypointCollectionViewModel.WaypointClusters));
        }

        private void RemoveClusterLayer()
        {
            layerStack.Remove(clusterLayer);
            clusterLayer = null;
        }

        private void OnGeoSettingsPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Reacts only to the property whose name matches the resource string. The two checks
            // against clusterLayer make repeated notices harmless: a layer is added at most once
            // and removed only if present.
            if (e.PropertyName == StringResources.Get(997673581))
            {
                if (GeoSettings.Instance.UseWaypointClustering && clusterLayer == null)
                {
                    AddClusterLayer();
                }
                else if (!GeoSettings.Instance.UseWaypointClustering && clusterLayer != null)
                {
                    RemoveClusterLayer();
                }
            }
        }
        #endregion Waypoint clustering

        #region Commands

        private void SelectAll()
        {
            SelectionManager.SelectAll();
        }

        private void Copy()
        {
        }

        /// <summary>
        /// Paste is offered only when the clipboard text parses as importable components. The text
        /// is parsed in full on every check, and again when Paste runs.
        /// </summary>
        private bool CanPaste()
        {
            if (!Clipboard.ContainsText())
                return false;

            var str = KmlReader.ImportComponentsFromString(Clipboard.GetText());
            return str != null;
        }

        private void Paste()
        {
            // The clipboard is read again here, so the pasted assets are whatever the clipboard
            // holds at execution time. A null parse result adds nothing.
            var list = KmlReader.ImportComponentsFromString(Clipboard.GetText());
            if (list == null)
                return;

            AssetSessionStatics.AddAssets(list, false);
        }

        private bool CanEdit()
        {
            return !CollectionHelper.VerifyCollectionIsNotNullOrEmpty(SelectionManager.SelectedAssets) ||
                   SelectionManager.SelectedAssets[0].GetType() != typeof(RouteViewModel)
                   || SelectionManager.SelectedAssets.Count == 1;
        }

        private bool CanCrop()
        {
            return IncludesExtPlusAndOrInfoVis() && VisualProvider.SelectionBox != null;
        }

        /// <summary>
        /// True when at least one asset is selected; the Delete, Save, Copy and Crop commands all
        /// depend on this test.
        /// </summary>
        private bool IncludesExtPlusAndOrInfoVis()
        {
            return SelectionManager.SelectedAssets.Count > 0;
        }

        public SelectionService WaypointCollectionViewModel
        {
            get { return AssetSessionStatics.WaypointCollectionViewModel; }
        }

        public TrailListViewModel TrailCollectionViewModel
        {
            get { return AssetSessionStatics.TrailCollectionViewModel; }
        }

        public RouteListViewModel RouteCollectionViewModel
        {
            get { return AssetSessionStatics.RouteCollectionViewModel; }
        }

        private void EditSelection()
        {
            //Don't allow edits that affect multiple types, can't handle them yet
            if (SelectionManager.SelectedAssets.Select(x => x.GetType()).Distinct().Count() != 1)
                return;

            // After the check above, every selected item has this same type, so the Cast calls
            // below cannot fail.
            var type = SelectionManager.SelectedAssets[0].GetType();

            if (type == typeof(WaypointViewModel))
            {
                AssetSessionStatics.WaypointCollectionViewModel.EditItems(SelectionManager.SelectedAssets
                        .Cast<WaypointViewModel>());
            }
            else if (type == typeof(TrailViewModel))
            {
                AssetSessionStatics.TrailCollectionViewModel.EditItems(SelectionManager.SelectedAssets
                        .Cast<TrailViewModel>());
            }
            else if (type == typeof(RouteViewModel))
            {

                AssetSessionStatics.RouteCollectionViewModel.EditItems(SelectionManager.SelectedAssets
                        .Cast<RouteViewModel>());
            }
            else if (type == typeof(EditingRoutePointViewModel))
            {
                editingRouteViewModel?.EditSelectedAssets();
            }
        }

        private void CropSelection()
        {
            // Gathers, from every holder the selection manager spans, the items that pass
            // IsSelectableAsset, and sends them in one removal request.
            var selectableItems = new List<AssetItem>();
            foreach (var itemHolder in SelectionManager.SelectableItemHolders)
            {
                selectableItems
                    .AddRange(itemHolder.SelectableItems.Where(DelegateCache.Instance.IsSelectableAsset));
            }

            AppContext.GetCurrent().Send(new AssetRemoveRequest(selectableItems));
            // Clearing the box afterwards makes CanCrop return false until a new box is drawn.
            VisualProvider.SelectionBox = null;
        }

        private void DeleteSelection()
        {
            // During a route edit, deletion applies to the editing route's own selected points,
            // not to whole assets.
            if (IsEditingRoute)
            {
                AssetSessionStatics.RouteCollectionViewModel.EditingRoute.DeleteSelectedAssets();
            }
            else
            {
                AppContext.GetCurrent().Send(new AssetRemoveRequest(SelectionManager.SelectedAssets));
            }
        }

        private void ExportSelection()
        {
            AssetSessionStatics.ExportAssetsViewModel.Export(null, ExportOptions.ExportFileFormat.Kml);
        }

        /// <summary>
        /// The menu is built from three branches. With selection enabled and something selected, it
        /// shows asset actions and returns at once. During a route edit, the editing view model
        /// supplies the whole menu. Otherwise the general map menu is built. Because BeginRouteEdit
        /// turns SelectionEnabled off, a route edit always reaches the second branch.
        /// </summary>
        public IEnumerable<object> ProvideMenuItems(Point point)
        {
            // The context keeps the clicked point so that the Show Nearby command can act on it
            // later.
            MenuContext context = new MenuContext { location = point };
            List<object> menuItems = new List<object>();
            if(SelectionEnabled)
            {
                if (SelectionManager?.SelectedAssets.Count > 0)
                {
                    //menu items that will work for single or multiple.
                    menuItems.AddRange(AssetSessionStatics.WaypointCollectionViewModel.ProvideMenuItems(point));
                    menuItems.AddRange(AssetSessionStatics.TrailCollectionViewModel.ProvideMenuItems(point));
                    menuItems.AddRange(AssetSessionStatics.RouteCollectionViewModel.ProvideMenuItems(point));
                    menuItems.Add(new Separator());
                    menuItems.Add(new MenuItem()
                    {
                        Header = "Export",
                        Command = ApplicationCommands.Save,
                        Icon = new Image { Source = new BitmapImage(new Uri("/Icons/Export.png", UriKind.Relative)) }
                    });
                    menuItems.Add(new Separator());

                    // Crop appears only when there is both a selection and a drawn selection box.
                    if (CanCrop())
                    {
                        menuItems.Add(new MenuItem
                        {
                            Command = RoutedUICommands.Crop,
                            Icon = new Image { Source = new BitmapImage(new Uri("/Icons/crop-2x.png", UriKind.Relative)) }
                        });
                    }

                    menuItems.Add(new MenuItem
                    {
                        Command = ApplicationCommands.Delete,
                        Icon = new Image { Source = new BitmapImage(new Uri("/Icons/xmark.png", UriKind.Relative)) }
                    });
                    // The early return keeps the general map entries out of the asset menu.
                    return menuItems;
                }
            }

            if (IsEditingRoute)
                return editingRouteViewModel.ProvideMenuItems(point);

            menuItems.Add(new MenuItem
            {
                Header = MenuText.ShowNearby(),
                Command = new DelegateCommand(context.ShowNearby),
                Icon = new Image { Margin = new Thickness(-1), Source = new BitmapImage(new Uri("/Icons/FlaggedCoord-2x.png", UriKind.Relative)) }
            });
            menuItems.Add(new MenuItem
            {
                Icon = new Image { Margin = new Thickness(-2), Source = new BitmapImage(new Uri("/Icons/DownloadCloud-2x.png", UriKind.Relative)) },
                Header = MenuText.DownloadMapTiles(),
                Command = new DelegateCommand(DelegateCache.Instance.ShowTileDownload)
            });
            menuItems.Add(new Separator());

            var showDisplayOnNavPoints = new MenuItem
            {
                Header = MenuText.LockWaypoints(),
                IsCheckable = true,
            };
            // The check state is bound two ways to LockWaypoints on this view model, so ticking
            // the item writes through to the waypoint collection.
            showDisplayOnNavPoints.SetBinding(MenuItem.IsCheckedProperty, new Binding("LockWaypoints") { Source = this });
            menuItems.Add(showDisplayOnNavPoints);
            // The clipboard is parsed while the menu is built; the paste entry is added only if
            // that parse succeeds.
            if (CanPaste())
            {
                menuItems.Add(new Separator());
                menuItems.Add(new MenuItem
                {
                    Command = ApplicationCommands.Paste,
                    Icon = new Image { Source = new BitmapImage(new Uri("/Icons/clipboard.png", UriKind.Relative)) },

                });
            }
            menuItems.Add(new Separator());

            // Application-wide entries supplied by the current context always come last.
            foreach (var maker in AppContext.GetCurrent().GetMenuItems())
            {
                menuItems.Add(maker);
            }

            return menuItems;
        }

        public bool LockWaypoints
        {
            get => AssetSessionStatics.WaypointCollectionViewModel.LockWaypoints;
            // The value is stored on the waypoint collection; this class only raises its own
            // change notice so that the menu binding updates.
            set
            {
                AssetSessionStatics.WaypointCollectionViewModel.LockWaypoints = value;
                OnPropertyChanged("LockWaypoints");
            }
        }

        public void ZoomToExtent(GeographicExtent extent, double marginInDegrees)
        {
            // A null extent leaves the view unchanged. Example: longitudes -1 to 1 with a margin
            // of 1/300 give about -1.00333 to 1.00333; latitudes widen the same way.
            if (extent != null)
            {
                VisualProvider.DesiredExtent = new GeographicExtent
                {
                    MaxLongitude = extent.MaxLongitude + marginInDegrees,
                    MinLongitude = extent.MinLongitude - marginInDegrees,
                    MaxLatitude = extent.MaxLatitude + marginInDegrees,
                    MinLatitude = extent.MinLatitude - marginInDegrees
                };
            }
        }

        public bool ShowMeasureHeight { get { return false; } }

        public bool ShowDraw
        {
            get { return showDraw; }
            set
            {
                showDraw = value;
                OnPropertyChanged("ShowDraw");
            }
        }

        public PlotterMouseMode VisualPlotterMouseMode
        {
            get { return mouseMode; }
            // SelectedMouseModeImage is derived from this mode, so its change is raised as well.
            set
            {
                mouseMode = value;
                OnPropertyChanged("VisualPlotterMouseMode");
                OnPropertyChanged("SelectedMouseModeImage");
            }
        }

        public string SelectedMouseModeImage
        {
            get {
                // Select, Calibrate and MeasureHeight share the arrow icon. Any mode not listed
                // throws, so a new enum member needs a case here.
                switch (VisualPlotterMouseMode)
                {
                    case PlotterMouseMode.Select:
                    case PlotterMouseMode.Calibrate:
                    case PlotterMouseMode.MeasureHeight:
                        return "/Icons/arrow-pointer-32.png";
                    case PlotterMouseMode.Move:
                        return "/Icons/hand-32.png";
                    case PlotterMouseMode.Zoom:
                        return "/Icons/magnifying-glass-plus-32.png";
                    case PlotterMouseMode.RegionSelect:
                        return "/Icons/vector-square-32.png";
                    case PlotterMouseMode.DropPin:
                        return "/Icons/map-pin-1-32.png";
                    case PlotterMouseMode.Ruler:
                        return "/Icons/ruler-32.png";
                    case PlotterMouseMode.Draw:
                        return "/Icons/Drawing.png";
                    case PlotterMouseMode.DefineMap:
                        return "/Icons/explore-32.png";
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
        }

        /// <summary>
        /// Returns the mode that was active before the change. Example: from Select,
        /// SetMouseMode(Draw) returns Select, and RestoreMouseMode goes back to Select. A second
        /// call such as SetMouseMode(Ruler) would make Draw the mode to restore.
        /// </summary>
        public PlotterMouseMode SetMouseMode(PlotterMouseMode mode)
        {
            priorMouseMode = VisualPlotterMouseMode;
            VisualPlotterMouseMode = mode;
            return priorMouseMode;
        }

        public bool SelectionEnabled { get => selectionEnabled; set { selectionEnabled = value; OnPropertyChanged("SelectionEnabled"); } }

        public void RestoreMouseMode()
        {
            VisualPlotterMouseMode = priorMouseMode;
        }

        /// <summary>
        /// The steps run in order: set the draw mode, route map mouse events to the route view
        /// model, add the edit layer at 600, then swap the selection manager. The main manager is
        /// kept in hiddenSelMgr, and the new one spans only the route and its waypoint holder, so
        /// that clicks select route points. EndRouteEdit reverses each of these steps.
        /// </summary>
        public void BeginRouteEdit(EditingRouteViewModel routeViewModel)
        {
            ShowDraw = true;
            SetMouseMode(PlotterMouseMode.Draw);
            editingRouteViewModel = routeViewModel;
            (Application.Current.MainWindow as MainWindow2).SetAutoHideState(true);
            VisualProvider.GeoPlotterVisualMouseDown += new MouseDownHandler(routeViewModel.GeoPlotterVisualMouseDown);
            VisualProvider.GeoPlotterVisualMouseUp += new MouseUpHandler(routeViewModel.GeoPlotterVisualMouseUp);
            VisualProvider.GeoPlotterVisualMouseMoved += new MouseMoveHandler(routeViewModel.GeoPlotterVisualMouseMoved);
            VisualProvider.GeoPlotterVisualMouseLeave += new MouseLeaveHandler(routeViewModel.GeoPlotterVisualMouseLeave);

            routeEditLayer = new RouteEditLayer(routeViewModel);
            layerStack.Add(600, routeEditLayer);
            hiddenSelMgr = SelectionManager;
            editSelMgr = new AssetSelectionManager(new List<ISelectableHolder>
            {
                routeViewModel,
                routeViewModel.ExtantWaypointSelectableItemsHolder
            });
            AssetSessionStatics.SetEditingRoute(routeViewModel);
            // Turning selection off also makes ProvideMenuItems hand the menu to the editing view
            // model.
            SelectionEnabled = false;
            SelectionManager = editSelMgr;

            VisualProvider.SetSelectionManager(editSelMgr);
            AppContext.GetCurrent().EnterEditMode();
            IsEditingRoute = true;
        }

        /// <summary>
        /// The mode, edit state, auto-hide state and edit layer are reset before the null check, so
        /// they are reset even when no route view model is passed.
        /// </summary>
        public void EndRouteEdit(EditingRouteViewModel routeViewModel)
        {
            ShowDraw = false;
            RestoreMouseMode();
            AppContext.GetCurrent().ExitEditMode();
            (Application.Current.MainWindow as MainWindow2).SetAutoHideState(false);
            if (routeEditLayer != null)
                layerStack.Remove(routeEditLayer);
            if (routeViewModel == null)
                return;
            // Removing works with freshly made delegates because delegate equality compares the
            // target and the method, so these match the handlers added in BeginRouteEdit.
            VisualProvider.GeoPlotterVisualMouseDown -= new MouseDownHandler(routeViewModel.GeoPlotterVisualMouseDown);
            VisualProvider.GeoPlotterVisualMouseUp -= new MouseUpHandler(routeViewModel.GeoPlotterVisualMouseUp);
            VisualProvider.GeoPlotterVisualMouseMoved -= new MouseMoveHandler(routeViewModel.GeoPlotterVisualMouseMoved);
            VisualProvider.GeoPlotterVisualMouseLeave -= new MouseLeaveHandler(routeViewModel.GeoPlotterVisualMouseLeave);

            layerStack.Remove(routeEditLayer);

            // The provider and SelectionManager get back the manager saved by BeginRouteEdit, and
            // the edit-only manager is released.
            VisualProvider.SetSelectionManager(hiddenSelMgr);
            editSelMgr = null;
            SelectionManager = hiddenSelMgr;

            hiddenSelMgr = null;
            routeEditLayer = null;
            AssetSessionStatics.SetEditingRoute(null);
            SelectionEnabled = true;
            editingRouteViewModel = null;
            IsEditingRoute = false;
        }

        private bool IsCommittable()
        {
            return IsEditingRoute || IsCreatingRouteFromTrail;
        }

        /// <summary>
        /// A route edit takes precedence: when both modes are somehow active, only the route edit
        /// is cancelled.
        /// </summary>
        private void CancelEdit()
        {
            if (IsEditingRoute)
            {
                AssetSessionStatics.RouteCollectionViewModel.CancelRouteEdit();
            }
            else if (IsCreatingRouteFromTrail)
            {
                EndRouteFromTrail();
            }
        }

        private void CommitEdit()
        {
            if (IsEditingRoute)
            {
                // Committing a route edit goes through the route collection. A route from a trail
                // is first added as a route and then its overlay is torn down.
                AssetSessionStatics.RouteCollectionViewModel.CommitRouteEdit();
            }
            else if (IsCreatingRouteFromTrail)
            {
                AssetSessionStatics.RouteCollectionViewModel.AddRouteFromTrail(routeFromTrailViewModel);
                EndRouteFromTrail();
            }
        }

        public void BeginRouteFromTrail(TrailViewModel trail)
        {
            // Opens the route-from-trail mode with a fresh TrailRouteViewModel built from the
            // trail with 1.0 as its second argument.
            StartRouteFromTrail(new TrailRouteViewModel(trail, 1.0));
        }

        /// <summary>
        /// The mode is defined by RouteFromTrailViewModel being set; StartRouteFromTrail and
        /// EndRouteFromTrail are the places that set and clear it.
        /// </summary>
        public bool IsCreatingRouteFromTrail { get { return RouteFromTrailViewModel != null; } }

        public TrailRouteViewModel RouteFromTrailViewModel
        {
            get { return routeFromTrailViewModel; }
            set { routeFromTrailViewModel = value; OnPropertyChanged("RouteFromTrailViewModel"); }
        }

        public void StartRouteFromTrail(TrailRouteViewModel route)
        {
            // Starting twice throws; EndRouteFromTrail must be called before another start.
            if (RouteFromTrailViewModel != null)
                throw new Exception(StringResources.Get(997656350));

            AssetSessionStatics.SetRouteFromTrailMode(true);
            SelectionEnabled = false;

            RouteFromTrailViewModel = route;
            routeFromTrailOverlay = new RouteFromTrailOverlay(route);

            // The overlay is wrapped in its own LayerStack, added to the provider at 40000 rather
            // than to the main stack, so that removing it leaves the asset layers untouched.
            routeFromTrailLayers = new LayerStack();
            routeFromTrailLayers.Add(1, routeFromTrailOverlay);

            VisualProvider.AddLayerItem(40000, routeFromTrailLayers);

            // Both derived properties depend on RouteFromTrailViewModel, so their changes are
            // raised here explicitly.
            OnPropertyChanged("IsCreatingRouteFromTrail");
            OnPropertyChanged("IsEditingComponent");
            // Zooms to the route's extent with a margin of 1/300 degree on each side.
            ZoomToExtent(route.Extent, 1.0 / 300);
        }

        public void EndRouteFromTrail()
        {
            // Ending when the mode is not active throws, so a second EndRouteFromTrail call fails.
            if (RouteFromTrailViewModel == null)
                throw new Exception(StringResources.Get(997656405));

            AssetSessionStatics.SetRouteFromTrailMode(false);
            SelectionEnabled = true;

            VisualProvider.RemoveLayerItem(routeFromTrailLayers);
            routeFromTrailLayers = null;

            routeFromTrailOverlay = null;

            RouteFromTrailViewModel = null;

            OnPropertyChanged("IsCreatingRouteFromTrail");
            OnPropertyChanged("IsEditingComponent");
        }

        public LorroZo.ViewModels.TrackViewModel TrackViewModel
        {
            get { return trackViewModel; }
            set { trackViewModel = value; OnPropertyChanged("TrackViewModel"); }
        }

        public SonarViewerModel SonarViewerViewModel
        {
            get { return sonarViewerViewModel; }
            set
            {
                sonarViewerViewModel = value;
                // Setting a model turns HasSonar on; setting null leaves HasSonar as it was.
                if (value != null)
                    HasSonar = true;
                OnPropertyChanged("ViewModelForViewer");
            }
        }

        public bool HasSonar
        {
            get { return hasSonar; }
            set { hasSonar = value; OnPropertyChanged("HasSonar"); }
        }

        public bool ShowSonar
        {
            get { return showSonar; }
            set
            {
                showSonar = value;
                // The overlay is updated before the change notice goes out, so bound controls see
                // the overlay already in its new state.
                SetSonarVisible(showSonar);
                OnPropertyChanged("ShowSonar");
            }
        }

        public void SetSonarVisible(bool show)
        {
            // Showing again while an overlay exists does nothing. The overlay keeps the
            // SonarViewerViewModel it was built with until it is hidden and shown again.
            if (show && sonarOverlay == null)
            {
                sonarOverlay = new SonarOverlay(SonarViewerViewModel);
                VisualProvider.AddLayerItem(50000, sonarOverlay);
            }
            else if (!show)
            {
                // Hiding when there is no overlay is a no-op apart from clearing the field.
                if (sonarOverlay != null)
                    VisualProvider.RemoveLayerItem(sonarOverlay);
                sonarOverlay = null;

            }

        }

        public bool ShowMap { get => showMap; set { showMap = value; OnPropertyChanged("ShowMap"); } }
        #endregion Commands

        #region Command implementations
        private bool CanExecuteEdit(object parameter)
        {
            return CanEdit();
        }

        private void ExecuteEdit(object parameter)
        {
            EditSelection();
        }

        private bool CanExecuteDelete(object parameter)
        {
            // Deletion is blocked while a route is built from a trail, even when assets are
            // selected.
            return IncludesExtPlusAndOrInfoVis() && !IsCreatingRouteFromTrail;
        }

        private void ExecuteDelete(object parameter)
        {
            DeleteSelection();
        }

        private bool CanExecuteSave(object parameter)
        {
            return IncludesExtPlusAndOrInfoVis();
        }

        private void ExecuteSave(object parameter)
        {
            ExportSelection();
        }

        private bool CanExecuteCopy(object parameter)
        {
            return IncludesExtPlusAndOrInfoVis();
        }

        private void ExecuteCopy(object parameter)
        {
            Copy();
        }

        private bool CanExecutePaste(object parameter)
        {
            return CanPaste();
        }

        private void ExecutePaste(object parameter)
        {
            Paste();
        }

        private void ExecuteSelectAll(object parameter)
        {
            SelectAll();
        }

        private bool CanExecuteCancelEdit(object parameter)
        {
            return IsCommittable();
        }

        private void ExecuteCancelEdit(object parameter)
        {
            CancelEdit();
        }

        private bool CanExecuteCommitEdit(object parameter)
        {
            return IsCommittable();
        }

        private void ExecuteCommitEdit(object parameter)
        {
            CommitEdit();
        }

        private bool CanExecuteCrop(object parameter)
        {
            return CanCrop();
        }

        private void ExecuteCrop(object parameter)
        {
            CropSelection();
        }
        #endregion Command implementations

        private sealed partial class DelegateCache
        {
            /// <summary>
            /// One shared instance supplies the delegates bound to commands and events, so every
            /// binding uses the same object.
            /// </summary>
            public static readonly DelegateCache Instance = new DelegateCache();
        }

        private sealed partial class MenuContext
        {
            /// <summary>
            /// The map point where the context menu was opened, set when the menu is built.
            /// </summary>
            public Point location;
        }
    }
}
