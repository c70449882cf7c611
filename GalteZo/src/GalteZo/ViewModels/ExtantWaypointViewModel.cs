/*
 * Wraps an existing waypoint as a point of a route being edited. It joins multi-selection but
 * cannot be dragged, and editing it defers to the route's selected-assets editor.
 */
namespace GalteZo.ViewModels
{
    public class ExtantWaypointViewModel : RoutePointViewModel
    {
         public EditingRouteViewModel EditingRouteViewModel { get; }

        public ExtantWaypointViewModel(EditingRouteViewModel route, WaypointViewModel waypoint) : base(waypoint)
        {
            EditingRouteViewModel = route;
            CanMultiSelect = true;
            CanDrag = false;
        }

        public override void Edit()
        {
            EditingRouteViewModel.EditSelectedAssets();
        }
    }
}
