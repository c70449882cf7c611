/*
 * Dialog view model for editing one or more existing route points together. OK passes the form
 * values and the list being edited to one undoable update command on the route, then closes the
 * dialog.
 */
using System.Collections.Generic;
using GalteZo.ViewModels.Commands;


namespace GalteZo.ViewModels
{
    public class RoutePointEditViewModel : WaypointEditDialogViewModel
    {
        private readonly EditingRouteViewModel _editingRoute;
        #region Title

        public override string Title
        {
            // Two points give "Edit 2 Route Points" and one gives "Edit 1 Route Point". A null
            // list leaves the count blank and adds no plural.
            get { return $"Edit {_waypoints?.Count} Route Point{(_waypoints?.Count > 1 ? "s" : "")}"; }
        }

        #endregion

        public RoutePointEditViewModel(EditingRouteViewModel editingRoute, List<WaypointViewModel> waypoints) : base(waypoints)
        {
            _editingRoute = editingRoute;
            // Renumbering is hidden for route points.
            ShowWaypointRenumber = false;
        }

        /// <summary>
        /// Form fields are passed through unchanged, including nullable ones, so the command
        /// decides which of them to apply. The symbol is null when no symbol is selected. The last
        /// argument is false when IsWaypoint is set and null otherwise.
        /// </summary>
        protected override void OK()
        {
            UndoManager.Instance.ExecuteCommand(
                    new UpdateRoutePointsCommand(
                        _editingRoute,
                        _waypoints,
                        DisplayStatus,
                        Latitude,
                        Longitude,
                        Depth,
                        Name,
                        WaypointSymbolSelectorViewModel.Symbol?.Symbol,
                        WaypointSymbolSelectorViewModel.ColourId,
                        Time,
                        ProximityAlarm,
                        Description,
                        IsWaypoint ? false : (bool?)null));

            DialogResult = true;
        }
    }
}
