/*
 * Dialog view model for creating a standalone waypoint. OK and the save-and-new command both go
 * through CreateWaypoint. It builds a waypoint from the form, adds it to the collection with an
 * undoable command, and stores its symbol, colour and display status as the recent settings that
 * later dropped pins start from. OK also closes the dialog, while save-and-new leaves it open.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using LorroZo.Core.Geo.Operations;
using LorroZo.Models.GPSAssets.Waypoints;
using GalteZo.Core;
using GalteZo.GeoPlotter;
using GalteZo.Properties;
using GalteZo.UserSettings;
using GalteZo.ViewModels.Commands;
using GalteZo.WeakEventListeners;

namespace GalteZo.ViewModels
{
    public class NewWaypointViewModel : WaypointEditDialogViewModel
    {
        private WaypointCollectionViewModel _collectionVm;
        #region Title

        public override string Title
        {
            get { return Resources.WaypointDialog_new_waypoint; }
        }

        #endregion

        /// <summary>
        /// The given waypoint is the only item the base class edits. Delete is hidden because
        /// nothing exists yet to delete.
        /// </summary>
        public NewWaypointViewModel(WaypointViewModel waypoint, WaypointCollectionViewModel collectionVm) : base(new List<WaypointViewModel>() {waypoint})
        {
            _collectionVm = collectionVm;
            ShowDeleteButton = false;
            ShowSaveAndNewButton = true;
        }

        #region Commands

        /// <summary>
        /// Each read returns a new command object. Running it adds the waypoint without setting
        /// DialogResult, so the dialog stays open for another entry.
        /// </summary>
        public ICommand SaveAndNewCommand
        {
            get
            {
                return new DelegateCommand(p =>
                {
                    SaveAndNew();
                });
            }
        }

        #endregion

        private void SaveAndNew()
        {
            CreateWaypoint();
        }

        /// <summary>
        /// Every call uses a fresh GUID, so saving twice with identical fields adds two separate
        /// waypoints. IsRoutePointOnly is not set here, unlike in the route point dialog.
        /// </summary>
        private void CreateWaypoint()
        {
            UndoManager.Instance.ExecuteCommand(
                new AddWaypointCommand(
                    _collectionVm, 
                    new Waypoint(Name, System.Guid.NewGuid(), null)
                    {
                        DisplayStatus = DisplayStatus.Value,
                        Latitude = Latitude.Value,
                        Longitude = Longitude.Value,
                        DepthCm = Depth.Value,
                        Symbol = WaypointSymbolSelectorViewModel.Symbol.Symbol,
                        Time = Time.Value,
                        ProximityAlarm = ProximityAlarm.Value,
                        Description = Description,
                        Colour = WaypointSymbolSelectorViewModel.ColourId.Value
                    }
                )
            );

            // Save as default dropped pin option
            UserSettingsSerializer.RecentWaypointSettings = new RecentWaypointSettings
            {
                Symbol = WaypointSymbolSelectorViewModel.Symbol.Symbol,
                ColourId = WaypointSymbolSelectorViewModel.ColourId.Value,
                DisplayStatus = DisplayStatus.Value
            };
        }

        /// <summary>
        /// The waypoint is added and the recent settings are saved before the dialog closes.
        /// </summary>
        protected override void OK()
        {
            CreateWaypoint();
            DialogResult = true;
        }
    }
}
