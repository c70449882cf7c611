/*
 * Backs a dialog that edits one or more waypoints at once. When it is built, each field takes a
 * value only if every selected waypoint shares it and is left null otherwise; the symbol selector
 * is seeded the same way. Bindable properties hold the edits, and the string and unit views
 * convert through the application's GPS, depth and distance display settings. OK sends all held
 * values and the numbered-rename options to one ModifyWaypointsCommand through the undo manager.
 * Delete only sets Deleted and closes with a true result.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using LorroZo.Core.Geo.Display;
using LorroZo.Models.GPSAssets.Waypoints;
using static LorroZo.Models.GPSAssets.Waypoints.WaypointSymbols;
using GalteZo.Core;
using GalteZo.UserSettings;
using GalteZo.ViewModels.Commands;
using GalteZo.WeakEventListeners;
using Utils = LorroZo.Core.Utils;

namespace GalteZo.ViewModels
{
    public class WaypointEditDialogViewModel : DialogPopupViewModel
    {
        /// <summary>
        /// Protected so subclasses can use the selection; the list passed to the constructor is
        /// kept as it is, not copied.
        /// </summary>
        protected readonly List<WaypointViewModel> _waypoints;
        private bool _isWaypoint;
        private WaypointSymbolColumnData _waypointImage;
        private Waypoint.WaypointDisplayStatus? _displayStatus;
        private string _name;
        private string _description;
        private double? _longitude;
        private double? _latitude;
        private float? _proximityAlarm;
        private DateTimeOffset? _time;
        private double? _depth;
        private bool _numberedRename;
        private string _numberedRenameBaseName;
        private readonly WeakEventListener<EventArgs> _unitsChangedListener;

        public virtual string Title
        {
            // One waypoint gives "Edit 1 Waypoint"; three give "Edit 3 Waypoints".
            get { return $"Edit {_waypoints?.Count} Waypoint{(_waypoints?.Count > 1 ? "s" : "")}"; }
        }

        public bool ShowSaveAndNewButton { get; set; } 
        public bool ShowWaypointRenumber { get; set; }
        public bool ShowDeleteButton { get; set; } = true;

        /// <summary>
        /// Numbering for a numbered rename starts at 1 unless the user changes it.
        /// </summary>
        private int _numberedRenameStartIndex = 1; 

        public WaypointEditDialogViewModel(List<WaypointViewModel> waypoints)
        {
            _waypoints = waypoints;
            // The listener is registered through PropertyChangedEventManager, the WPF weak-event
            // pattern, and is filtered to GPSDisplaySetting, so changes to other settings do not
            // reach OnUnitsChanged.
            _unitsChangedListener = new WeakEventListener<EventArgs>(OnUnitsChanged);
            PropertyChangedEventManager.AddListener(ApplicationSettingsViewModel.Instance, _unitsChangedListener, nameof(ApplicationSettingsViewModel.GPSDisplaySetting));
            // Populate all the fields
            PopulateFields();

            eLowranceWaypointSymbol? symbol;
            // A symbol is chosen only when all waypoints share it: symbols A, A, B give null. An
            // empty list gives a distinct count of 0, so index 0 is never read.
            symbol = _waypoints.Select(p => p.Symbol).Distinct().Count() == 1 ? (eLowranceWaypointSymbol?) _waypoints[0].Symbol : null;
            int? colourId;
            colourId = _waypoints.Select(p => p.ColourId).Distinct().Count() == 1 ? (int?) _waypoints[0].ColourId : null;
            WaypointSymbolSelectorViewModel = new WaypointSymbolSelectorViewModel(symbol, colourId, null);
            // Renumbering only makes sense for a selection of two or more.
            this.ShowWaypointRenumber = waypoints.Count > 1;
        }

        private void PopulateFields()
        {
            // With no waypoints, every field stays null and _isWaypoint stays false, because the
            // assignment at the end is skipped.
            if (_waypoints.Count < 1)
            {
                return;
            }
            // Populate the fields whose values all waypoints share
            if (_waypoints.Select(p => p.DisplayStatus).Distinct().Count() == 1)
            {
                _displayStatus = _waypoints[0].DisplayStatus;
            }

            if (_waypoints.Select(p => p.Name).Distinct().Count() == 1)
            {
                _name = _waypoints[0].Name;
            }

            if (_waypoints.Select(p => p.Longitude).Distinct().Count() == 1)
            {
                _longitude = _waypoints[0].Longitude;
            }

            if (_waypoints.Select(p => p.Latitude).Distinct().Count() == 1)
            {
                _latitude = _waypoints[0].Latitude;
            }

            if (_waypoints.Select(p => p.ProximityAlarm).Distinct().Count() == 1)
            {
                _proximityAlarm = _waypoints[0].ProximityAlarm;
            }

            if (_waypoints.Select(p => p.Time).Distinct().Count() == 1)
            {
                _time = _waypoints[0].Time;
            }

            if (_waypoints.Select(p => p.Depth).Distinct().Count() == 1)
            {
                _depth = _waypoints[0].Depth;
            }

            if (_waypoints.Select(p => p.Description).Distinct().Count() == 1)
            {
                _description = _waypoints[0].Description;
            }

            // A single route-point-only waypoint in the selection puts the whole dialog into
            // route-point mode.
            _isWaypoint = _waypoints.FirstOrDefault(p => p.IsRoutePointOnly) == null;
        }

        public bool IsWaypoint
        {
            get { return _isWaypoint; }
            set
            {
                _isWaypoint = value;
                NotifyPropertyChanged("IsWaypoint");
                // IsRoutePointOnly is derived from IsWaypoint and has no setter, so its change
                // must be raised here.
                NotifyPropertyChanged("IsRoutePointOnly");
            }
        }

        public bool IsRoutePointOnly
        {
            get { return !IsWaypoint; }
        }

        public ICommand ConvertToWaypointCommand
        {
            get { return new DelegateCommand(p =>
            {
                IsWaypoint = true;
                // A converted point is also set to show both its symbol and its name, so it
                // becomes visible as a waypoint.
                DisplayStatus = Waypoint.WaypointDisplayStatus.ShowSymbolAndName;

            }); }
        }

        public WaypointSymbolSelectorViewModel WaypointSymbolSelectorViewModel { get; }

        public WaypointSymbolColumnData WaypointImage
        {
            get { return _waypointImage; }
        }

        public Waypoint.WaypointDisplayStatus? DisplayStatus
        {
            get { return _displayStatus; }
            set
            {
                _displayStatus = value;
                NotifyPropertyChanged("DisplayStatus");
            }
        }

        public string Name
        {
            get { return _name; }
            set
            {
                _name = value;
                NotifyPropertyChanged("Name");
            }
        }

        public string Description
        {
            get { return _description; }
            set
            {
                _description = value;
                NotifyPropertyChanged("Description");
            }
        }

        public double? Longitude
        {
            get { return _longitude; }
            set
            {
                _longitude = value;
                NotifyPropertyChanged("Longitude");
            }
        }

        public double? Latitude
        {
            get { return _latitude; }
            set
            {
                _latitude = value;
                NotifyPropertyChanged("Latitude");
            }
        }

        public float? ProximityAlarm
        {
            get { return _proximityAlarm; }
            set
            {
                _proximityAlarm = value;
                NotifyPropertyChanged("ProximityAlarm");
            }
        }

        public string LatitudeString
        {
            // The text follows the current GPS display setting. The setter stores whatever the
            // converter parses from the text.
            get { return !Latitude.HasValue ? null : GPSCoordinateConverter.DecimalLatitudeToString(Latitude.Value, ApplicationSettingsViewModel.Instance.GPSDisplaySetting); }
            set { Latitude = GPSCoordinateConverter.StringToDecimalLatitude(value, ApplicationSettingsViewModel.Instance.GPSDisplaySetting); }
        }

        public string LongitudeString
        {
            get { return !Longitude.HasValue ? null : GPSCoordinateConverter.DecimalLongitudeToString(Longitude.Value, ApplicationSettingsViewModel.Instance.GPSDisplaySetting); }
            set { Longitude = GPSCoordinateConverter.StringToDecimalLongitude(value, ApplicationSettingsViewModel.Instance.GPSDisplaySetting); }
        }

        public DateTime? DateTimeTime
        {
            get { return _time?.DateTime; }
            // The picked clock time keeps the existing offset: 10:00 +02:00 edited to 12:00 gives
            // 12:00 +02:00. SpecifyKind avoids the exception DateTimeOffset throws for Local or
            // Utc kinds whose offset does not match. With no previous time, the implicit
            // conversion uses the local offset, or zero for a Utc kind.
            set { Time = value == null ? null : (DateTimeOffset?) (_time.HasValue ? new DateTimeOffset(DateTime.SpecifyKind(value.Value, DateTimeKind.Unspecified), _time.Value.Offset) : (DateTimeOffset) value.Value); }
        }
        public DateTimeOffset? Time
        {
            get { return _time; }
            set { 
                _time = value;
                NotifyPropertyChanged("Time");
            }
        }

        public double? Depth
        {
            get { return _depth; }
            set
            {
                _depth = value;
                NotifyPropertyChanged("Depth");
            }
        }

        public double? DepthInUnits
        {
            get
            {
                // Depth is stored in centimetres and shown in the user's chosen depth unit.
                return Depth == null ? null : (double?) Utils.UnitsConversion.depth_in_unit(Depth.Value, UserSettingsSerializer.DepthDisplaySetting);
            }
            set
            {
                // A null entry leaves Depth as it was, so clearing the box does not clear the
                // depth.
                if (value != null)
                {
                    Depth = Utils.UnitsConversion.depth_in_units_to_depth_cm(value.Value,
                        UserSettingsSerializer.DepthDisplaySetting);
                }
            }
        }

        public float? ProximityAlarmInUnits
        {
            get
            {
                return ProximityAlarm == null ? null : (float?) Utils.UnitsConversion.AlarmDistanceInUnits(ProximityAlarm.Value, UserSettingsSerializer.DistanceUnitsSetting);
            }
            set
            {
                // As with depth, a null entry keeps the current alarm. Non-null entries are
                // converted back to metres and narrowed to float.
                if (value != null)
                {
                    ProximityAlarm = (float) Utils.UnitsConversion.AlarmDistanceInUnitsToAlarmDistanceMetres(value.Value,
                        UserSettingsSerializer.DistanceUnitsSetting);
                }
            }
        }

        public string AlarmDistanceSuffix
        {
            // This is the unit label shown next to the proximity-alarm box.
            get { return UnitsFormatter.alarm_distance_suffix(UserSettingsSerializer.DistanceUnitsSetting); }
        }

        public string DepthSuffix
        {
            // This is the short unit label shown next to the depth box.
            get { return UnitsFormatter.short_depth_suffix(UserSettingsSerializer.DepthDisplaySetting); }
        }

        public bool NumberedRename
        {
            get { return _numberedRename; }
            // NumberedRename, the start index and the base name are passed to the command in OK,
            // which applies the renaming.
            set { _numberedRename = value; NotifyPropertyChanged("NumberedRename");}
        }

        public int NumberedRenameStartIndex
        {
            get { return _numberedRenameStartIndex; }
            set { _numberedRenameStartIndex = value; NotifyPropertyChanged("NumberedRenameStartIndex"); }
        }

        public string NumberedRenameBaseName
        {
            get { return _numberedRenameBaseName; }
            set { _numberedRenameBaseName = value; NotifyPropertyChanged("NumberedRenameBaseName"); }
        }

        private void OnUnitsChanged(object sender, EventArgs args)
        {
            // These are raised again so that bindings reformat the coordinate strings under the
            // new GPS display setting.
            NotifyPropertyChanged("LatitudeString");
            NotifyPropertyChanged("LatitudeLongitude");
            NotifyPropertyChanged("LongitudeString");
            NotifyPropertyChanged("LatitudeLongitude");
            NotifyPropertyChanged("TimeLocalUtc");
        }

        public DelegateCommand DeleteWaypointCommand
        {
            get
            {
                // A new command is created on each read. Deleting does not go through OK, so no
                // modify command is issued.
                return new DelegateCommand(_ => DeleteWaypoint());
            }
        }

        public bool Deleted { get; private set; }

        private void DeleteWaypoint()
        {
 
            // Deleted is set before DialogResult, so the flag is already true when the result is
            // assigned.
            this.Deleted = true;
            DialogResult = true;
        }


        protected override void OK()
        {
            // All edits become one undoable step. The route-point argument is false when the
            // dialog is in waypoint mode and null otherwise. The symbol is null when the selector
            // has none chosen.
            UndoManager.Instance.ExecuteCommand(new ModifyWaypointsCommand(WorkspaceViewModel.Instance.WaypointCollectionViewModel, _waypoints.Select(p => p.Model), _displayStatus, _latitude, _longitude, _depth, _name, WaypointSymbolSelectorViewModel.Symbol?.Symbol, WaypointSymbolSelectorViewModel.ColourId, _time, _proximityAlarm, _description, IsWaypoint ? false : (bool?)null, _numberedRename, _numberedRenameStartIndex, _numberedRenameBaseName));

            // The base OK runs only after the modify command has executed.
            base.OK();
        }
    }
}
