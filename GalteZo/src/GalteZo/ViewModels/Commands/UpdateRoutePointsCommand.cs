/*
 * Applies the same set of field edits to several points of the route being edited, as one undoable
 * step. Each optional constructor argument is one field, and a null argument leaves that field
 * alone in both Execute and Restore. The constructor clones the given points' models as snapshots.
 * Both delegates use the snapshots' GUIDs to find the matching entries in the editing route's
 * RoutePoints and change those view models, not the ones passed in. Points whose GUID is no longer
 * in the route are skipped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LorroZo.Models.GPSAssets;
using LorroZo.Models.GPSAssets.Waypoints;
using static LorroZo.Models.GPSAssets.Waypoints.WaypointSymbols;
using GalteZo.Properties;

namespace GalteZo.ViewModels.Commands
{
    public class UpdateRoutePointsCommand : ModelCommand
    {
        /// <summary>
        /// Route whose RoutePoints list is searched by GUID on every Execute and Restore.
        /// </summary>
        private readonly EditingRouteViewModel _editingRoute;
        /// <summary>
        /// Snapshots supply both the GUIDs to look up and the old values that Restore writes back.
        /// </summary>
        private readonly List<Waypoint> _originalWaypoints;
        /// <summary>
        /// Holds the passed view models, but the delegates work from the snapshots instead.
        /// </summary>
        private readonly List<WaypointViewModel> _waypointViewModels;
        /// <summary>
        /// Each nullable field below means "set to this value" when it is non-null and "leave
        /// unchanged" when it is null, so no field can be cleared to null through this command.
        /// </summary>
        private readonly Waypoint.WaypointDisplayStatus? _displayStatus;
        private readonly double? _latitude;
        private readonly double? _longitude;
        private readonly double? _depth;
        private readonly string _name;
        private readonly eLowranceWaypointSymbol? _symbol;
        private readonly int? _colourId;
        private readonly DateTimeOffset? _time;
        private readonly float? _proximityAlarm;
        private readonly string _description;
        private bool? _isRoutePointOnly;

        /// <summary>
        /// Any combination of fields may be given. If all of them are null, Execute and Restore do
        /// nothing beyond the GUID lookups.
        /// </summary>
        public UpdateRoutePointsCommand(
            EditingRouteViewModel editingRoute,
            IEnumerable<WaypointViewModel> originalWaypoints,
            Waypoint.WaypointDisplayStatus? displayStatus = null,
            double? latitude = null,
            double? longitude = null,
            double? depth = null,
            string name = null,
            eLowranceWaypointSymbol? symbol = null,
            int? colourId = null,
            DateTimeOffset? time = null,
            float? proximityAlarm = null,
            string description = null,
            bool? isRoutePointOnly = null)
        {
            _editingRoute = editingRoute;
            _waypointViewModels = originalWaypoints.ToList();
            // Snapshots are taken here, before Execute runs, and Restore reads its old values from
            // them.
            _originalWaypoints = new List<Waypoint>(_waypointViewModels.Select(p => p.Model.Clone() as Waypoint));
            _displayStatus = displayStatus;
            _latitude = latitude;
            _longitude = longitude;
            _depth = depth;
            _name = name;
            _symbol = symbol;
            _colourId = colourId;
            _time = time;
            _proximityAlarm = proximityAlarm;
            _description = description;
            _isRoutePointOnly = isRoutePointOnly;
            Description = Resources.Waypoints_modify_waypoints;

            // Example: with only latitude 51.5 given, Execute sets Latitude to 51.5 on each
            // matching point. Restore later sets each point's Latitude back to that point's own
            // snapshot value and leaves all other fields untouched.
            Execute = () =>
            {
                // Get the actual editing route view models and update those instead
                foreach (var evm in _originalWaypoints.Select(waypoint => _editingRoute.RoutePoints.FirstOrDefault(p => p.WaypointViewModel.Model.GUID == waypoint.GUID)).Where(vm => vm != null))
                {
                    if (_displayStatus != null)
                    {
                        evm.WaypointViewModel.DisplayStatus = _displayStatus.Value;
                    }
                    if (_latitude != null)
                    {
                        evm.WaypointViewModel.Latitude = _latitude.Value;
                    }
                    if (_longitude != null)
                    {
                        evm.WaypointViewModel.Longitude = _longitude.Value;
                    }
                    if (_depth != null)
                    {
                        evm.WaypointViewModel.Depth = _depth.Value;
                    }
                    // The check is for null only, so an empty string is still applied as a name.
                    if (_name != null)
                    {
                        evm.WaypointViewModel.Name = _name;
                    }
                    if (_isRoutePointOnly != null)
                    {
                        evm.WaypointViewModel.IsRoutePointOnly = (bool)_isRoutePointOnly;
                    }
                    if (_symbol != null)
                    {
                        evm.WaypointViewModel.Symbol = _symbol.Value;
                    }
                    if (_colourId != null)
                    {
                        evm.WaypointViewModel.ColourId = _colourId.Value;
                    }
                    if (_time != null)
                    {
                        evm.WaypointViewModel.Time = _time.Value;
                    }
                    if (_proximityAlarm != null)
                    {
                        evm.WaypointViewModel.ProximityAlarm = _proximityAlarm.Value;
                    }
                    if (_description != null)
                    {
                        evm.WaypointViewModel.Description = _description;
                    }
                }
            };

            Restore = () =>
            {
                // Get the actual editing route view models and restore those
                foreach (Waypoint waypoint in _originalWaypoints)
                {
                    var evm = _editingRoute.RoutePoints.FirstOrDefault(p => p.WaypointViewModel.Model.GUID == waypoint.GUID);
                    // The point may have been removed from the editing route since construction,
                    // in which case it is left alone.
                    if (evm == null)
                    {
                        continue;
                    }
                    // Each field is restored only if Execute changed it, using the same non-null
                    // test on the stored argument.
                    if (_displayStatus != null)
                    {
                        evm.WaypointViewModel.DisplayStatus = waypoint.DisplayStatus;
                    }
                    if (_latitude != null)
                    {
                        evm.WaypointViewModel.Latitude = waypoint.Latitude;
                    }
                    if (_longitude != null)
                    {
                        evm.WaypointViewModel.Longitude = waypoint.Longitude;
                    }
                    if (_depth != null)
                    {
                        evm.WaypointViewModel.Depth = waypoint.DepthCm;
                    }
                    if (_name != null)
                    {
                        evm.WaypointViewModel.Name = waypoint.Name;
                    }

                    // Symbol and colour are restored together when either was edited.
                    if (_symbol != null || _colourId != null)
                    {
                        evm.WaypointViewModel.Symbol = waypoint.Symbol;
                        evm.WaypointViewModel.ColourId = waypoint.Colour;
                    }
                    if (_time != null)
                    {
                        evm.WaypointViewModel.Time = waypoint.Time;
                    }
                    if (_proximityAlarm != null)
                    {
                        evm.WaypointViewModel.ProximityAlarm = waypoint.ProximityAlarm;
                    }
                    if (_description != null)
                    {
                        evm.WaypointViewModel.Description = waypoint.Description;
                    }
                    if (_isRoutePointOnly != null)
                    {
                        evm.WaypointViewModel.IsRoutePointOnly = waypoint.IsRoutePointOnly;
                    }
                }
            };
        }
    }
}
