/*
 * Backs the toolbar that edits the route points selected in an editing route. The constructor
 * reads the selection once and fills each field only when every selected point agrees, leaving it
 * null or unset when they differ. Later edits to symbol, colour, visibility or the
 * route-point-only flag go to the selected waypoint view models as an UpdateRoutePointsCommand
 * through the shared UndoManager, so they can be undone. The Visibility text and DisplayStatus are
 * two views of one value: setting the text sets the status, and the status setter sends the
 * command.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using LorroZo.Models.GPSAssets.Waypoints;
using static LorroZo.Models.GPSAssets.Waypoints.WaypointSymbols;
using GalteZo.Core;
using GalteZo.ViewModels.Commands;

namespace GalteZo.ViewModels;

public class RoutePointToolBarEditControlViewModel : ObservableObject
{
    /// <summary>
    /// Holds one of the Visibilities strings, or null when the selected points differ in display
    /// status.
    /// </summary>
    private string _visibility;
    /// <summary>
    /// Builds a new list on each read; the Visibility setter matches against these exact strings.
    /// </summary>
    public static List<string> Visibilities => new() { "Icon and Name", "Icon Only", "Hidden" };

    public string Visibility
    {
        get => _visibility;
        // Routes the choice through DisplayStatus so that its setter issues the undoable update. A
        // null string changes nothing, and an unknown string is stored but leaves the status as it
        // was.
        set
        {
            if (value is not null)
            {
                _visibility = value;
                switch (value)
                {
                    case "Icon and Name":
                        DisplayStatus = Waypoint.WaypointDisplayStatus.ShowNameAndIcon;
                        break;

                    case "Icon Only":
                        DisplayStatus = Waypoint.WaypointDisplayStatus.ShowIconOnly;
                        break;

                    case "Hidden":
                        DisplayStatus = Waypoint.WaypointDisplayStatus.Hidden;
                        break;
                }
            }
        }
    }

    private readonly EditingRouteViewModel _editingRouteViewModel;
    private bool _isRoutePointOnly;
    private Waypoint.WaypointDisplayStatus? _displayStatus;

    public RoutePointToolBarEditControlViewModel(EditingRouteViewModel editingRouteViewModel)
    {
        _editingRouteViewModel = editingRouteViewModel;
        eLowranceWaypointSymbol? waypointSymbol = null;
        int? colourId = null;
        // With an empty selection Distinct().Count() is 0, so symbol and colour stay null, meaning
        // no common value. Index 0 is read only after a count of exactly one.
        if (editingRouteViewModel.SelectedAssets.Select(p => p.Symbol).Distinct().Count() == 1)
        {
            waypointSymbol = editingRouteViewModel.SelectedAssets[0].WaypointViewModel.Symbol;
        }

        if (editingRouteViewModel.SelectedAssets.Select(p => p.WaypointViewModel.ColourId).Distinct().Count() == 1)
        {
            colourId = editingRouteViewModel.SelectedAssets[0].WaypointViewModel.ColourId;
        }

        // Every change in the symbol selector is sent as one undoable command that also carries
        // the current display status; the route-point-only flags are left as they are.
        WaypointSymbolSelectorViewModel = new WaypointSymbolSelectorViewModel(waypointSymbol, colourId,
                                                                              (waypointSymbol, id) =>
                                                                              {
                                                                                  UndoManager.Instance.ExecuteCommand(new UpdateRoutePointsCommand(_editingRouteViewModel,
                                                                                                                                                   _editingRouteViewModel.SelectedAssets.Select(asset => asset.WaypointViewModel).ToList(),
                                                                                                                                                   displayStatus: DisplayStatus,
                                                                                                                                                   symbol: waypointSymbol,
                                                                                                                                                   colourId: id));
                                                                              });

        // The field is assigned rather than the DisplayStatus property, so reading the selection
        // does not issue an update command.
        if (editingRouteViewModel.SelectedAssets.Select(p => p.WaypointViewModel.DisplayStatus).Distinct().Count() == 1)
        {
            _displayStatus = editingRouteViewModel.SelectedAssets[0].WaypointViewModel.DisplayStatus;
            switch (_displayStatus)
            {
                case Waypoint.WaypointDisplayStatus.ShowNameAndIcon:
                    _visibility = "Icon and Name";
                    break;

                case Waypoint.WaypointDisplayStatus.ShowIconOnly:
                    _visibility = "Icon Only";
                    break;

                case Waypoint.WaypointDisplayStatus.Hidden:
                    _visibility = "Hidden";
                    break;
                default:
                    // Any status other than the three shown values stops construction here.
                    throw new ArgumentOutOfRangeException();
            }
        }

        // One route-point-only point in the selection is enough to treat the whole selection as
        // route-point-only, which hides the waypoint controls.
        if (editingRouteViewModel.SelectedAssets.Count(p => p.IsRoutePointOnly) > 0)
        {
            _isRoutePointOnly = true;
        }
    }

    /// <summary>
    /// Changes whenever IsRoutePointOnly does, and that property's setter raises both
    /// notifications.
    /// </summary>
    public bool ShowWaypointEditControls => !IsRoutePointOnly;

    public bool IsRoutePointOnly
    {
        get => _isRoutePointOnly;
        set
        {
            if (value == _isRoutePointOnly)
            {
                return;
            }

            _isRoutePointOnly = value;
            NotifyPropertyChanged(nameof(IsRoutePointOnly));
            NotifyPropertyChanged(nameof(ShowWaypointEditControls));
        }
    }

    /// <summary>
    /// A new command object is built on each read. It can run only while the selection counts as
    /// route-point-only, and it sets the flag and the status first so the command it sends carries
    /// false and ShowNameAndIcon.
    /// </summary>
    public ICommand ConvertToWaypointCommand => new DelegateCommand(p =>
    {
        IsRoutePointOnly = false;
        DisplayStatus = Waypoint.WaypointDisplayStatus.ShowNameAndIcon;
        UndoManager.Instance.ExecuteCommand(new UpdateRoutePointsCommand(_editingRouteViewModel,
                                                                         _editingRouteViewModel.SelectedAssets.Select(asset => asset.WaypointViewModel).ToList(),
                                                                         displayStatus: DisplayStatus,
                                                                         isRoutePointOnly: IsRoutePointOnly));
    },
                                                                    p =>
                                                                    {
                                                                        return IsRoutePointOnly;
                                                                    });

    public WaypointSymbolSelectorViewModel WaypointSymbolSelectorViewModel { get; }

    public Waypoint.WaypointDisplayStatus? DisplayStatus
    {
        get => _displayStatus;
        set
        {
            // Equal values return early, so choosing the current status again sends no command.
            if (value == _displayStatus)
            {
                return;
            }

            _displayStatus = value;
            NotifyPropertyChanged(nameof(DisplayStatus));
            // Null means the selected points differ; it is shown but never written to them.
            // Example: choosing "Hidden" when the status is ShowIconOnly gets past both checks and
            // sends one command that sets Hidden on every selected point.
            if (value == null)
            {
                return;
            }

            UndoManager.Instance.ExecuteCommand(new UpdateRoutePointsCommand(_editingRouteViewModel,
                                                                             _editingRouteViewModel.SelectedAssets.Select(asset => asset.WaypointViewModel).ToList(),
                                                                             displayStatus: DisplayStatus));
        }
    }

    /// <summary>
    /// Hands off to the editing route, which edits its whole selection, as
    /// EditingRoutePointViewModel.Edit does.
    /// </summary>
    public ICommand EditSelectedAssets => new DelegateCommand(p =>
    {
        _editingRouteViewModel.EditSelectedAssets();
    });
}
