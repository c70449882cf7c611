/*
 * A single named position with depth, display settings and a proximity alarm value, stored as
 * plain fields behind properties. It reports an extent at its own position and takes its
 * visibility from DisplayStatus. Equals compares every property, allowing small tolerances on the
 * numbers. The IsDuplicate overloads compare either position alone or GUID alone, depending on the
 * argument's static type.
 */
using System;
using LorroZo.Core.Geo.Geometry;
using LorroZo.Core.Utils;
using LorroZo.Models.GPSAssets.GPSAssetSourceInformation;


namespace LorroZo.Models.GPSAssets.Waypoints
{
  public class Waypoint : GPSAsset, IGeographicExtentProvider, IPoint
  {
    private bool _isRoutePointOnly = false;
    private WaypointSymbols.eLowranceWaypointSymbol _symbol;
    private WaypointDisplayStatus _displayStatus = WaypointDisplayStatus.ShowIconAndName;
    private double _latitude;
    private double _longitude;
    private double _depthCm;
    private string _description = string.Empty;

    private int _colour;
    private float _proximityAlarm;

    public Waypoint(string name, Guid guid, IGPSAssetSourceInformation sourceInformation = null) : base(name, guid, sourceInformation)
    {
    }

    public Waypoint(Waypoint clone) : base(clone)
    {
      this.IsRoutePointOnly = clone.IsRoutePointOnly;
      this.Latitude = clone.Latitude;
      this.Longitude = clone.Longitude;
      this.DepthCm = clone.DepthCm;
      this.Description = clone.Description;
      this.Colour = clone.Colour;
      this.Symbol = clone.Symbol;
      this.DisplayStatus = clone.DisplayStatus;
      this.ProximityAlarm = clone.ProximityAlarm;
    }

    /// <summary>
    /// Built again from the current Latitude and Longitude on each read, with the position passed
    /// twice, so moving the waypoint moves its extent.
    /// </summary>
    public override GeographicExtent Extent => new GeographicExtent(Longitude, Latitude, Longitude, Latitude);

    /// <summary>
    /// Only Hidden, and its alias Hide, hides the waypoint; every other status counts as visible,
    /// aliases included.
    /// </summary>
    public override bool IsVisible => DisplayStatus != WaypointDisplayStatus.Hidden;


    public bool IsRoutePointOnly
    {
      get => _isRoutePointOnly;
      set => _isRoutePointOnly = value;
    }



    public WaypointSymbols.eLowranceWaypointSymbol Symbol
    {
      get => _symbol;
      set => _symbol = value;
    }



    public WaypointDisplayStatus DisplayStatus
    {
      get => _displayStatus;
      set => _displayStatus = value;
    }



    public double Latitude
    {
      get => _latitude;
      set => _latitude = value;
    }



    public double Longitude
    {
      get => _longitude;
      set => _longitude = value;
    }



    public double DepthCm
    {
      get => _depthCm;
      set => _depthCm = value;
    }



    public string Description
    {
      get => _description;
      set => _description = value;
    }



    public int Colour
    {
      get => _colour;
      set => _colour = value;
    }



    public float ProximityAlarm
    {
      get => _proximityAlarm;
      set => _proximityAlarm = value;
    }

    public override object Clone()
    {
      return new Waypoint(this);
    }

    /// <summary>
    /// Any argument that is not a Waypoint, null included, is unequal. Coordinates, depth and
    /// proximity alarm need only match within 1e-7, so values that differ only by rounding still
    /// compare equal. Every other field must match exactly, with Description compared as an ordinal
    /// string.
    /// </summary>
    public override bool Equals(object rhs)
    {
      var rhsWp = rhs as Waypoint;

      if (rhsWp == null)
        return false;

      return base.Equals(rhs) &&
              this.IsRoutePointOnly == rhsWp.IsRoutePointOnly &&
              (MathUtils.within_epsilon(this.Latitude, rhsWp.Latitude, 1e-07) &&
               MathUtils.within_epsilon(this.Longitude, rhsWp.Longitude, 1e-07) &&
               MathUtils.within_epsilon(this.DepthCm, rhsWp.DepthCm, 1e-07)) &&
              (this.Description == rhsWp.Description) &&
              (this.Colour == rhsWp.Colour) &&
              (this.Symbol == rhsWp.Symbol) &&
              (this.DisplayStatus == rhsWp.DisplayStatus) &&
              MathUtils.within_epsilon(ProximityAlarm, rhsWp.ProximityAlarm, 1e-07f);
    }

    /// <summary>
    /// Compares position only, within 1e-6 degrees on each axis, which is roughly 0.1 m of
    /// latitude; name and GUID are ignored. A null rhs throws on the property access.
    /// </summary>
    public bool IsDuplicate(Waypoint rhs)
    {
      if (MathUtils.within_epsilon(this.Latitude, rhs.Latitude, 1e-06) &&
          MathUtils.within_epsilon(this.Longitude, rhs.Longitude, 1e-06))
        return true;

      return false;
    }

    /// <summary>
    /// Overload resolution picks this method only when the argument's static type is GPSAsset. It
    /// then requires a Waypoint with the same GUID and ignores position.
    /// </summary>
    public override bool IsDuplicate(GPSAsset rhs)
    {
      return rhs is Waypoint && GUID == rhs.GUID;
    }

    /// <summary>
    /// Several names share each underlying value, so aliases compare equal, and ToString or a cast
    /// back from the number gives only one of them.
    /// </summary>
    public enum WaypointDisplayStatus
    {
      ShowIconAndName,
      ShowIcon,
      Hidden,
      // Other names callers use for the same three states (ShowFullText as the twin LorroZo/src/FileHandling USR3 importer's ShowIcon).
      ShowSymbolWithText = ShowIconAndName, Normal = ShowIconAndName, IconNameSymbolVisible = ShowIconAndName,
      ShowNameOnly = ShowIconAndName, IconAndName = ShowIconAndName, ShowNameAndIcon = ShowIconAndName,
      ShowSymbolAndName = ShowIconAndName, Displayed = ShowIconAndName,
      ShowFullText = ShowIcon, Bold = ShowIcon, IconOnlyVisible = ShowIcon, SymbolOnly = ShowIcon, IconOnly = ShowIcon,
      ShowIconOnly = ShowIcon,
      Hide = Hidden
    }

  }
}
