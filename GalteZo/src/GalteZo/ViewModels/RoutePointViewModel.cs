/*
 * Presents one waypoint as a point on a route by wrapping its WaypointViewModel. Name and position
 * are read from and written to that waypoint. The bearing and distance fields belong to this route
 * position and are filled by RouteViewModel.UpdateBearingsAndDistances. Changes made to the
 * waypoint elsewhere are relayed through a weak property-changed listener, so views bound to the
 * route point refresh and the plotter is told to redraw.
 */
using System.ComponentModel;
using System.Windows;
using LorroZo.Core.Geo.Geometry;
using static LorroZo.Models.GPSAssets.Waypoints.WaypointSymbols;
using GalteZo.GeoPlotter;
using GalteZo.WeakEventListeners;

namespace GalteZo.ViewModels;

public class RoutePointViewModel : VisualAsset, IGpsAssetViewModel, IPoint, IGeographicExtentProvider
{
    /// <summary>
    /// Kept in a field so the listener stays reachable as long as this route point; the waypoint's
    /// change event reaches it through PropertyChangedEventManager.
    /// </summary>
    private readonly WeakEventListener<PropertyChangedEventArgs> _waypointPropertyListener;

    public override GeographicExtent Extent => WaypointViewModel?.Extent;
    LorroZo.Models.GPSAssets.GPSAsset IGpsAssetViewModel.Model => WaypointViewModel.Model;

    private double _bearingNextPoint;
    private double _distanceNextPointMetres;
    private double _bearingFromPreviousPoint;
    private double _distanceFromPreviousPointMetres;
    public WaypointViewModel WaypointViewModel { get; }
    public eLowranceWaypointSymbol Symbol => WaypointViewModel.Symbol;
    public bool IsRoutePointOnly => WaypointViewModel.IsRoutePointOnly;

    public RoutePointViewModel(WaypointViewModel waypoint)
    {
        WaypointViewModel = waypoint;
        // Only the listed names are raised again on this object, with LatitudeLongitude added for
        // a move, while VisualAssetChanged fires for every property the waypoint reports.
        _waypointPropertyListener = new WeakEventListener<PropertyChangedEventArgs>((sender, args) =>
        {
            switch (args.PropertyName)
            {
                case nameof(Latitude):
                case nameof(Longitude):
                case nameof(Name):
                case nameof(Symbol):
                case nameof(IsRoutePointOnly):
                    NotifyPropertyChanged(args.PropertyName);
                    if (args.PropertyName is nameof(Latitude) or nameof(Longitude)) NotifyPropertyChanged(nameof(LatitudeLongitude));
                    break;
            }

            VisualAssetChanged?.Invoke(this);
        });
        // An empty property name subscribes to changes of all the waypoint's properties.
        PropertyChangedEventManager.AddListener(WaypointViewModel, _waypointPropertyListener, string.Empty);
        CanDrag = true;
    }

    /// <summary>
    /// Holds -1 when this is the last point of the route; the previous-point properties hold -1 on
    /// the first point.
    /// </summary>
    public double BearingNextPoint
    {
        get => _bearingNextPoint;
        set
        {
            _bearingNextPoint = value;
            NotifyPropertyChanged(nameof(BearingNextPoint));
        }
    }

    public double DistanceNextPointMetres
    {
        get => _distanceNextPointMetres;
        set
        {
            _distanceNextPointMetres = value;
            NotifyPropertyChanged(nameof(DistanceNextPointMetres));
        }
    }

    public double BearingFromPreviousPoint
    {
        get => _bearingFromPreviousPoint;
        set
        {
            _bearingFromPreviousPoint = value;
            NotifyPropertyChanged(nameof(BearingFromPreviousPoint));
        }
    }

    public double DistanceFromPreviousPointMetres
    {
        get => _distanceFromPreviousPointMetres;
        set
        {
            _distanceFromPreviousPointMetres = value;
            NotifyPropertyChanged(nameof(DistanceFromPreviousPointMetres));
        }
    }

    public override bool MultiSelect(Polygon polygon)
    {
        return WaypointViewModel.MultiSelect(polygon);
    }

    /// <summary>
    /// Writes through to the shared waypoint, so the new name also appears wherever that waypoint
    /// is shown.
    /// </summary>
    public string Name
    {
        get => WaypointViewModel.Name;
        set
        {
            WaypointViewModel.Name = value;
            NotifyPropertyChanged(nameof(Name));
        }
    }

    public double Longitude
    {
        get => WaypointViewModel.Longitude;
        // Setting a coordinate also raises the string and combined forms, since they are derived
        // from the waypoint's values.
        set
        {
            WaypointViewModel.Longitude = value;
            NotifyPropertyChanged(nameof(Longitude));
            NotifyPropertyChanged(nameof(LongitudeString));
            NotifyPropertyChanged(nameof(LatitudeLongitude));
        }
    }

    public double Latitude
    {
        get => WaypointViewModel.Latitude;
        set
        {
            WaypointViewModel.Latitude = value;
            NotifyPropertyChanged(nameof(Latitude));
            NotifyPropertyChanged(nameof(LatitudeString));
            NotifyPropertyChanged(nameof(LatitudeLongitude));
        }
    }

    public string LatitudeLongitude => WaypointViewModel.LatitudeLongitude;

    public string LatitudeString => WaypointViewModel.LatitudeString;

    public string LongitudeString => WaypointViewModel.LongitudeString;
}
