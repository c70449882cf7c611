/*
 * A geographic point that also carries a timestamp, a depth and optional source information; Trail
 * fills the depth from a sonar point's centimetre depth. Both the Point-typed Clone override and
 * the explicit ICloneable.Clone go through the private copy constructor, so either path yields a
 * TrailPoint.
 */
using System;
using LorroZo.Core.Geo.Geometry;
using LorroZo.Models.GPSAssets.GPSAssetSourceInformation;

namespace LorroZo.Models.GPSAssets.Trails
{
  public class TrailPoint : Point, ICloneable
  {
    private IGPSAssetSourceInformation _assetSourceInformation;

    private DateTimeOffset _time;
    private float _depth;

    public TrailPoint(DateTimeOffset time, double latitude, double longitude, float depth,
        IGPSAssetSourceInformation sourceInformation = null) : base(latitude, longitude)
    {
      Time = time;
      Depth = depth;
      AssetSourceInformation = sourceInformation;

    }

    /// <summary>
    /// Copies latitude, longitude, time and depth, but keeps the same source-information reference
    /// rather than copying it.
    /// </summary>
    private TrailPoint(TrailPoint clone) : base(clone.Latitude, clone.Longitude)
    {
      Time = clone.Time;
      Depth = clone.Depth;
      AssetSourceInformation = clone.AssetSourceInformation;
    }

    public IGPSAssetSourceInformation AssetSourceInformation
    {
      get => _assetSourceInformation;
      set => _assetSourceInformation = value;
    }

    public DateTimeOffset Time
    {
      get => _time;
      set => _time = value;
    }

    public float Depth
    {
      get => _depth;
      set => _depth = value;
    }

    object ICloneable.Clone()
    {
      return this.Clone();
    }

    public override Point Clone()
    {
      return new TrailPoint(this);
    }
  }
}
