/*
 * Manages the collection of routes, including selection, the one-at-a-time route editing session,
 * creating routes, converting trails into routes, context menus and reversing routes. EditRoute
 * opens a session by marking the route as editing and adding an editing layer to the main display.
 * CancelEditingRoute and CommitEditingRoute remove that layer and clear EditingRoute. The
 * _newRoute field holds a placeholder route that NewAsset added straight to the collection.
 * Cancelling deletes the placeholder. Committing replaces it with an AddRoutesCommand, so every
 * lasting change goes through UndoManager.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using LorroZo.Models.GPSAssets;
using LorroZo.Models.GPSAssets.Routes;
using LorroZo.Models.GPSAssets.Trails;
using LorroZo.Models.GPSAssets.Waypoints;
using GalteZo.Commands;
using LorroZo.Core.Geo.Operations;
using GalteZo.Controls;
using GalteZo.Core;
using GalteZo.UserSettings;
using GalteZo.ViewModels.Commands;
using Route = LorroZo.Models.GPSAssets.Routes.Route;

namespace GalteZo.ViewModels
{
    public class RouteCollectionViewModel : GpsAssetCollectionViewModel<RouteViewModel>
    {
        private RoutesToolBarEditControlViewModel _routesToolBarEditControlViewModel;
        private RouteViewModel _selectedRoute;
        private EditingRouteViewModel _editingRoute;
        private Route _newRoute;
        public RouteCollectionViewModel(GpsAssetCollection routeCollection) : base(routeCollection)
        {
            // SelectedRoute is set only while exactly one asset is selected; with none or several
            // it is null.
            AssetSelectionChanged += (sender, args) =>
            {
                SelectedRoute = SelectedAssets.Count == 1 ? SelectedAssets[0] : null;
            };

            // Cancel and commit are enabled only while a session is open, which protects
            // CommitEditingRoute from being reached with a null EditingRoute.
            CommandSink.RegisterCommand(RoutedUICommands.CancelEdit, p=>IsEditingRoute, p => CancelEditingRoute());
            CommandSink.RegisterCommand(RoutedUICommands.CommitEdit, p=>IsEditingRoute, p => CommitEditingRoute());
            AssetSelectionChanged += RouteCollectionViewModel_AssetSelectionChanged;
        }

        private void RouteCollectionViewModel_AssetSelectionChanged(object sender, GeoPlotter.AssetSelectionChangedEventArgs e)
        {
            NotifyPropertyChanged("EditMenuBarHeader");

            // A fresh toolbar view model is built on each selection change, so it reflects the
            // current selection. The Visible item in the context menu binds to it.
            if (SelectedAssets.Count > 0)
            {
                RoutesToolBarEditControlViewModel = new RoutesToolBarEditControlViewModel(this);
            }
            else
            {
                RoutesToolBarEditControlViewModel = null;
            }
        }

        #region Notifiers

        public RoutesToolBarEditControlViewModel RoutesToolBarEditControlViewModel
        {
            get => _routesToolBarEditControlViewModel;
            private set
            {
                _routesToolBarEditControlViewModel = value;
                NotifyPropertyChanged("RoutesToolBarEditControlViewModel");
            }
        }

        public RouteViewModel SelectedRoute
        {
            get => _selectedRoute;
            set
            {
                _selectedRoute = value;
                NotifyPropertyChanged("SelectedRoute");

            }
        }
        public override string Header => Assets.Count == 1 ? $"{Assets.Count} Route" : $"{Assets.Count} Routes";
        public string EditMenuBarHeader => SelectedAssets.Count == 1
            ? $"{SelectedAssets.Count} Route Selected"
            : $"{SelectedAssets.Count} Routes Selected";

        #endregion Notifiers

        /// <summary>
        /// The assets argument is ignored; only a single selected route is edited.
        /// </summary>
        public override void EditAssets(IEnumerable<RouteViewModel> assets)
        {
            if(SelectedAssets.Count == 1)
                EditRoute(SelectedAssets[0]);
        }

        public override bool CanEditAssets()
        {
            return SelectedAssets.Count == 1;
        }

        public void EditRoute(RouteViewModel route, bool isNewRoute = false)
        {
            // Only one route can be edited at a time; a second request while editing is dropped.
            if(IsEditingRoute)
                return;

            route.IsEditing = true;
            EditingRoute = new EditingRouteViewModel(route);
            MainDisplayViewModel.Instance.AddRouteEditingLayer(EditingRoute);
        }

        public void CancelEditingRoute()
        {
            if(EditingRoute == null)
                return;

            MainDisplayViewModel.Instance.RemoveRouteEditingLayer(EditingRoute);
            EditingRoute.RouteViewModel.IsEditing = false;
            // A placeholder from NewAsset is deleted outright rather than through UndoManager,
            // because it was added without an undo entry either.
            if (_newRoute != null)
            {
                DeleteAssets(new List<Route>{_newRoute});
                _newRoute = null;
            }
            EditingRoute = null;
        }

        public void CommitEditingRoute()
        {
            MainDisplayViewModel.Instance.RemoveRouteEditingLayer(EditingRoute);

            EditingRoute.RouteViewModel.IsEditing = false;
            if (_newRoute != null)
            {
                // We will execute a new route command
                // This is actually very similar to the Edit Route command, but works on a newly created route (which is already in the collection)
                DeleteAssets(new List<Route> { _newRoute });

                // The committed route gets a new GUID, not the placeholder's, along with the
                // edited name, points and visibility.
                var newRoute = new Route(
                    EditingRoute.Name,
                    Guid.NewGuid(), 
                    EditingRoute.RoutePoints.Select(p=>p.WaypointViewModel.Model), // need to directly supply WaypointModels, because otherwise
                    null)                                                          // they will be converted to view models from raw waypoints
                    {Visible = EditingRoute.Visible};

                UndoManager.Instance.ExecuteCommand(new AddRoutesCommand(this, newRoute));
            }
            else
            {
                UndoManager.Instance.ExecuteCommand(new EditRouteCommand(EditingRoute, _newRoute != null));
            }

            // Both fields are cleared so the next NewAsset or EditRoute call starts a fresh
            // session.
            EditingRoute = null;
            _newRoute = null;
        }

        public bool IsNotEditingRoute => !IsEditingRoute;
        public bool IsEditingRoute => EditingRoute != null;

        public EditingRouteViewModel EditingRoute
        {
            get => _editingRoute;
            set
            {
                // IsEditingRoute and IsNotEditingRoute are derived from this field, so all three
                // notifications must be raised together.
                _editingRoute = value;
                NotifyPropertyChanged("EditingRoute");
                NotifyPropertyChanged("IsEditingRoute");
                NotifyPropertyChanged("IsNotEditingRoute");
            }
        }


        public override void NewAsset()
        {
            // The placeholder is added without UndoManager and then found again by GUID. The
            // collection wraps each route in its own view model, and the session needs that view
            // model.
            _newRoute = new Route("NewRoute", Guid.NewGuid(), null, null) { Visible = true };
            AddAssets(new List<Route> {_newRoute});
            var viewModel = Assets.FirstOrDefault(p => p.Model.GUID == _newRoute.GUID);
            EditRoute(viewModel);
        }

        /// <summary>
        /// A new command object is made on each read. It stays disabled while any session is open.
        /// </summary>
        public ICommand NewRouteCommand => new DelegateCommand(foo => NewAsset(), p => EditingRoute == null);


        public void CreateRoute(List<WaypointViewModel> waypoints)
        {

            // Route point view models are built here only so the dialog can show bearings and
            // distances; the route that is stored uses the original waypoint models.
            var routePoints = waypoints.Select(waypoint => new RoutePointViewModel(waypoint)).ToList();
            RouteViewModel.UpdateBearingsAndDistances(routePoints);

            NewRouteConfirmationViewModel viewModel = new NewRouteConfirmationViewModel("NewRoute", routePoints);
            var popup = new NewRouteConfirmationDialog() { DataContext = viewModel, Owner = Application.Current.MainWindow, WindowStartupLocation = WindowStartupLocation.CenterOwner};
            var result = popup.ShowDialog();

            // ShowDialog returns a nullable bool, so a closed or cancelled dialog (false or null)
            // adds nothing.
            if (result == true)
            {
                UndoManager.Instance.ExecuteCommand(new AddRoutesCommand(this, new Route(viewModel.Name, Guid.NewGuid(),waypoints.Select(p=>p.Model).ToList(), null){Visible = viewModel.Visible}));
            }
        }

        public void CommitConvertedTrail(RouteFromTrailViewModel routeFromTrailViewModel)
        {
            var routePointIndex = 0;
            // Each kept trail point becomes a new route-point-only waypoint named after the route
            // with a counter that starts at 1, e.g. "Lake1", "Lake2".
            UndoManager.Instance.ExecuteCommand(new AddRoutesCommand(this, new Route(routeFromTrailViewModel.Name,Guid.NewGuid(),
                routeFromTrailViewModel.RoutePoints.Select(p => new Waypoint(routeFromTrailViewModel.Name + (++routePointIndex), Guid.NewGuid(), null) { Latitude = p.Latitude, Longitude = p.Longitude, IsRoutePointOnly = true, DepthCm = p.Depth}), null){Visible = true}));
        }


        public override IEnumerable<object> ProvideMenuItems(LorroZo.Core.Geo.Geometry.Point mousePosition)
        {
            var items = new List<object>();

            // With nothing selected the menu is empty, and the base items are not added either.
            if (!SelectedAssets.Any())
                return items;

            var visibleMenuItem = new MenuItem { Header = "Visible", IsCheckable = true };
            visibleMenuItem.SetBinding(MenuItem.IsCheckedProperty, new Binding("Visible") { Source = RoutesToolBarEditControlViewModel });
            items.Add(visibleMenuItem);

            items.Add(new MenuItem { Icon = new Image { Source = new BitmapImage(new Uri("pack://application:,,,/Resources/Images/RefreshN50.png")) }, Header = "Reverse Route" + (SelectedAssets.Count() > 1 ? "s" : string.Empty), Command = new DelegateCommand(p => ReverseSelectedRoutes()) });
            items.Add(new Separator());

            foreach (var item in base.ProvideMenuItems(mousePosition))
            {
                items.Add(item);
            }

            if (mousePosition != null)
            {
                // When the menu opens at a mouse position and the overall selection mixes asset
                // types, all route items move into a "Selected Routes" submenu, which keeps them
                // apart from the menus of other asset types.
                var types = MainDisplayViewModel.Instance.SelectionManager.SelectedAssets.Select(p => p.GetType()).Distinct();
                if (types.Count() > 1)
                {
                    var selectedAssetsMenu = new MenuItem { Header = "Selected Routes" };
                    foreach (var item in items)
                    {
                        selectedAssetsMenu.Items.Add(item);
                    }
                    return new List<object> { selectedAssetsMenu };
                }
            }
            return items;
        }

        public void ReverseSelectedRoutes()
        {
            // Non-route assets in the shared selection are filtered out, so a mixed selection
            // reverses only its routes, as one undoable command.
            var selectedRoutes = MainDisplayViewModel.Instance.SelectionManager.SelectedAssets.Where(p => p is RouteViewModel);
            UndoManager.Instance.ExecuteCommand(new ReverseRouteCommand(selectedRoutes.Cast<RouteViewModel>()));
        }

        public ICommand ReverseRoutesCommand => new DelegateCommand(p => ReverseSelectedRoutes(), p => AssetsSelected);

    }
}
