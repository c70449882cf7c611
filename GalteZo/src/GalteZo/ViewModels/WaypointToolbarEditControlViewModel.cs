/*
 * Backs the waypoint toolbar's editing controls for the current selection. It preselects the
 * symbol, colour and visibility only when all selected waypoints share the same value, and leaves
 * each one null otherwise. Later changes from the symbol picker or the visibility choice become
 * ModifyWaypointsCommand instances run through UndoManager.Instance against the selected
 * waypoints' models. Initial values are written to the backing fields, so opening the toolbar
 * issues no command.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LorroZo.Models.GPSAssets.Waypoints;
using static LorroZo.Models.GPSAssets.Waypoints.WaypointSymbols;
using GalteZo.Core;
using GalteZo.ViewModels.Commands;

namespace GalteZo.ViewModels
{
    public class WaypointToolbarEditControlViewModel : ObservableObject
    {
        private string _visibility;
        private readonly WaypointCollectionViewModel _waypointCollectionViewModel;
        /// <summary>
        /// When null, the selected waypoints disagree on visibility, or nothing is selected.
        /// </summary>
        private Waypoint.WaypointDisplayStatus? _displayStatus = null;

        /// <summary>
        /// Returns a new list on each read. The strings must match those tested in the Visibility
        /// setter and those assigned in the constructor.
        /// </summary>
        public static List<string> Visibilities => new List<string>
        {
            "Icon and Name",
            "Icon Only",
            "Hidden"
        };

        public string Visibility
        {
            get => _visibility;
            set
            {
                // A null value is ignored. A string outside the three known labels is stored but
                // leaves DisplayStatus unchanged, so nothing is written to the waypoints.
                if (value != null)
                {
                    _visibility = value;
                    if (value == "Icon and Name")
                    {
                        DisplayStatus = Waypoint.WaypointDisplayStatus.IconAndName;
                    }
                    else
                    {
                        if (value == "Icon Only")
                        {
                            DisplayStatus = Waypoint.WaypointDisplayStatus.IconOnly;
                        }
                        else
                        {
                            if (value == "Hidden")
                                DisplayStatus = Waypoint.WaypointDisplayStatus.Hidden;
                        }
                    }
                }
            }
        }

        public WaypointToolbarEditControlViewModel(WaypointCollectionViewModel waypointCollectionViewModel)
        {
            _waypointCollectionViewModel = waypointCollectionViewModel;
            eLowranceWaypointSymbol? symbol = null;
            // With no selected assets, the distinct count is 0, so symbol stays null and the [0]
            // index is never read. The same holds for the colour and display-status checks below.
            if (_waypointCollectionViewModel.SelectedAssets
                .Select(p => p.Symbol).Distinct().Count() == 1)
                symbol = _waypointCollectionViewModel.SelectedAssets[0].Symbol;
            int? colId = null;
            if (_waypointCollectionViewModel.SelectedAssets
                .Select(p => p.ColourId).Distinct().Count() == 1)
                colId = _waypointCollectionViewModel.SelectedAssets[0].ColourId;

            WaypointSymbolSelectorViewModel = new WaypointSymbolSelectorViewModel(symbol, colId,
                (waypointSymbol, id) =>
                {
                    // The selection is read from the workspace when the picker fires, not captured
                    // here. One of symbol and id is null on each call, depending on which one the
                    // picker changed.
                    var modifyWaypointsCommand = new ModifyWaypointsCommand
                    (
                        WorkspaceViewModel.Instance.WaypointCollectionViewModel,
                        WorkspaceViewModel.Instance.WaypointCollectionViewModel.SelectedAssets.Select(p => p.Model),
                        symbol: waypointSymbol,
                        colourId: id
                    );
                    UndoManager.Instance.ExecuteCommand(modifyWaypointsCommand);
                });


            if (_waypointCollectionViewModel.SelectedAssets
                .Select(p => p.DisplayStatus).Distinct().Count() == 1)
            {
                // Both fields are set directly, bypassing the DisplayStatus setter, which would
                // otherwise issue a modify command on construction.
                _displayStatus = _waypointCollectionViewModel.SelectedAssets[0].DisplayStatus;
                switch (_waypointCollectionViewModel.SelectedAssets[0].DisplayStatus)
                {
                    case Waypoint.WaypointDisplayStatus.IconAndName:
                        _visibility = "Icon and Name";
                        break;
                    case Waypoint.WaypointDisplayStatus.IconOnly:
                        _visibility = "Icon Only";
                        break;
                    case Waypoint.WaypointDisplayStatus.Hidden:
                        _visibility = "Hidden";
                        break;
                    default:
                        // This is reached only for an enum value outside the three known statuses.
                        throw new ArgumentOutOfRangeException();
                }
            }
        }

        public WaypointSymbolSelectorViewModel WaypointSymbolSelectorViewModel { get; }

        public Waypoint.WaypointDisplayStatus? DisplayStatus
        {
            get => _displayStatus;
            set
            {
                // Re-selecting the current status does nothing. Setting null only notifies
                // listeners, because a command is built only for an actual status.
                if (value == _displayStatus) return;
                _displayStatus = value;
                NotifyPropertyChanged(nameof(DisplayStatus));
                if (value.HasValue)
                {
                    // update all selected waypoints
                    var modifyWaypointsCommand = new ModifyWaypointsCommand
                    (
                        WorkspaceViewModel.Instance.WaypointCollectionViewModel,
                        _waypointCollectionViewModel.SelectedAssets.Select(p => p.Model),
                        displayStatus: value
                    );
                    UndoManager.Instance.ExecuteCommand(modifyWaypointsCommand);
                }
            }
        }
    }
}
