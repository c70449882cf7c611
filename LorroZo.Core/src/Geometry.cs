/*
 * Holds latitude/longitude points and boxes, polylines, polygons and pre-simplified copies of
 * them. Each geometry works out its Extent on every read. Those boxes are combined by
 * GeographicExtent.Union and OfPoints, and CompositeGeographicExtent caches that union over a live
 * collection until told to rebuild. The multi-scalers call PolyLineSimplification once per
 * tolerance, in their constructors. IndexForScale then picks which stored level a caller should
 * draw.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using LorroZo.Core.Geo.Operations;

namespace LorroZo.Core.Geo.Geometry
{
    public interface IPoint
    {
        double Latitude { get; }
        double Longitude { get; }
    }

    public interface IGeographicExtentProvider
    {
        GeographicExtent Extent { get; }
    }

    public class Point : IPoint, IGeographicExtentProvider
    {
        /// <summary>
        /// Arguments are latitude first, while GeographicExtent's four-value constructor takes
        /// longitude first; swapping them gives no error, just a wrong place.
        /// </summary>
        public Point(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; }
        public double Longitude { get; }

        /// <summary>
        /// A box of zero width and height at the point, built new on every read, so callers may
        /// change it freely.
        /// </summary>
        public GeographicExtent Extent => new GeographicExtent(Longitude, Latitude, Longitude, Latitude);

        public virtual Point Clone() => new Point(Latitude, Longitude);

        /// <summary>
        /// Bounds are inclusive, and a NaN in either value fails every comparison, so it gives
        /// false.
        /// </summary>
        public static bool CoordinatesWithinRange(double latitude, double longitude) =>
            latitude >= -90 && latitude <= 90 && longitude >= -180 && longitude <= 180;

        public override string ToString() => $"{Latitude}, {Longitude}";
    }

    /// <summary>A latitude/longitude box in degrees.</summary>
    public class GeographicExtent
    {
        /// <summary>
        /// Leaves all four bounds at 0, a zero-size box at 0,0; the bounds are settable and
        /// OfPoints relies on changing them after construction.
        /// </summary>
        public GeographicExtent() { }

        /// <summary>Built from two corners; each pair is sorted into min and max.</summary>
        public GeographicExtent(double minLongitude, double minLatitude, double maxLongitude, double maxLatitude)
        {
            // Sorting keeps Width and Height non-negative, e.g. (10, 5, -10, -5) becomes longitude
            // -10..10 and latitude -5..5; the setters can still break this.
            MinLongitude = Math.Min(minLongitude, maxLongitude);
            MaxLongitude = Math.Max(minLongitude, maxLongitude);
            MinLatitude = Math.Min(minLatitude, maxLatitude);
            MaxLatitude = Math.Max(minLatitude, maxLatitude);
        }

        /// <summary>
        /// A new instance on every read, so changing the result never alters later reads.
        /// </summary>
        public static GeographicExtent WholeWorld => new GeographicExtent(-180, -90, 180, 90);

        public double MinLongitude { get; set; }
        public double MinLatitude { get; set; }
        public double MaxLongitude { get; set; }
        public double MaxLatitude { get; set; }

        /// <summary>
        /// No wrap at the antimeridian: corners at longitude 170 and -170 give a box from -170 to
        /// 170 with a width of 340, not 20.
        /// </summary>
        public double Width => MaxLongitude - MinLongitude;
        public double Height => MaxLatitude - MinLatitude;
        /// <summary>
        /// Point takes latitude first, so the latitude mean goes in first.
        /// </summary>
        public Point Center => new Point((MinLatitude + MaxLatitude) / 2, (MinLongitude + MaxLongitude) / 2);

        /// <summary>East-west size measured along the centre latitude.</summary>
        public double WidthInMetres() => DistanceCalculations.distance_point_to_point_metres(Center.Latitude, MinLongitude, Center.Latitude, MaxLongitude);

        /// <summary>
        /// Measured along the centre meridian, so this is just the latitude span turned into
        /// metres.
        /// </summary>
        public double HeightInMetres() => DistanceCalculations.distance_point_to_point_metres(MinLatitude, Center.Longitude, MaxLatitude, Center.Longitude);

        /// <summary>
        /// Corners run NW, NE, SE, SW, and the first is not repeated; the rings in this file are
        /// closed by the code that walks them.
        /// </summary>
        public Polygon ExtentAsPolygon => new Polygon(new PolyLine(new IPoint[]
        {
            new Point(MaxLatitude, MinLongitude), new Point(MaxLatitude, MaxLongitude),
            new Point(MinLatitude, MaxLongitude), new Point(MinLatitude, MinLongitude)
        }));

        public GeographicExtent Clone() => new GeographicExtent(MinLongitude, MinLatitude, MaxLongitude, MaxLatitude);

        /// <summary>
        /// Edges are inclusive, so a point on the border is contained.
        /// </summary>
        public bool Contains(double latitude, double longitude) =>
            latitude >= MinLatitude && latitude <= MaxLatitude && longitude >= MinLongitude && longitude <= MaxLongitude;

        public bool Contains(IPoint point) => point != null && Contains(point.Latitude, point.Longitude);

        /// <summary>
        /// Boxes that only touch at an edge or a corner still count as overlapping.
        /// </summary>
        public bool Overlaps(GeographicExtent other) =>
            other != null && other.MinLongitude <= MaxLongitude && other.MaxLongitude >= MinLongitude &&
            other.MinLatitude <= MaxLatitude && other.MaxLatitude >= MinLatitude;

        /// <summary>The smallest extent holding both; a null argument gives a copy of this one.</summary>
        public GeographicExtent Union(GeographicExtent other) => other == null ? Clone() :
            new GeographicExtent(Math.Min(MinLongitude, other.MinLongitude), Math.Min(MinLatitude, other.MinLatitude),
                Math.Max(MaxLongitude, other.MaxLongitude), Math.Max(MaxLatitude, other.MaxLatitude));

        /// <summary>
        /// Null extents are skipped, and the result is null when none is left. The first one is
        /// cloned and Union builds new boxes, so no input extent is ever changed.
        /// </summary>
        internal static GeographicExtent Union(IEnumerable<GeographicExtent> extents)
        {
            GeographicExtent result = null;
            foreach (var extent in extents)
                if (extent != null) result = result == null ? extent.Clone() : result.Union(extent);
            return result;
        }

        /// <summary>
        /// Null for an empty sequence. The first point seeds the box before the min/max updates
        /// run, so those updates are harmless for it.
        /// </summary>
        internal static GeographicExtent OfPoints(IEnumerable<IPoint> points)
        {
            GeographicExtent result = null;
            foreach (var p in points)
            {
                if (result == null) result = new GeographicExtent(p.Longitude, p.Latitude, p.Longitude, p.Latitude);
                result.MinLongitude = Math.Min(result.MinLongitude, p.Longitude);
                result.MaxLongitude = Math.Max(result.MaxLongitude, p.Longitude);
                result.MinLatitude = Math.Min(result.MinLatitude, p.Latitude);
                result.MaxLatitude = Math.Max(result.MaxLatitude, p.Latitude);
            }
            return result;
        }

        public override string ToString() => $"{MinLongitude}, {MinLatitude}, {MaxLongitude}, {MaxLatitude}";
    }

    /// <summary>
    /// The joined extent of a live set of providers. The enumerable is kept, not copied; the result
    /// is cached until ExtentProvidersChanged(null) asks for a full recompute. Null when no provider
    /// has an extent.
    /// </summary>
    public class CompositeGeographicExtent : IGeographicExtentProvider
    {
        /// <summary>
        /// Kept by reference, so items added to or removed from the source collection show up at
        /// the next full recompute.
        /// </summary>
        private readonly IEnumerable<IGeographicExtentProvider> _providers;
        private GeographicExtent _extent;
        /// <summary>
        /// Starts false, so the first read of Extent builds the union.
        /// </summary>
        private bool _valid;

        public CompositeGeographicExtent(IEnumerable<IGeographicExtentProvider> providers)
        {
            _providers = providers;
        }

        public GeographicExtent Extent
        {
            get
            {
                if (!_valid)
                {
                    _extent = _providers == null ? null : GeographicExtent.Union(_providers.Where(p => p != null).Select(p => p.Extent));
                    _valid = true;
                }
                return _extent;
            }
        }

        /// <summary>Null recomputes from every provider; otherwise the given providers are merged in.</summary>
        public void ExtentProvidersChanged(IEnumerable<IGeographicExtentProvider> added = null)
        {
            // While the cache is already invalid there is nothing to merge into; the next read
            // rebuilds from every provider anyway.
            if (added == null || !_valid)
            {
                _valid = false;
                return;
            }
            foreach (var provider in added) ExtentProviderAdded(provider);
        }

        public void ExtentProviderAdded(IGeographicExtentProvider provider)
        {
            // Merging can only grow the box. When a provider is removed or shrinks,
            // ExtentProvidersChanged(null) must be called to shrink it again. Cloning on the first
            // merge keeps the cache from sharing the provider's object.
            if (!_valid || provider?.Extent == null) return;
            _extent = _extent == null ? provider.Extent.Clone() : _extent.Union(provider.Extent);
        }
    }

    public class PolyLine : IEnumerable<IPoint>, IGeographicExtentProvider
    {
        private readonly List<IPoint> _points;

        public PolyLine()
        {
            _points = new List<IPoint>();
        }

        public PolyLine(IEnumerable<IPoint> points)
        {
            // The points are copied into a new list, so later changes to the source sequence are
            // not seen.
            _points = new List<IPoint>(points);
        }

        public void Add(IPoint point) => _points.Add(point);

        public int Count => _points.Count;

        /// <summary>
        /// Throws ArgumentOutOfRangeException for an index outside 0..Count-1, as List does.
        /// </summary>
        public IPoint this[int index] => _points[index];

        /// <summary>
        /// Worked out again on every read; null for a line with no points.
        /// </summary>
        public GeographicExtent Extent => GeographicExtent.OfPoints(_points);

        public IEnumerator<IPoint> GetEnumerator() => _points.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>An outer ring (Shell) with optional holes; rings are implicitly closed.</summary>
    public class Polygon : IGeographicExtentProvider
    {
        public Polygon(PolyLine shell, IEnumerable<PolyLine> holes = null)
        {
            Shell = shell;
            // Holes are copied into a list, and null gives an empty one, so Holes is never null.
            Holes = holes?.ToList() ?? new List<PolyLine>();
        }

        public PolyLine Shell { get; }
        public IEnumerable<PolyLine> Holes { get; }

        /// <summary>
        /// Taken from the shell alone; holes are ignored.
        /// </summary>
        public GeographicExtent Extent => Shell?.Extent;
    }

    /// <summary>
    /// Precomputed simplifications of a geometry, one list per detail level; level i is simplified
    /// with Tolerances[i] metres.
    /// </summary>
    public abstract class GeometryMultiScaler<T>
    {
        /// <summary>
        /// Each level after the first is four times the one before. Level 0, with tolerance 0,
        /// holds the unsimplified input.
        /// </summary>
        public static readonly double[] Tolerances = { 0, 2, 8, 32, 128, 512, 2048 };

        /// <summary>
        /// The outer index is the level, matching Tolerances; the inner list holds that level's
        /// geometries in input order.
        /// </summary>
        public List<List<T>> Geometries { get; } = new List<List<T>>();

        /// <summary>The coarsest level whose tolerance is still below one pixel.</summary>
        public static int IndexForScale(double metresPerPixel)
        {
            // Example: 10 metres per pixel passes 2 and 8 but stops at 32, giving index 2
            // (tolerance 8). Below 2 gives 0, and 2048 or more gives 6.
            var index = 0;
            while (index + 1 < Tolerances.Length && Tolerances[index + 1] <= metresPerPixel) index++;
            return index;
        }
    }

    public class PolyLineMultiScaler : GeometryMultiScaler<PolyLine>
    {
        public PolyLineMultiScaler(PolyLine polyLine)
        {
            // Level 0 holds the very instance passed in, not a copy; the other levels hold new
            // PolyLines.
            foreach (var tolerance in Tolerances)
                Geometries.Add(new List<PolyLine> { tolerance == 0 ? polyLine : PolyLineSimplification.SimplifyPolyLine(polyLine, tolerance) });
        }
    }

    public class PolygonMultiScaler : GeometryMultiScaler<Polygon>
    {
        public PolygonMultiScaler(IEnumerable<Polygon> polygons)
        {
            // Read into a list once, so each level keeps the same order and index j is the same
            // polygon at every level; level 0 reuses the original Polygon objects.
            var list = polygons.ToList();
            foreach (var tolerance in Tolerances)
                Geometries.Add(list.Select(p => tolerance == 0 ? p : new Polygon(PolyLineSimplification.SimplifyPolyLine(p.Shell, tolerance),
                    p.Holes.Select(h => PolyLineSimplification.SimplifyPolyLine(h, tolerance)))).ToList());
        }
    }
}
