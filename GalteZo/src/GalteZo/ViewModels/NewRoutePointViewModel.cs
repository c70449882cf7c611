/*
 * Dialog view model for inserting a new point into a route that is being edited. The constructor
 * copies the chosen waypoint's position into the form and passes that waypoint to the base class
 * as the only item being edited. OK builds a new waypoint from the form fields and inserts it at
 * the stored index through the undo manager, so the insertion can be undone.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using LorroZo.Core.Geo.Operations;
using LorroZo.Models.GPSAssets.Waypoints;
using GalteZo.GeoPlotter;
using GalteZo.ViewModels.Commands;
using GalteZo.WeakEventListeners;

namespace GalteZo.ViewModels
{
    public class NewRoutePointViewModel : WaypointEditDialogViewModel
    {
        private readonly EditingRouteViewModel _editingRoute;
        private readonly int _index;
        #region Title

        public override string Title
        {
            get { return "New Route Point"; }
        }

        #endregion

        /// <summary>
        /// The index is stored as given and later used by OK as the insert position. The delete and
        /// save-and-new buttons are hidden because the point does not exist yet.
        /// </summary>
        public NewRoutePointViewModel(EditingRouteViewModel editingRoute, WaypointViewModel selectedWaypoint, int index) : base(new List<WaypointViewModel>() { selectedWaypoint })
        {
            _editingRoute = editingRoute;
            _index = index;
            ShowDeleteButton = false;
            ShowSaveAndNewButton = false;
            Latitude = selectedWaypoint.Latitude;
            Longitude = selectedWaypoint.Longitude;
            // Time starts at the current moment rather than being copied from the selected
            // waypoint.
            Time = DateTimeOffset.Now;
        }

        protected override void OK()
        {
            // Each OK generates a new GUID, so the inserted point is a separate waypoint and not
            // the selected one. The .Value reads require the form's nullable fields to hold
            // values. IsRoutePointOnly is taken from the form.
            UndoManager.Instance.ExecuteCommand(
                new InsertRouteNodeCommand(
                    _editingRoute,
                    new EditingRoutePointViewModel(_editingRoute, 
                    new WaypointViewModel(
                            new Waypoint(Name, Guid.NewGuid(), null)
                            {
                                DisplayStatus = DisplayStatus.Value,
                                Latitude = Latitude.Value,
                                Longitude = Longitude.Value,
                                DepthCm = Depth.Value,
                                Symbol = WaypointSymbolSelectorViewModel.Symbol.Symbol,
                                Time = Time.Value,
                                ProximityAlarm = ProximityAlarm.Value,
                                Description = Description,
                                Colour = WaypointSymbolSelectorViewModel.ColourId.Value,
                                IsRoutePointOnly = IsRoutePointOnly
                            },
                        null)), _index));
                            
            // Closes the dialog with a positive result only after the insert command has run.
            DialogResult = true;
        }
    }
}
