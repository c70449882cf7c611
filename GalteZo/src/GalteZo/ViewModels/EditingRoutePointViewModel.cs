/*
 * A route point shown while its route is being edited; it can join a multi-selection, and editing
 * it edits every asset the editing route has selected.
 */
namespace GalteZo.ViewModels;

public class EditingRoutePointViewModel : RoutePointViewModel
{
    public EditingRouteViewModel EditingRouteViewModel { get; }

    public EditingRoutePointViewModel(EditingRouteViewModel route, WaypointViewModel waypoint) : base(waypoint)
    {
        EditingRouteViewModel = route;
        CanMultiSelect = true;
    }

    public override void Edit()
    {
        EditingRouteViewModel.EditSelectedAssets();
    }
}
