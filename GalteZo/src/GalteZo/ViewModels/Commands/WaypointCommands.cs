/*
 * Undoable waypoint commands: one moves a single waypoint between two stored positions, and the
 * other adds waypoints to a collection and removes them again. Each move step finds its waypoint
 * by GUID in the workspace waypoint collection and does nothing if the waypoint is gone.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LorroZo.Models.GPSAssets;
using LorroZo.Models.GPSAssets.Waypoints;
using GalteZo.Properties;

namespace GalteZo.ViewModels.Commands
{
    public class MoveWaypointCommand : ModelCommand
    {
        private readonly double _newLatitude;

        private readonly double _newLongitude;

        private readonly double _oldLatitude;

        private readonly double _oldLongitude;

        private readonly Guid _waypointGuid;

        /// <summary>
        /// Build this command after the move: the new position is read from the waypoint now, while
        /// the old one comes from the caller. Longitude comes before latitude in the parameters.
        /// </summary>
        public MoveWaypointCommand(
            WaypointViewModel waypoint,
            double oldLongitude,
            double oldLatitude)
        {
            _oldLatitude = oldLatitude;

            _oldLongitude = oldLongitude;

            _newLatitude = waypoint.Latitude;

            _newLongitude = waypoint.Longitude;

            _waypointGuid = waypoint.Model.GUID;

            Description = Resources.Waypoint_Move_waypoint_command_description;

            Execute = delegate
            {
                var waypt = WorkspaceViewModel.Instance.WaypointCollectionViewModel.Assets.FirstOrDefault(
                    p => p.Model.GUID == _waypointGuid);

                if (waypt == null)
                {
                    return;
                }

                waypt.Latitude = _newLatitude;

                waypt.Longitude = _newLongitude;

                // Raised once, after both coordinates have changed.
                WorkspaceViewModel.Instance.WaypointCollectionViewModel.WaypointsUpdated();
            };

            Restore = delegate
            {
                var waypt = WorkspaceViewModel.Instance.WaypointCollectionViewModel.Assets.FirstOrDefault(
                    p => p.Model.GUID == _waypointGuid);

                if (waypt == null)
                {
                    return;
                }

                waypt.Latitude = _oldLatitude;

                waypt.Longitude = _oldLongitude;

                WorkspaceViewModel.Instance.WaypointCollectionViewModel.WaypointsUpdated();
            };
        }
    }

    public class AddWaypointCommand : ModelCommand
    {
        /// <summary>
        /// Wraps a single waypoint in a list so both forms share one Execute and Restore.
        /// </summary>
        public AddWaypointCommand(WaypointCollectionViewModel waypointCollection, Waypoint waypoint)
            : this(waypointCollection, new List<Waypoint> { waypoint })
        {

        }
        /// <summary>
        /// Execute and Restore add and remove the same waypoint objects on repeated undo and redo;
        /// Restore removes only those the last Execute added, not stored duplicates.
        /// </summary>
        public AddWaypointCommand(WaypointCollectionViewModel waypointCollection, List<Waypoint> waypoints)
        {
            Description = "Add waypoints";
            // Shared by both delegates through the closure; it stays null until Execute first
            // runs.
            List<GPSAsset> addedWaypoints = null;

            Execute = delegate
            {
                addedWaypoints = waypointCollection.AddAssets(waypoints);
            };
            Restore = delegate
            {
                waypointCollection.DeleteAssets(addedWaypoints);
            };
        }
    }
}
