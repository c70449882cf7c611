using System;
using System.Collections.Generic;
using System.Linq;
using LorroZo.Core.Geo.Geometry;
using LorroZo.Models.GPSAssets.GPSAssetSourceInformation;
using LorroZo.Models.Sonar;

namespace LorroZo.Models.GPSAssets.Trails
{
  public class Trail : GPSAsset
  {
    private readonly CompositeGeographicExtent _compositeExtent;

    private bool _visible;
    private bool _recording;
    private int _colour;
    private string _description;

    private readonly List<List<TrailPoint>> _trailSegments;

    public Trail(string name, Guid guid, List<List<TrailPoint>> trailSegments,
        IGPSAssetSourceInformation sourceInformation = null) : base(name, guid, sourceInformation)
    {
      _trailSegments = trailSegments ?? new List<List<TrailPoint>>();
      // The extent is built from every point across all segments, so an empty trail gets an extent
      // with no providers.
      _compositeExtent = new CompositeGeographicExtent(TrailSegments.SelectMany(segment => segment));

      var primarySegment = TrailSegments.Any() ? TrailSegments[0] : null;
      var firstTrailPoint = (primarySegment?.Any() ?? false) ? primarySegment[0] : null;

      // Only a first point later than this sentinel sets Time; an earlier or missing first point
      // leaves Time as the base class set it.
      var sentinel = DateTimeOffset.FromFileTime(946684800L);
      if (firstTrailPoint != null && firstTrailPoint.Time > sentinel)
        Time = firstTrailPoint.Time;
    }

    /// <summary>
    /// One segment from a sonar log's track points; each point's time is the given time plus its
    /// millisecond offset, and the trail's Time is the given time.
    /// </summary>
    public Trail(string name, List<SonarLogDataPoint> points, DateTimeOffset time)
      : this(name, Guid.NewGuid(), new List<List<TrailPoint>> { points.Select(p =>
          new TrailPoint(time + TimeSpan.FromMilliseconds(p.TimeOffsetMs), p.Latitude, p.Longitude, (float)p.DepthCm)).ToList() })
    {
      Time = time;
    }

#if LEGACY_TRACK // needs the left-out Models/Track.cs (TrackChannel); replaced in use by the SonarLogDataPoint constructor above
    /// <summary>
    /// A null track or one with no primary track returns early, leaving _trailSegments and
    /// _compositeExtent null, so TrailPoints and AddTrailPoints would throw on that instance.
    /// </summary>
    public Trail(Track track) : base(track?.Name, Guid.NewGuid(), null)
    {
      var primaryTrack = track?.PrimaryTrack;
      if (primaryTrack == null)
        return;

      _trailSegments = new List<List<TrailPoint>>();
      var segment = new List<TrailPoint>();
      TrailSegments.Add(segment);

      foreach (var item in primaryTrack.Track_points)
      {
        // Each point's time is the track start plus its millisecond offset, e.g. an offset of 1500
        // gives StartTime + 1.5 s.
        segment.Add(new TrailPoint(primaryTrack.StartTime + TimeSpan.FromMilliseconds(item.TimeOffsetMS), item.Latitude, item.Longitude, item.Depth_cm, null));
      }

      Time = primaryTrack.StartTime;
      _compositeExtent = new CompositeGeographicExtent(TrailPoints);
    }
#endif

    /// <summary>
    /// Deep copy: each segment list and each point is cloned, so edits to the copy never reach the
    /// source trail.
    /// </summary>
    private Trail(Trail clone) : base(clone)
    {
      _trailSegments = new List<List<TrailPoint>>();
      foreach (var segment in clone.TrailSegments)
      {
        TrailSegments.Add(new List<TrailPoint>(segment.Select(point => (TrailPoint)point.Clone())));
      }

      _compositeExtent = new CompositeGeographicExtent(TrailPoints);

      Description = clone.Description;
      Colour = clone.Colour;
      Recording = clone.Recording;
      Visible = clone.Visible;
    }

    public override GeographicExtent Extent => _compositeExtent?.Extent;

    public override bool IsVisible => Visible;

    public bool Visible
    {
      get => _visible;
      set => _visible = value;
    }

    public bool Recording
    {
      get => _recording;
      set => _recording = value;
    }

    public int Colour
    {
      get => _colour;
      set => _colour = value;
    }

    public string Description
    {
      get => _description;
      set => _description = value;
    }

    /// <summary>
    /// Builds a new flattened list on every call; adding to it does not change the trail.
    /// </summary>
    public List<TrailPoint> TrailPoints => TrailSegments.SelectMany(list => list).ToList();

    public List<List<TrailPoint>> TrailSegments => _trailSegments;

    public void AddTrailPoints(IEnumerable<TrailPoint> trailPoints)
    {
      if (trailPoints == null)
        return;

      // New points always go on the last segment, creating one if the trail has none.
      if (!TrailSegments.Any())
        TrailSegments.Add(new List<TrailPoint>());
      TrailSegments[TrailSegments.Count - 1].AddRange(trailPoints);

      // Only the added points are passed, so the extent is updated incrementally rather than
      // rebuilt.
      _compositeExtent.ExtentProvidersChanged(trailPoints);
    }

    public override object Clone()
    {
      return new Trail(this);
    }

  }
}
