/*
 * Keeps an editable working copy of a route. The constructor wraps each route waypoint, after
 * Clone(), as a route point in RoutePoints, and wraps every workspace waypoint that is neither in
 * the route nor route-point-only as an offer in Waypoints. Map mouse events move an insertion
 * anchor in NodeInsertPositionViewModel and hand insertions and deletions to UndoManager as
 * commands. InsertRoutePoint, AddItemsWithIndices and DeleteRoutePoints are the mutators: each
 * keeps RoutePoints, the nearest-node grid, the anchor, the composite extent and the per-point
 * bearings and distances in step, then raises VisualAssetChanged. Commit and cancel are passed on
 * to the route collection view model through the command sink.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using LorroZo.Core.Geo.Geometry;
using LorroZo.Core.Geo.Operations;
using LorroZo.Models.GPSAssets.GPSAssetSourceInformation;
using LorroZo.Models.GPSAssets.Waypoints;
using GalteZo.Commands;
using GalteZo.Controls;
using GalteZo.Core;
using GalteZo.GeoPlotter;
using GalteZo.Models;
using GalteZo.Properties;
using GalteZo.ViewModels.Commands;
using VMCommanding;

namespace GalteZo.ViewModels
{
    public class EditingRouteViewModel : VisualAsset, ISelectableItemsHolder, IContextMenuItemProvider
    {
        #region Fields

        private RoutePointToolBarEditControlViewModel _routePointToolbarEditControlViewModel;
        /// <summary>
        /// Lookup structure for finding the route point nearest the cursor; every mutator below
        /// adds or removes points here alongside RoutePoints, or hover results would point at stale
        /// nodes.
        /// </summary>
        private readonly EditingRouteNodeGrid _editingRouteNodeGrid;
        private string _name;
        private bool _visible;
        /// <summary>
        /// Extent built over RoutePoints; mutators must call ExtentProvidersChanged or
        /// ExtentProviderAdded after changing the list so that Extent stays current.
        /// </summary>
        private readonly CompositeGeographicExtent _compositeExtent;
        /// <summary>
        /// Created on first read of SelectedAssets, so that property never returns null.
        /// </summary>
        private List<EditingRoutePointViewModel> _selectedAssets;
        #endregion Fields

        #region Properties

        public RoutePointToolBarEditControlViewModel RoutePointToolBarEditControlViewModel
        {
            get => _routePointToolbarEditControlViewModel;

            private set
            {
                _routePointToolbarEditControlViewModel = value;
                NotifyPropertyChanged("RoutePointToolBarEditControlViewModel");
            }
        }

        public string EditMenuBarHeader
        {
            get
            {
                // Only a count of exactly one uses the singular, so zero reads "0 Route Points
                // Selected".
                if (SelectedAssets.Count != 1)
                {
                    return $"{SelectedAssets.Count} Route Points Selected";
                }

                return $"{SelectedAssets.Count} Route Point Selected";
            }
        }

        public string Name
        {
            get => _name;

            set
            {
                _name = value;
                NotifyPropertyChanged("Name");
            }
        }

        public bool Visible
        {
            get => _visible;

            set
            {
                _visible = value;
                NotifyPropertyChanged("Visible");
            }
        }

        public Core.ObservableNotifiableCollection<EditingRoutePointViewModel> RoutePoints { get; }

        public Core.ObservableNotifiableCollection<ExtantWaypointViewModel> Waypoints { get; }

        public NodeInsertPositionViewModel NodeInsertPositionViewModel{ get; }

        public RouteViewModel RouteViewModel { get; }

        public CommandSink CommandSink { get; }
        public ExtantWaypointSelectableItemsHolder ExtantWaypointSelectableItemsHolder { get; }
        #endregion Properties

        #region Constructors

        public EditingRouteViewModel(RouteViewModel route)
        {
            RouteViewModel = route;
            Name = route.Name;
            Visible = route.Visible;

            NodeInsertPositionViewModel = new NodeInsertPositionViewModel(this, null, null);
            RoutePoints = new Core.ObservableNotifiableCollection<EditingRoutePointViewModel>();
            foreach (var routePoint in route.Model.Waypoints.Select(p => p.Clone() as Waypoint))
            {
                var viewModel = new EditingRoutePointViewModel(this, new WaypointViewModel(routePoint, WorkspaceViewModel.Instance.WaypointCollectionViewModel));
                RoutePoints.Add(viewModel);
            }

            Waypoints = new Core.ObservableNotifiableCollection<ExtantWaypointViewModel>();
            // Offers only waypoints whose GUID is not already in the route and that are not
            // flagged IsRoutePointOnly; the cast assumes every workspace asset is a Waypoint.
            foreach (var routeable in
                WorkspaceModel.Instance.Waypoints.Assets.Where(waypoint => route.Model.Waypoints.FirstOrDefault(q => q.GUID == waypoint.GUID) == null && (waypoint as Waypoint).IsRoutePointOnly == false ))
            {
                Waypoints.Add(new ExtantWaypointViewModel(this, new WaypointViewModel(routeable.Clone() as Waypoint, WorkspaceViewModel.Instance.WaypointCollectionViewModel)));
            }
            ExtantWaypointSelectableItemsHolder = new ExtantWaypointSelectableItemsHolder(Waypoints);

            // Runs before the extent is built and before the change handler is attached, so the
            // initial legs are filled in without raising VisualAssetChanged.
            UpdateBearingsAndDistances();
            _compositeExtent = new CompositeGeographicExtent(RoutePoints);

            // Reacts only to Latitude or Longitude changes; any other item property change is
            // ignored. A moved point recomputes every leg of the route, not just its two
            // neighbours.
            RoutePoints.ItemPropertyChanged += delegate(object sender, ItemPropertyChangedEventArgs args)
                                               {
                                                   if (args.PropertyName == "Latitude" || args.PropertyName == "Longitude")
                                                   {
                                                       UpdateBearingsAndDistances();
                                                       NotifyPropertyChanged("RoutePoints");
                                                       VisualAssetChanged?.Invoke(this);
                                                       _compositeExtent.ExtentProvidersChanged();
                                                   }
                                                       
                                               };

            _editingRouteNodeGrid = new EditingRouteNodeGrid(this);

            CommandSink = new CommandSink();
            // CanExecute rules: New, CancelEdit and CommitEdit are always enabled, Edit and Delete
            // need at least one selected point, GoToAsset needs exactly one.
            CommandSink.RegisterCommand(ApplicationCommands.New, p => true, p => NewNode());
            CommandSink.RegisterCommand(RoutedUICommands.Edit, p => SelectedAssets?.Count > 0, p => EditSelectedAssets());
            CommandSink.RegisterCommand(ApplicationCommands.Delete, p => AssetsSelected(), p => DeleteSelectedAssets());
            CommandSink.RegisterCommand(RoutedUICommands.GoToAsset, p => SelectedAssets?.Count == 1, p => GoToSelectedNode());

            CommandSink.RegisterCommand(RoutedUICommands.CancelEdit, p => true, p => WorkspaceViewModel.Instance.RouteCollectionViewModel.CancelEditingRoute());
            CommandSink.RegisterCommand(RoutedUICommands.CommitEdit, p => true, p => WorkspaceViewModel.Instance.RouteCollectionViewModel.CommitEditingRoute());
            // Every selection change rebuilds the toolbar view model and refreshes
            // EditMenuBarHeader.
            AssetSelectionChanged += RoutePoints_AssetSelectionChanged;
        }

        private void RoutePoints_AssetSelectionChanged(object sender, AssetSelectionChangedEventArgs e)
        {
            UpdateRoutePointToolBarEditControlViewModel();
        }

        private void UpdateRoutePointToolBarEditControlViewModel()
        {
            // A new toolbar view model for each selection change, or null when nothing is
            // selected.
            RoutePointToolBarEditControlViewModel = SelectedAssets.Count > 0 ? new RoutePointToolBarEditControlViewModel(this) : null;
            NotifyPropertyChanged("EditMenuBarHeader");
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// Fills each point's leg to the next point and copies the previous point's values as its
        /// leg from the previous point, using -1 where there is no neighbour. With A, B, C: A gets
        /// A→B as next and -1 as previous; B gets A→B as previous and B→C as next; C gets B→C as
        /// previous and -1 as next. The loop must run forward because point i reads what iteration
        /// i-1 wrote. An empty list does nothing, and a single point gets -1 in all four fields.
        /// </summary>
        public void UpdateBearingsAndDistances()
        {
            for (int i = 0; i < RoutePoints.Count; i++)
            {
                if (i == RoutePoints.Count - 1)
                {
                    RoutePoints[i].BearingNextPoint = -1;
                    RoutePoints[i].DistanceNextPointMetres = -1;
                }
                else
                {
                    RoutePoints[i].BearingNextPoint = DistanceCalculations.bearing_point_to_point_degrees(RoutePoints[i].Latitude, RoutePoints[i].Longitude, RoutePoints[i + 1].Latitude, RoutePoints[i + 1].Longitude);
                    RoutePoints[i].DistanceNextPointMetres = DistanceCalculations.DistancePointToPointMetres(RoutePoints[i], RoutePoints[i + 1]);
                }

                if (i > 0)
                {
                    RoutePoints[i].DistanceFromPreviousPointMetres = RoutePoints[i - 1].DistanceNextPointMetres;
                    RoutePoints[i].BearingFromPreviousPoint = RoutePoints[i - 1].BearingNextPoint;
                }
                else
                {
                    RoutePoints[i].DistanceFromPreviousPointMetres = -1;
                    RoutePoints[i].BearingFromPreviousPoint = -1;
                }
            }
        }

        /// <summary>
        /// Null if the composite extent has not been assigned.
        /// </summary>
        public override GeographicExtent Extent => _compositeExtent?.Extent;

        #endregion Methods

        #region ISelectableItemsHolder members

        public event EventHandler<AssetSelectionChangedEventArgs> AssetSelectionChanged;

        public List<EditingRoutePointViewModel> SelectedAssets => _selectedAssets ?? (_selectedAssets = new List<EditingRoutePointViewModel>());

        /// <summary>
        /// Replaces the selection. Cast throws if any item is not an EditingRoutePointViewModel.
        /// The last selected point becomes the insertion anchor; an empty selection leaves the
        /// anchor where it was. ContextMenu is re-raised because its items depend on the selection.
        /// </summary>
        public void SetSelectedItems(object sender, IEnumerable<VisualAsset> items)
        {
            SelectedAssets.Clear();
            SelectedAssets.AddRange(items.Cast<EditingRoutePointViewModel>());

            if (SelectedAssets.Count > 0)
            {
                InsertAfterRoutePoint = SelectedAssets[SelectedAssets.Count - 1];
            }

            AssetSelectionChanged?.Invoke(this, new AssetSelectionChangedEventArgs { Originator = sender, SelectedItems = items, AssetType = typeof(EditingRoutePointViewModel) });
            NotifyPropertyChanged("ContextMenu");
        }

        public IEnumerable<VisualAsset> SelectableItems => RoutePoints;

        public Type SelectableItemType => typeof(EditingRoutePointViewModel);

        #endregion ISelectableItemsHolder members

        #region IGeoPlotterVisualProvider and dependencies

        /// <summary>
        /// Clears the insertion preview once the cursor leaves the plot.
        /// </summary>
        public void GeoPlotterVisualMouseLeave(object sender, EventArgs args)
        {
            NodeInsertPositionViewModel.MousePosition = null;
        }

        /// <summary>
        /// Setting the anchor also sets NextNode to the point after it, or to null when it is the
        /// last point or null itself. For [A, B, C], anchoring B gives NextNode C, and anchoring C
        /// gives null.
        /// </summary>
        private EditingRoutePointViewModel InsertAfterRoutePoint
        {
            get => NodeInsertPositionViewModel.Node;

            set
            {
                NodeInsertPositionViewModel.Node = value;
                if (value == null)
                {
                    NodeInsertPositionViewModel.NextNode = null;
                    return;
                }

                NodeInsertPositionViewModel.NextNode = RoutePoints.IndexOf(value) == RoutePoints.Count - 1 ? null : RoutePoints[RoutePoints.IndexOf(value) + 1];
            }
        }

        public void GeoPlotterVisualMouseMoved(object sender, GeoPlotterMouseEventArgs args)
        {
            // The anchor follows the nearest node only while nothing is selected; with a selection
            // it stays on the last selected point.
            if (SelectedAssets.Count == 0)
            {
                _editingRouteNodeGrid.FindNearestNode(new Point(args.Latitude, args.Longitude), out var newNearest);
                if (newNearest != null)
                {
                    InsertAfterRoutePoint = newNearest;
                }
            }

            // The preview snaps to a hovered offered waypoint, is hidden over an existing route
            // point, and otherwise follows the cursor coordinates.
            if (args.MouseOverAsset?.GetType() == typeof(ExtantWaypointViewModel))
            {
                NodeInsertPositionViewModel.MousePosition = args.MouseOverAsset as ExtantWaypointViewModel;
            }
            else
            {
                NodeInsertPositionViewModel.MousePosition = args.MouseOverAsset?.GetType() == typeof(EditingRoutePointViewModel) ? null : new Point(args.Latitude, args.Longitude);
            }
        }

        public void GeoPlotterVisualMouseUp(object sender, GeoPlotterMouseEventArgs args)
        {
        }

        public void GeoPlotterVisualMouseDown(object sender, GeoPlotterMouseEventArgs args)
        {
            // Clicks on any asset other than an offered waypoint are ignored; empty map and
            // offered waypoints both insert.
            if (args.MouseOverAsset != null && args.MouseOverAsset.GetType() != typeof(ExtantWaypointViewModel))
            {
                return;
            }

            // With no anchor the point goes at Count-1; for four points that is index 3, just
            // before the last point, and an empty route gives 0. With an anchor at index 1 it goes
            // at 2; Math.Min keeps the index at or below Count.
            int index = NodeInsertPositionViewModel.Node == null ? Math.Max(0, RoutePoints.Count - 1) : Math.Min(RoutePoints.IndexOf(NodeInsertPositionViewModel.Node) + 1, RoutePoints.Count);
            EditingRoutePointViewModel newPoint = null;
            if (args.MouseOverAsset != null)
            {
                var waypoint = (args.MouseOverAsset as ExtantWaypointViewModel);
                // The GUID check means a waypoint already in the route is not added again, and the
                // click then does nothing.
                if (RoutePoints.FirstOrDefault(p => p.WaypointViewModel.Model.GUID == waypoint.WaypointViewModel.Model.GUID) == null)
                {
                    newPoint = new EditingRoutePointViewModel(this, waypoint.WaypointViewModel);
                    // The waypoint leaves the offer list here; DeleteRoutePoints puts matching
                    // waypoints back.
                    Waypoints.Remove(waypoint);
                    UndoManager.Instance.ExecuteCommand(new InsertRouteNodeCommand(this, newPoint, index));
                    MainDisplayViewModel.Instance.SelectionManager.Select(newPoint, false);
                }
            }
            else
            {
                // A new route-only point at the click position, named from the current count;
                // three points give "RoutePoint4".
                newPoint = new EditingRoutePointViewModel(this, new WaypointViewModel(new Waypoint($"RoutePoint{RoutePoints.Count + 1}", Guid.NewGuid()) { Latitude = args.Latitude, Longitude = args.Longitude, IsRoutePointOnly = true, Time = DateTimeOffset.UtcNow }, WorkspaceViewModel.Instance.WaypointCollectionViewModel));
                UndoManager.Instance.ExecuteCommand(new InsertRouteNodeCommand(this, newPoint, index));

                MainDisplayViewModel.Instance.SelectionManager.Select(newPoint, false);
            }
        }

        /// <summary>
        /// Backs the CanExecute of Delete.
        /// </summary>
        public bool AssetsSelected()
        {
            return SelectedAssets.Any();
        }

        #endregion IGeoPlotterVisualProvider and dependencies

        #region Routable Point Manipulation

        public void DeleteSelectedAssets()
        {
            // The live SelectedAssets list is passed to the delete command.
            UndoManager.Instance.ExecuteCommand(new DeleteRouteNodeCommand(this, SelectedAssets));
        }

        /// <summary>
        /// Runs in two passes: the first returns matching waypoints to the offer list, and the
        /// second removes each point from the list and the grid, clears the anchor if it pointed at
        /// the point, and drops it from the selection with its own selection event. Bearings,
        /// extent and VisualAssetChanged are then updated once for the whole batch.
        /// </summary>
        public void DeleteRoutePoints(IEnumerable<EditingRoutePointViewModel> points)
        {
            foreach (var point in points)
            {
                // Only points that match a saved waypoint which is not route-point-only go back to
                // the offer list, cloned as in the constructor.
                var extantWaypoint = WorkspaceViewModel.Instance.WaypointCollectionViewModel.Assets.FirstOrDefault(p => p.Model.GUID == point.WaypointViewModel.Model.GUID && !p.Model.IsRoutePointOnly);
                if (extantWaypoint != null)
                {
                    Waypoints.Add(new ExtantWaypointViewModel(this, new WaypointViewModel(extantWaypoint.Model.Clone() as Waypoint, WorkspaceViewModel.Instance.WaypointCollectionViewModel)));
                }
            }

            foreach (var point in points)
            {
                RoutePoints.Remove(point);
                _editingRouteNodeGrid.RemovePoint(point);
                if (InsertAfterRoutePoint == point)
                {
                    // The anchor must not keep referring to a point that has left RoutePoints.
                    InsertAfterRoutePoint = null;
                }

                if (SelectedAssets.Contains(point))
                {
                    SelectedAssets.Remove(point);
                    AssetSelectionChanged?.Invoke(this, new AssetSelectionChangedEventArgs { Originator = this, SelectedItems = SelectedAssets, AssetType = typeof(EditingRoutePointViewModel) });
                }
            }
            UpdateBearingsAndDistances();
            _compositeExtent.ExtentProvidersChanged();
            VisualAssetChanged?.Invoke(this);
        }

        /// <summary>
        /// SortedDictionary enumerates in ascending key order, so the anchor ends on the value with
        /// the largest key. Bearings and extent are refreshed once after all points are in the
        /// grid.
        /// </summary>
        public void AddItemsWithIndices(SortedDictionary<int, EditingRoutePointViewModel> indicesToRoutePoints)
        {
            RoutePoints.AddItemsWithIndices(indicesToRoutePoints);

            foreach (var point in indicesToRoutePoints.Values)
            {
                _editingRouteNodeGrid.AddPoint(point);
                InsertAfterRoutePoint = point;
            }

            UpdateBearingsAndDistances();
            _compositeExtent.ExtentProvidersChanged();
            VisualAssetChanged?.Invoke(this);
        }

        /// <summary>
        /// Inserts a single point. Because only one provider is new, the extent is told through
        /// ExtentProviderAdded rather than a full ExtentProvidersChanged, and the new point becomes
        /// the anchor.
        /// </summary>
        public void InsertRoutePoint(EditingRoutePointViewModel point, int index)
        {
            RoutePoints.Insert(index, point);
            _editingRouteNodeGrid.AddPoint(point);
            InsertAfterRoutePoint = point;
            UpdateBearingsAndDistances();
            _compositeExtent.ExtentProviderAdded(point);
            VisualAssetChanged?.Invoke(this);
        }

        public void EditSelectedAssets()
        {
            // The dialog edits the WaypointViewModels of the selected route points, not copies of
            // them.
            var vm = new RoutePointEditViewModel(this, new List<WaypointViewModel>(SelectedAssets.Select(asset => asset.WaypointViewModel).ToList()));
            var dialog = new WaypointQuickEditDlg
            {
                DataContext = vm,
                WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner,
                Owner = System.Windows.Application.Current.MainWindow
            };

            // The dialog's Delete button closes it marked Deleted; the points then go as with Delete.
            if (dialog.ShowDialog() == true && vm.Deleted)
                DeleteSelectedAssets();

            // Rebuilt after every dialog outcome so the toolbar shows the edited values.
            UpdateRoutePointToolBarEditControlViewModel();
        }

        /// <summary>
        /// Without a mouse position the new point goes after the last selected point, or at the end
        /// of the route. With one, it takes the click coordinates and the same index rule as a
        /// mouse-down. Otherwise it copies the selected point's position. The dialog's view model
        /// receives the index; this method inserts nothing itself.
        /// </summary>
        private void NewNode(Point mousePosition = null)
        {
            var selectedAsset = SelectedAssets.Count > 0 ? SelectedAssets[SelectedAssets.Count - 1] : null;
            var index = selectedAsset == null ? RoutePoints.Count : RoutePoints.IndexOf(selectedAsset) + 1;
            var newWaypoint = new Waypoint($"RoutePoint{RoutePoints.Count + 1}", Guid.NewGuid()) { IsRoutePointOnly = true };

            if (mousePosition != null)
            {
                newWaypoint.Latitude = mousePosition.Latitude;
                newWaypoint.Longitude = mousePosition.Longitude;
                index = NodeInsertPositionViewModel.Node == null ? Math.Max(0, RoutePoints.Count - 1) : Math.Min(RoutePoints.IndexOf(NodeInsertPositionViewModel.Node) + 1, RoutePoints.Count);
            }
            else if (selectedAsset!=null)
            {
                newWaypoint.Latitude = selectedAsset.Latitude;
                newWaypoint.Longitude = selectedAsset.Longitude;
            }

            var vm = new NewRoutePointViewModel(this, new WaypointViewModel(newWaypoint, WorkspaceViewModel.Instance.WaypointCollectionViewModel), index);
            var dialog = new WaypointQuickEditDlg
            {
                DataContext = vm,
                WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner,
                Owner = System.Windows.Application.Current.MainWindow
            };

            dialog.ShowDialog();
        }

        private void GoToSelectedNode()
        {
            // Checked again because the method can be reached without the command's CanExecute
            // guard.
            if (SelectedAssets.Count == 1)
                MainDisplayViewModel.Instance.ZoomToExtent(SelectedAssets[0].Extent);
        }

        #endregion Routable Point Manipulation

        #region IContextMenuItemProvider implementation

        /// <summary>
        /// Built fresh on every read, which is why SetSelectedItems raises a change for
        /// ContextMenu.
        /// </summary>
        public ContextMenu ContextMenu => new ContextMenuGenerator(this).GenerateMenu(null);

        /// <summary>
        /// Menu order: Edit and Delete when something is selected, then Insert, then Go To only for
        /// a menu without a mouse position and exactly one selection, then Save and Cancel.
        /// </summary>
        public IEnumerable<object> ProvideMenuItems(Point mousePosition)
        {
            var items = new List<object>();

            if (SelectedAssets.Count > 0)
            {
                var editItem = new MenuItem { Command = RoutedUICommands.Edit, Icon = new Image { Source = new BitmapImage(new Uri("pack://application:,,,/Resources/Images/Edit.png")) } };
                items.Add(editItem);
                var deleteItem = new MenuItem { Command = ApplicationCommands.Delete, Icon = new Image { Source = new BitmapImage(new Uri("pack://application:,,,/Resources/Images/Trash.png")) } };
                items.Add(deleteItem);
                items.Add(new Separator());
            }

            // The command captures mousePosition, so Insert uses the location where the menu was
            // opened.
            var newRoutePointDialogItem = new MenuItem
                                          {
                                              Header = Resources.EditRoute_InsertPoint,
                                              Command = new DelegateCommand(
                                                  p => NewNode(mousePosition)),
                                              Icon = new Image { Source = new BitmapImage(new Uri("pack://application:,,,/Resources/Images/Add.png")) }
                                          };
            items.Add(newRoutePointDialogItem);

            if (mousePosition == null && SelectedAssets.Count == 1)
            {
                items.Add(new Separator());
                var goToItem = new MenuItem { Command = RoutedUICommands.GoToAsset, Icon = new Image { Width = 16, Height = 16, Source = new BitmapImage(new Uri("pack://application:,,,/Resources/Images/goto20.png")) } };
                items.Add(goToItem);
            }

            items.Add(new Separator());

            var commitItem = new MenuItem { Command = RoutedUICommands.CommitEdit, Header = "Save Route Edits", Icon = new Image { Source = new BitmapImage(new Uri("pack://application:,,,/Resources/Images/Save23.png")) } };
            items.Add(commitItem);

            var cancelItem = new MenuItem { Command = RoutedUICommands.CancelEdit, Icon = new Image { Width = 16, Height = 16, Source = new BitmapImage(new Uri("pack://application:,,,/Resources/Images/Cancel50.png")) } };
            items.Add(cancelItem);

            return items;
        }

        #endregion IContextMenuItemProvider implementation
    }
}
