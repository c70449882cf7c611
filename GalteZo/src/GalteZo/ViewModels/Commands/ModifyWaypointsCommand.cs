/*
 * Applies one edit to several waypoints at once and can write the old values back. The constructor
 * keeps a snapshot of each waypoint made with Clone and takes each new value as an optional
 * argument, where null means leave that property alone. Execute finds the live view models by GUID
 * and writes each supplied value or a numbered name. Restore writes back from the snapshots only
 * the properties tied to the supplied arguments. Both end by calling WaypointsUpdated on the
 * collection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LorroZo.Models.GPSAssets.Waypoints;
using static LorroZo.Models.GPSAssets.Waypoints.WaypointSymbols;
using GalteZo.Properties;

namespace GalteZo.ViewModels.Commands
{
    public class ModifyWaypointsCommand : ModelCommand
    {
        private readonly WaypointCollectionViewModel _collectionViewModel;
        private readonly List<Waypoint> _originalWaypoints;  // Cloned

        /// <summary>
        /// Each nullable field is one optional edit: when it is null, Execute leaves that property
        /// alone and Restore does not revert it.
        /// </summary>
        private readonly Waypoint.WaypointDisplayStatus? _displayStatus;
        private readonly double? _latitude;
        private readonly double? _longitude;
        private readonly double? _depth;
        private readonly string _name;
        private readonly eLowranceWaypointSymbol? _symbol;
        private readonly int? _colourId;
        private readonly System.DateTimeOffset? _time;
        private readonly float? _proximityAlarm;
        private readonly string _description;
        private bool? _isRoutePointOnly;

        /// <summary>
        /// When set, each name becomes the base name followed by a zero-padded counter that begins
        /// at the start index, and any plain name argument is ignored.
        /// </summary>
        private readonly bool _numberedRename;
        private readonly int _numberedRenameStartIndex;
        private readonly string _numberedRenameBaseName;

        public ModifyWaypointsCommand(
            WaypointCollectionViewModel collectionViewModel,
            IEnumerable<Waypoint> originalWaypoints,
            Waypoint.WaypointDisplayStatus? displayStatus = null,
            double? latitude = null,
            double? longitude = null,
            double? depth = null,
            string name = null,
            eLowranceWaypointSymbol? symbol = null,
            int? colourId = null,
            System.DateTimeOffset? time = null,
            float? proximityAlarm = null,
            string description = null,
            bool? isRoutePointOnly = null,
            bool numberedRename = false,
            int numberedRenameStartIndex = 1,
            string numberedRenameBaseName = null)
        {
            _collectionViewModel = collectionViewModel;
            // The snapshot is taken here, before any Execute, so Restore reads the values the
            // waypoints had when the command was built, however many times it has run.
            _originalWaypoints = new List<Waypoint>(originalWaypoints.Select(p => p.Clone() as Waypoint));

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
            _numberedRename = numberedRename;
            _numberedRenameStartIndex = numberedRenameStartIndex;
            _numberedRenameBaseName = numberedRenameBaseName;

            Description = Resources.Waypoints_modify_waypoints;

            Execute = () =>
            {
                // The counter is local to the delegate, so each Execute, including a repeated one,
                // numbers from the start index again.
                int renameIndex = _numberedRenameStartIndex;
                // Padding width is the digit count of the number of waypoints: 9 gives 1, 10 gives
                // 2 and 250 gives 3, so 12 waypoints starting at 1 with base "WP" become WP01 to
                // WP12. The D format never truncates, so a counter with more digits is written in
                // full.
                int digitCount =
                    ((int)Math.Log10(_originalWaypoints.Count) + 1);
                string format = $"D{digitCount}";

                // Select the wp viewmodels from what is in the collection (these are the living versions)
                var wpViewModels = _originalWaypoints
                    .Select(waypoint => _collectionViewModel.Assets.FirstOrDefault(p => p.Model.GUID == waypoint.GUID))
                    .Where(vm => vm != null);
                
                // The query is lazy and runs here on every Execute, matching against the
                // collection as it is at that moment. Waypoints no longer in the collection are
                // skipped and use up no number, but they still count towards the padding width.
                foreach (var vm in wpViewModels)
                {
                    if (_displayStatus != null)
                    {
                        vm.DisplayStatus = _displayStatus.Value;
                    }
                    if (_latitude != null)
                    {
                        vm.Latitude = _latitude.Value;
                    }
                    if (_longitude != null)
                    {
                        vm.Longitude = _longitude.Value;
                    }
                    if (_depth != null)
                    {
                        vm.Depth = _depth.Value;
                    }
                    if (_numberedRename)
                    {
                        // A null base name concatenates as empty, giving only the digits.
                        vm.Name = _numberedRenameBaseName + (renameIndex++).ToString(format);
                    }
                    else if (_name != null)
                    {
                        vm.Name = _name;
                    }
                    if (_symbol != null)
                    {
                        vm.Symbol = _symbol.Value;
                    }
                    if (_colourId != null)
                    {
                        vm.ColourId = _colourId.Value;
                    }
                    if (_time != null)
                    {
                        vm.Time = (DateTimeOffset)_time;
                    }
                    if (_proximityAlarm != null)
                    {
                        vm.ProximityAlarm = _proximityAlarm.Value;
                    }
                    if (_description != null)
                    {
                        vm.Description = _description;
                    }
                    if (_isRoutePointOnly != null)
                    {
                        vm.IsRoutePointOnly = _isRoutePointOnly.Value;
                    }
                }
                _collectionViewModel.WaypointsUpdated();
            };

            Restore = () =>
            {
                // Iterate through all waypoints and only revert properties that were modified
                foreach (var waypoint in _originalWaypoints)
                {
                    // The lookup uses the snapshot's GUID, so a waypoint removed from the
                    // collection since Execute is skipped without error.
                    var waypointVM = _collectionViewModel.Assets.FirstOrDefault(p => p.Model.GUID == waypoint.GUID);
                    if (waypointVM != null)
                    {
                        if (_displayStatus != null)
                        {
                            waypointVM.DisplayStatus = waypoint.DisplayStatus;
                        }
                        if (_latitude != null)
                        {
                            waypointVM.Latitude = waypoint.Latitude;
                        }
                        if (_longitude != null)
                        {
                            waypointVM.Longitude = waypoint.Longitude;
                        }
                        if (_depth != null)
                        {
                            waypointVM.Depth = waypoint.DepthCm;
                        }
                        // A numbered rename leaves _name null, so the flag is checked as well for
                        // the old names to come back.
                        if (_name != null || _numberedRename)
                        {
                            waypointVM.Name = waypoint.Name;
                        }
                        if (_symbol != null || _colourId != null)
                        {
                            // The symbol and the colour are reverted together whenever either
                            // was edited.
                            waypointVM.Symbol = waypoint.Symbol;
                            waypointVM.ColourId = waypoint.Colour;
                        }
                        if (_time != null)
                        {
                            waypointVM.Time = waypoint.Time;
                        }
                        if (_proximityAlarm != null)
                        {
                            waypointVM.ProximityAlarm = waypoint.ProximityAlarm;
                        }
                        if (_description != null)
                        {
                            waypointVM.Description = waypoint.Description;
                        }
                        if (_isRoutePointOnly != null)
                        {
                            waypointVM.IsRoutePointOnly = waypoint.IsRoutePointOnly;
                        }
                    }
                }
                _collectionViewModel.WaypointsUpdated();
            };
        }
    }
}
