/*
 * Wraps a Waypoint model for the map and the waypoint lists. Most setters write straight to the
 * model, skip values that have not changed (floating-point fields within a small epsilon), and
 * raise notifications for the derived properties that depend on them. A WaypointSymbolColumnData
 * for the icon is created lazily and kept in step with ColourId and Symbol. The view model also
 * answers map selection and clustering queries. Weak listeners on the application settings refresh
 * the coordinate strings when the GPS display format changes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using LorroZo.Core.Geo.Display;
using LorroZo.Core.Geo.Geometry;
using LorroZo.Core.Geo.Operations;
using LorroZo.Core.Utils;
using LorroZo.Models.GPSAssets;
using LorroZo.Models.GPSAssets.Waypoints;
using static LorroZo.Models.GPSAssets.Waypoints.WaypointSymbols;
using GalteZo.GeoPlotter;
using GalteZo.GeoPlotter.VisualAssetCollections;
using GalteZo.UserSettings;
using GalteZo.ViewModels.Commands;
using GalteZo.WeakEventListeners;

namespace GalteZo.ViewModels
{
    public class WaypointViewModel : VisualAsset, IGpsAssetViewModel, IClusterableAsset
    {
        public enum EPinSize { Small, Large };

        private WaypointSymbolColumnData _waypointImage;
        /// <summary>
        /// The listeners are kept in fields because the weak event manager holds them only weakly.
        /// Without these references they could be collected and stop firing.
        /// </summary>
        private readonly WeakEventListener<PropertyChangedEventArgs> _waypointCollectionPropertyListener;
        private readonly WeakEventListener<EventArgs> _unitsChangedListener;

        /// <summary>
        /// Builds a new tuple on each read from the model's current symbol and colour.
        /// </summary>
        public Tuple<eLowranceWaypointSymbol, int> IconColour => new Tuple<eLowranceWaypointSymbol, int>(Symbol, ColourId);

        public WaypointViewModel(Waypoint model, WaypointCollectionViewModel waypointCollection)
        {
            CanDrag = true;
            Model = model;
            WaypointCollectionViewModel = waypointCollection;
            _unitsChangedListener = new WeakEventListener<EventArgs>(OnUnitsChanged);
            // Listens only for GPSDisplaySetting. The settings singleton holds a weak reference,
            // so it does not keep this view model alive.
            PropertyChangedEventManager.AddListener(ApplicationSettingsViewModel.Instance, _unitsChangedListener, nameof(ApplicationSettingsViewModel.GPSDisplaySetting));
            if (waypointCollection != null)
            {
                _waypointCollectionPropertyListener = new WeakEventListener<PropertyChangedEventArgs>(
                    OnWaypointCollectionPropertyChanged);
                // An empty property name subscribes to every property change on the collection.
                PropertyChangedEventManager.AddListener(WaypointCollectionViewModel,
                    _waypointCollectionPropertyListener, string.Empty);
            }
        }

        #region IGpsAssetViewModel
        GPSAsset IGpsAssetViewModel.Model => Model;
        #endregion

        public Waypoint Model { get; internal set; }

        public WaypointCollectionViewModel WaypointCollectionViewModel { get; internal set; }

        public bool IsRoutePointOnly
        {
            get => Model.IsRoutePointOnly;
            set
            {
                if (Model.IsRoutePointOnly == value) return;
                Model.IsRoutePointOnly = value;
                NotifyPropertyChanged(nameof(IsRoutePointOnly));
                NotifyPropertyChanged(nameof(IsWaypoint));
                NotifyPropertyChanged(nameof(WaypointImage));
                // The image is dropped because the getter never builds one for a route-point-only
                // waypoint. When the flag is cleared again, the next read rebuilds the image from
                // the model.
                if (value)
                    this.WaypointImage = null;
            }
        }

        public bool IsWaypoint => !IsRoutePointOnly;

        public int ColourId
        {
            get => Model.Colour;
            set
            {
                if (Model.Colour == value) return;
                Model.Colour = value;
                // Only an existing image is updated. If none has been built yet, the getter later
                // creates it from the model's new value.
                if (WaypointImage != null) WaypointImage.Colour = value;
                NotifyPropertyChanged(nameof(ColourId));
            }
        }

        public eLowranceWaypointSymbol Symbol
        {
            get => Model.Symbol;
            set
            {
                if (Model.Symbol == value) return;
                Model.Symbol = value;
                if (WaypointImage != null) WaypointImage.Symbol = value;
                NotifyPropertyChanged(nameof(Symbol));
            }
        }

        public WaypointSymbolColumnData WaypointImage 
        { 
            get
            { 
                // Lazy creation happens only for real waypoints, so a route-point-only waypoint
                // always reads null here.
                if (_waypointImage == null && !IsRoutePointOnly)
                    _waypointImage = new WaypointSymbolColumnData { Colour = Model.Colour, Symbol = this.Symbol };
                return _waypointImage;
            } 
            set
            {
                // An equal image (same symbol and colour) is ignored. A null current image
                // compares as not equal, so the new value is always stored.
                if (_waypointImage?.Equals(value) ?? false)
                    return;
                _waypointImage = value;
                NotifyPropertyChanged(nameof(WaypointImage));
            }
        }

        public Waypoint.WaypointDisplayStatus DisplayStatus
        {
            get => Model.DisplayStatus;
            set
            {
                if (Model.DisplayStatus == value) return;
                Model.DisplayStatus = value;
                NotifyPropertyChanged(nameof(DisplayStatus));
                NotifyPropertyChanged(nameof(DisplayTypeString));
                NotifyPropertyChanged(nameof(Visible));
            }
        }

        public string Name
        {
            get => Model.Name;
            set
            {
                if (Model.Name == value) return;
                Model.Name = value;
                NotifyPropertyChanged(nameof(Name));
            }
        }

        public double Longitude
        {
            get => Model.Longitude;
            set
            {
                // Differences within 1e-7 count as no change. This avoids notifications for tiny
                // rounding differences, for example when Update copies the same coordinates back
                // in.
                if (MathUtils.within_epsilon(Model.Longitude, value, 1e-7)) return;
                Model.Longitude = value;
                NotifyPropertyChanged(nameof(Longitude));
                NotifyPropertyChanged(nameof(LatitudeLongitude));
                NotifyPropertyChanged(nameof(Extent));
            }
        }

        public double Latitude
        {
            get => Model.Latitude;
            set
            {
                if (MathUtils.within_epsilon(Model.Latitude, value, 1e-7)) return;
                Model.Latitude = value;
                NotifyPropertyChanged(nameof(Latitude));
                NotifyPropertyChanged(nameof(LatitudeLongitude));
                NotifyPropertyChanged(nameof(Extent));
            }
        }

        /// <summary>
        /// True for any non-empty description. The Description setter raises this notification
        /// alongside its own.
        /// </summary>
        public bool HasComment => !string.IsNullOrEmpty(Description);

        public string Description
        {
            get => Model.Description;
            set
            {
                if (Model.Description == value) return;
                Model.Description = value;
                NotifyPropertyChanged(nameof(Description));
                NotifyPropertyChanged(nameof(HasComment));
            }
        }

        public bool ShowLabels => WaypointCollectionViewModel.ShowLabels;

        public EPinSize PinSize => WaypointCollectionViewModel.PinSize;

        public string LatitudeLongitude => LatitudeString + ", " + LongitudeString;

        public string LatitudeString =>
            GPSCoordinateConverter.DecimalLatitudeToString(Model.Latitude, ApplicationSettingsViewModel.Instance.GPSDisplaySetting);

        public string LongitudeString =>
            GPSCoordinateConverter.DecimalLongitudeToString(Model.Longitude, ApplicationSettingsViewModel.Instance.GPSDisplaySetting);

        public DateTimeOffset Time
        {
            get => Model.Time;
            set => Model.Time = value;
        }

        public double Depth
        {
            get => Model.DepthCm;
            set
            {
                if (MathUtils.within_epsilon(Model.DepthCm, value, 1e-7)) return;
                Model.DepthCm = value;
                NotifyPropertyChanged(nameof(Depth));
                NotifyPropertyChanged(nameof(DepthString));
            }
        }

        public string DepthString => UnitsFormatter.FormatDepth(Depth, true, UserSettingsSerializer.DepthDisplaySetting);

        /// <summary>
        /// Maps the status to localised resource text and throws for any value outside the three
        /// known statuses.
        /// </summary>
        public string DisplayTypeString => this.DisplayStatus switch
        {
            Waypoint.WaypointDisplayStatus.IconAndName => Properties.Resources.Waypoints_visibility_icon_and_name,
            Waypoint.WaypointDisplayStatus.IconOnly => Properties.Resources.Waypoints_visibility_icon_only,
            Waypoint.WaypointDisplayStatus.Hidden => Properties.Resources.Waypoints_visibility_hidden,
            _ => throw new ArgumentOutOfRangeException()
        };

        public double DepthInUnits
        {
            // The model keeps depth in centimetres. The setter converts back and goes through
            // Depth, so the epsilon check and notifications apply.
            get => LorroZo.Core.Utils.UnitsConversion.depth_in_unit(Depth, UserSettingsSerializer.DepthDisplaySetting);
            set => Depth = LorroZo.Core.Utils.UnitsConversion.depth_in_units_to_depth_cm(value, UserSettingsSerializer.DepthDisplaySetting);
        }

        public float ProximityAlarm
        {
            get => Model.ProximityAlarm;
            set
            {
                if (MathUtils.within_epsilon(Model.ProximityAlarm, value, 1e-7f)) return;
                Model.ProximityAlarm = value;
                NotifyPropertyChanged(nameof(ProximityAlarm));
            }
        }

        public float ProximityAlarmInUnits
        {
            // The alarm distance is stored in metres and shown in the distance units, as the edit
            // dialog and the USR exporter read it.
            get => (float)LorroZo.Core.Utils.UnitsConversion.AlarmDistanceInUnits(ProximityAlarm, UserSettingsSerializer.DistanceUnitsSetting);
            set => ProximityAlarm = (float)LorroZo.Core.Utils.UnitsConversion.AlarmDistanceInUnitsToAlarmDistanceMetres(value, UserSettingsSerializer.DistanceUnitsSetting);
        }

        public string DepthSuffix => UnitsFormatter.short_depth_suffix(UserSettingsSerializer.DepthDisplaySetting);

        public override bool MultiSelect(Polygon polygon)
        {
            // Hidden waypoints can be picked only when hidden assets are shown, and only while
            // waypoints are shown and a polygon is given.
            if (Model.IsVisible || ApplicationSettingsViewModel.Instance.ShowHiddenAssets)
            {
                if (ApplicationSettingsViewModel.Instance.ShowWaypoints && polygon != null)
                {
                    if (PolygonOperations.PointInPolygon(this.Model, polygon))
                        return !IsRoutePointOnly;
                }
            }

            return false;
        }

        public override void Edit()
        {
            // Editing is delegated to the collection as a one-item list, the same path used for
            // multi-selection edits.
            this.WaypointCollectionViewModel.EditAssets(new List<WaypointViewModel> { this });
        }

        private void OnUnitsChanged(object sender, EventArgs args)
        {
            // Refreshes the formatted coordinates after the GPS display format changes. The
            // strings are computed on each read, so a notification is all that is needed.
            NotifyPropertyChanged(nameof(LatitudeString));
            NotifyPropertyChanged(nameof(LatitudeLongitude));
            NotifyPropertyChanged(nameof(LongitudeString));
            NotifyPropertyChanged(nameof(LatitudeLongitude));
            NotifyPropertyChanged("TimeLocalUtc");
        }

        private void OnWaypointCollectionPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
        }

        #region Extent

        public override GeographicExtent Extent => Model.Extent;

        #endregion

        private bool _hideDuringRouteEditing;

        public bool HideDuringRouteEditing
        {
            get => _hideDuringRouteEditing;
            set
            {
                _hideDuringRouteEditing = value;
                NotifyPropertyChanged(nameof(HideDuringRouteEditing));
            }
        }

        /// <summary>
        /// Copies every field through the setters so only changed values raise notifications; Name
        /// is copied only when withName is set.
        /// </summary>
        public void Update(Waypoint rhs, bool withName = false)
        {
            // IsRoutePointOnly is copied before the icon fields, so a waypoint turning
            // route-point-only drops its image before colour and symbol are applied.
            if (withName) Name = rhs.Name;
            IsRoutePointOnly = rhs.IsRoutePointOnly;
            Latitude = rhs.Latitude;
            Longitude = rhs.Longitude;
            // Time is assigned without a change check, unlike the other fields.
            Time = rhs.Time;
            Depth = rhs.DepthCm;
            Description = rhs.Description;
            ColourId = rhs.Colour;
            Symbol = rhs.Symbol;
            DisplayStatus = rhs.DisplayStatus;
            ProximityAlarm = rhs.ProximityAlarm;
        }

        public override bool Select(bool selected, bool multipleSelections)
        {
            var ret = base.Select(selected, multipleSelections);
            // Selected is derived from State, so it is re-announced after the base class has
            // changed the selection state.
            NotifyPropertyChanged(nameof(Selected));
            return ret;
        }

        /// <summary>
        /// Route-point-only waypoints are never visible. Hidden ones are visible only when the
        /// application shows hidden assets.
        /// </summary>
        public bool Visible =>
            (DisplayStatus != Waypoint.WaypointDisplayStatus.Hidden ||
             ApplicationSettingsViewModel.Instance.ShowHiddenAssets) && !IsRoutePointOnly;

        public bool Selected => State == SelectedState.Dragging || State == SelectedState.Selected;
        #region IClusterableAsset

            public IClusterableAsset Parent { get; set; }
            public double MetresPerPixel { get; }

            /// <summary>
            /// A single waypoint counts as one asset when clusters are sized.
            /// </summary>
            public int AssetCount => 1;

        #endregion
    }
}
