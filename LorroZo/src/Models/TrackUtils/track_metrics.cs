using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using LorroZo.Core.Geo.Operations;
using LorroZo.Core.Utils;
using LorroZo.Models.Sonar;
using Geometry = LorroZo.Core.Geo.Geometry;

namespace LorroZo.Models.TrackUtils
{
    /// <summary>
    /// Holds time-indexed heading, position, speed and depth series for one log and answers queries
    /// at any millisecond by interpolating between the stored samples.
    /// </summary>
    public class track_metrics
    {
        private readonly sonar_log_import_options import_options;
        private List<metric_point<Vector[]>> bezier_metrix;
        private List<metric_point<double>> depths;
        private List<metric_point<Point>> positions;
        private List<metric_point<double>> speeds;
        private List<metric_point<double>> headings;

        private bool derive_position = true;

        public track_metrics(
            List<TrackPoint> track_points,
            List<Tuple<int, float>> headings,
            List<Tuple<int, Geometry.Point>> positions,
            sonar_log_import_options options)
        {
            import_options = options; // Store the import options

            metrics_calcs_headings(headings);
            //derive from gps?
            if (positions != null && positions.Count > 10)
            {
                metrics_calcs_positions(positions);
            }
            else
            {
                metrics_calcs_positions(track_points);
            }
            metrics_calcs_speed(track_points);
        }

        internal List<metric_point<double>> Headings => headings;

        private List<metric_point<Vector[]>> BezierMetrix => bezier_metrix ?? (bezier_metrix = new List<metric_point<Vector[]>>());

        private List<metric_point<double>> BezierDepths => depths ?? (depths = new List<metric_point<double>>());

        private List<metric_point<double>> Speeds => speeds ?? (speeds = new List<metric_point<double>>());

        internal List<metric_point<Point>> Positions => positions ?? (positions = new List<metric_point<Point>>());

        private void metrics_calcs_positions(List<Tuple<int, Geometry.Point>> headings)
        {
            var longStopInterval = -50000;
            double oldlat = 0;
            double oldlong = 0;

            foreach (var h in headings)
            {
                // Stored with X as longitude and Y as latitude. Readers swap them back when
                // building Geometry.Point(lat, long).
                Positions.Add(new metric_point<Point>(h.Item1, new Point(h.Item2.Longitude, h.Item2.Latitude)));

                // Speed is sampled only between fixes more than 10 s apart, as on the track-point path.
                if (h.Item1 - longStopInterval > 10000)
                {
                    if (Positions.Count > 1)
                    {
                        var distance = DistanceCalculations.distance_point_to_point_metres(oldlat, oldlong,
                            h.Item2.Latitude, h.Item2.Longitude);

                        Speeds.Add(new metric_point<double>((longStopInterval + h.Item1) / 2,
                            distance / ((h.Item1 - longStopInterval) / 1000.0)));
                    }

                    longStopInterval = h.Item1;
                    oldlat = h.Item2.Latitude;
                    oldlong = h.Item2.Longitude;
                }
            }
            // Once this is false, position queries interpolate linearly between fixes and
            // BezierMetrix stays empty, so bearing_at_time_derived returns 0.
            derive_position = false;
        }

        private void metrics_calcs_positions(List<TrackPoint> track_points)
        {
            var track_points_d0 = PathSmoothing.DoSmoothing(track_points, 0.3);
            var reduced_track_pts = DouglasPeuckerSimplify.DouglasPeuckerReduction(track_points_d0, 1.5);

            var points = reduced_track_pts.Select(PathSmoothing.TrackPointToPoint).ToList();

            var bezierPath = new BezierPath();

            bezierPath.Interpolate(points, 0.3, out var firstControlPoints, out var secondControlPoints);

            // Starting at -50000 makes the first point pass the 10000 ms gap test at any offset
            // below 40000 ms.
            var longStopInterval = -50000;

            double oldlat = 0;
            double oldlong = 0;

            for (var i = 0; i < reduced_track_pts.Count; i++)
            {
                Positions.Add(new metric_point<Point>(
                    reduced_track_pts[i].TimeOffsetMS, points[i]));

                // One segment per pair of neighbouring points, so BezierMetrix[i] joins
                // Positions[i] to Positions[i + 1] and has one entry fewer than Positions.
                if (i < reduced_track_pts.Count - 1)
                    BezierMetrix.Add(new metric_point<Vector[]>(
                        reduced_track_pts[i].TimeOffsetMS, BezierPath.CalculateBeziearMetrics(points[i], firstControlPoints[i],
                            secondControlPoints[i], points[i + 1])));

                // Speed is sampled only between points more than 10 s apart, which spreads out
                // position noise over a longer baseline.
                if (reduced_track_pts[i].TimeOffsetMS - longStopInterval > 10000)  // seconds between points
                {
                    var nextGoodPoint = reduced_track_pts[i];
                    if (i > 0)
                    {
                        var distance = DistanceCalculations.distance_point_to_point_metres(oldlat, oldlong,
                            nextGoodPoint.Latitude, nextGoodPoint.Longitude);

                        // Stamped at the midpoint of the interval. For example, 120 m covered
                        // between 20000 and 32000 ms is recorded at 26000 ms as 10 m/s.
                        Speeds.Add(new metric_point<double>((longStopInterval + nextGoodPoint.TimeOffsetMS) / 2,
                            distance / ((nextGoodPoint.TimeOffsetMS - longStopInterval) / 1000.0)));
                    }

                    longStopInterval = nextGoodPoint.TimeOffsetMS;
                    oldlat = nextGoodPoint.Latitude;
                    oldlong = nextGoodPoint.Longitude;
                }
            }
        }

        private void metrics_calcs_headings(List<Tuple<int, float>> headings)
        {
            this.headings = new List<metric_point<double>>();

            foreach (var h in headings)
                Headings.Add(new metric_point<double>(h.Item1, MathUtils.to_degrees(h.Item2)));
        }

        private void metrics_calcs_speed(List<TrackPoint> track_points)
        {
            var true_depths = new List<metric_point<double>>();

            foreach (var p in track_points) true_depths.Add(new metric_point<double>(p.TimeOffsetMS, p.Depth_cm));

            // Only depths are produced here, smoothed with a factor of 3, whatever the method name
            // suggests.
            depths = DepthSmoothing.DoSmoothing(true_depths, 3);
        }

        /// <summary>
        ///     Finds the closest points in a sorted list of metric points to a given time.
        /// </summary>
        /// <typeparam name="T">The type of the value in the metric point</typeparam>
        /// <param name="track">The sorted list of metric points</param>
        /// <param name="time_ms">The target time to find points around</param>
        /// <param name="pointA">The closest metric point before or at time_ms</param>
        /// <param name="pointB">The closest metric point after time_ms</param>
        /// <param name="index">The index of the closest point</param>
        /// <returns>
        ///     0 if track is empty,
        ///     1 if exact match or clamped to bounds,
        ///     2 if interpolation between points needed
        /// </returns>
        private int find_interpolation_points<T>(
            List<metric_point<T>> track,
            int time_ms,
            out metric_point<T> pointA,
            out metric_point<T> pointB,
            out int index)
        {
            // Handle empty track case
            if (track.Count == 0)
            {
                // Return value 0 signals an empty track, and index -1 must not be used to look up
                // a segment.
                pointA = new metric_point<T>(time_ms);
                pointB = new metric_point<T>(time_ms);
                index = -1;
                return 0;
            }

            // Handle time before first point
            if (time_ms < track[0].time_ms)
            {
                pointA = track[0];
                // pointB carries only the query time and no value. Callers read only pointA when
                // the result is 1.
                pointB = new metric_point<T>(time_ms);
                index = 0;
                return 1;
            }

            // Handle time after last point
            if (time_ms > track[track.Count - 1].time_ms)
            {
                index = track.Count - 1;
                pointA = track[index];
                pointB = new metric_point<T>(time_ms);
                return 1;
            }

            // Binary search for exact matches or surrounding points
            var position = track.BinarySearch(new metric_point<T>(time_ms));

            if (position < 0)
            {
                // Not exact match, calculate insertion point
                position = ~position;
                // ~position is the first element later than time_ms. The range checks above keep
                // it between 1 and Count - 1, so index never falls below 0.
                index = position - 1;

                pointA = track[index];
                pointB = track[position];

                return 2;
            }
            else
            {
                // Exact match found
                index = position;
                pointA = track[position];
                pointB = new metric_point<T>(time_ms);

                return 1;
            }
        }

        /// <summary>
        /// Calculates an interpolated value between two numeric points
        /// </summary>
        /// <param name="valueA">First value</param>
        /// <param name="valueB">Second value</param>
        /// <param name="timeA">First time (in ms)</param>
        /// <param name="timeB">Second time (in ms)</param>
        /// <param name="targetTime">The target time to interpolate for</param>
        /// <returns>The interpolated value at the target time</returns>
        private double interpolate_val(
            double valueA,
            double valueB,
            int timeA,
            int timeB,
            int targetTime)
        {
            // Handle division by zero when timeA equals timeB
            if (timeB - timeA == 0)
                return (valueA + valueB) / 2.0; // Return average if times are equal

            // Calculate the proportion and interpolate
            double proportion = (double)(targetTime - timeA) / (timeB - timeA);
            // For example, with values 10 and 20 at 1000 and 3000 ms, a query at 1500 gives
            // proportion 0.25 and a result of 12.5.
            return valueA + (valueB - valueA) * proportion;
        }

        /// <summary>
        /// Calculates an interpolated Point between two geographic points
        /// </summary>
        /// <param name="pointA">First geographic point</param>
        /// <param name="pointB">Second geographic point</param>
        /// <param name="timeA">First time (in ms)</param>
        /// <param name="timeB">Second time (in ms)</param>
        /// <param name="targetTime">The target time to interpolate for</param>
        /// <returns>The interpolated Point at the target time</returns>
        private Point interpolate_point(
            Point pointA,
            Point pointB,
            int timeA,
            int timeB,
            int targetTime)
        {
            // Handle division by zero when timeA equals timeB
            if (timeB - timeA == 0)
                return new Point
                {
                    X = (pointA.X + pointB.X) / 2.0, // Return midpoint if times are equal
                    Y = (pointA.Y + pointB.Y) / 2.0
                };

            // Calculate the proportion
            double proportion = (double)(targetTime - timeA) / (timeB - timeA);

            // Interpolate the point coordinates
            return new Point
            {
                X = pointA.X + (pointB.X - pointA.X) * proportion,
                Y = pointA.Y + (pointB.Y - pointA.Y) * proportion
            };
        }
        /// <summary>
        ///     Represents a time-stamped value in the metrics system
        /// </summary>
        internal class metric_point<T> : IComparable
        {
            /// <summary>
            /// Ordered by time_ms alone. BinarySearch in find_interpolation_points depends on each
            /// list being sorted by time.
            /// </summary>
            private T _value;
            private int _time_ms;

            internal metric_point(int time, T v)
            {
                time_ms = time;
                value = v;
            }

            internal metric_point(int time)
            {
                time_ms = time;
            }

            internal T value
            {
                get => _value;
                private set => _value = value;
            }

            internal int time_ms
            {
                get => _time_ms;
                private set => _time_ms = value;
            }

            /// <summary>
            ///     Compares this metric point to another for sorting
            /// </summary>
            public int CompareTo(object obj)
            {
                return this.time_ms.CompareTo(((metric_point<T>)obj).time_ms);
            }
        }

        /// <summary>
        /// Interpolate the value of something stored in the metric class
        /// </summary>
        /// <param name="track"></param>
        /// <param name="time_ms"></param>
        /// <returns></returns>
        private double interpolate_value(List<metric_point<double>> track, int time_ms)
        {
            metric_point<double> p_a;
            metric_point<double> p_b;
            var result = find_interpolation_points(track, time_ms, out p_a, out p_b, out _);
            return result switch
            {
                1 => p_a.value, // exact match or clamped to bounds
                2 => interpolate_val(p_a.value, p_b.value, p_a.time_ms, p_b.time_ms, time_ms),
                _ => 0 // default case
            };
        }

        public double depth_at_time(int time_ms)
        {
            // Returns 0 when no depths exist, and also when the depth list is empty, so 0 cannot
            // be told apart from missing data.
            return depths != null ? interpolate_value(depths, time_ms) : 0;
        }

        public Geometry.Point position_at_time(int time_ms, bool apply_transducer_offset = true)
        {
            Geometry.Point p = null;
            metric_point<Point> p_a;
            metric_point<Point> p_b;

            double interpolate_val;
            double easting;
            int result;

            // Get the raw position without offsets
            if (derive_position)
            {
                p = position_at_time_smoothed(time_ms);
            }
            else
            {
                result = find_interpolation_points(Positions, time_ms, out p_a, out p_b, out _);

                if (result == 1)
                {
                    p = new Geometry.Point(p_a.value.Y, p_a.value.X);
                }
                else
                {
                    if (result == 2)
                    {
                        // Result 0 cannot occur here because the fix branch is used only when more
                        // than ten positions were supplied.
                        interpolate_val = (double)(time_ms - p_a.time_ms) / (double)(p_b.time_ms - p_a.time_ms);

                        easting = p_a.value.X + (p_b.value.X - p_a.value.X) * interpolate_val;
                        p = new Geometry.Point(p_a.value.Y + (p_b.value.Y - p_a.value.Y) * interpolate_val, easting);
                    }
                    else
                        throw new Exception(@"Shouldn't be here");
                }
            }

            // Apply the offsets if requested and we have position
            if (apply_transducer_offset && p != null && import_options != null)
            {
                double newLat = p.Latitude;
                double newLong = p.Longitude;
                // Both offsets are applied relative to this bearing. It may come from the compass
                // headings or from the smoothed track.
                double heading = MathUtils.to_radians(this.bearing_at_time(time_ms));

                // Apply bow/stern offset (fore/aft)
                if (import_options.TransducerForeAftCM != 0)
                {
                    // Negated, so a positive fore/aft value moves the point opposite to the
                    // heading.
                    DistanceCalculations.position_at_distance_and_bearing(
                        p,
                        -1 * (import_options.TransducerForeAftCM / 100.0),
                        heading,
                        out newLat,
                        out newLong);
                }

                // Apply port/starboard offset
                if (import_options.TransducerPortStarboardCM != 0)
                {
                    // Starts from the fore/aft result, so both offsets add up. Adding PI / 2 turns
                    // the bearing 90 degrees clockwise, toward starboard.
                    DistanceCalculations.position_at_distance_and_bearing(
                        new Geometry.Point(newLat, newLong),
                        import_options.TransducerPortStarboardCM / 100.0,
                        heading + (System.Math.PI / 2),
                        out newLat,
                        out newLong);
                }

                p = new Geometry.Point(newLat, newLong);
            }

            return p;
        }

        /// <summary>
        /// Position at a specific time in track
        /// </summary>
        /// <param name="time_ms"></param>
        /// <returns></returns>
        public Geometry.Point position_at_time_smoothed(int time_ms)
        {
            var result = find_interpolation_points(Positions, time_ms, out var pointA, out var pointB, out var index);

            switch (result)
            {
                case 1:
                    return new Geometry.Point(pointA.value.Y, pointA.value.X);
                case 2:
                    var proportion = (double)(time_ms - pointA.time_ms) / (pointB.time_ms - pointA.time_ms);
                    // BezierMetrix[index] is the segment that starts at pointA, so the proportion
                    // runs along that one curve.
                    var interpolatedValue = BezierPath.CalculateBezierPoint(proportion, BezierMetrix[index].value);
                    return new Geometry.Point(interpolatedValue.Y, interpolatedValue.X);
                default:
                    return new Geometry.Point(0, 0);
            }
        }

        public double bearing_at_time_derived(int time_ms)
        {
            if (BezierMetrix.Count > 0)
            {
                var result = find_interpolation_points(Positions, time_ms, out var point_a, out var point_b, out var index);

                if (result == 1)
                {
                    // At a bound or an exact hit, index 0 uses the start of the first segment. Any
                    // other index uses the end (t = 1) of the segment that finishes at that point.
                    var bezier_derivative =
                        BezierPath.CalculateBezierTangent(index == 0 ? 0 : 1, BezierMetrix[index == 0 ? 0 : index - 1].value);
                    var p1 = BezierPath.CalculateBezierPoint(index == 0 ? 0 : 1, BezierMetrix[index == 0 ? 0 : index - 1].value);
                    // Stepping one tangent length along from the curve point gives a second point,
                    // and the bearing toward it is the direction of travel.
                    var p2 = p1 + bezier_derivative;
                    return DistanceCalculations.bearing_point_to_point_degrees(p1.Y, p1.X, p2.Y, p2.X);
                }
                if (result == 2)
                {
                    var proportion = (double)(time_ms - point_a.time_ms) / (point_b.time_ms - point_a.time_ms);
                    var bezier_derivative = BezierPath.CalculateBezierTangent(proportion, BezierMetrix[index].value);
                    var p1 = BezierPath.CalculateBezierPoint(proportion, BezierMetrix[index].value);
                    var p2 = p1 + bezier_derivative;

                    return DistanceCalculations.bearing_point_to_point_degrees(p1.Y, p1.X, p2.Y, p2.X);
                }
            }

            return 0;
        }

        public double heading_at_time(int time_ms)
        {
            // Returns NaN when there are ten or fewer headings. bearing_at_time instead falls back
            // to the track-derived bearing.
            return (Headings != null) && (Headings.Count > 10) ? interpolate_value_with_wraparound(Headings, time_ms) : double.NaN;
        }

        public double course_over_ground_at_time(int time_ms)
        {
            return bearing_at_time_derived(time_ms);
        }

        /// <summary>
        ///     returns in ME format. 0 deg is north, clockwise from there.
        ///     If heading metrics get > 10 it will use instead of computing from gps
        /// </summary>
        /// <param name="time_ms"></param>
        /// <returns></returns>
        public double bearing_at_time(int time_ms)
        {
            if ((Headings != null) && (Headings.Count > 10))
                return interpolate_value_with_wraparound(Headings, time_ms);

            return bearing_at_time_derived(time_ms);
        }

        /// <summary>
        /// Interpolate values that might cross a wraparound threshold (e.g., 359° to 1°)
        /// </summary>
        private double interpolate_value_with_wraparound(List<metric_point<double>> track, int time_ms)
        {
            var result = find_interpolation_points(track, time_ms, out var point_a, out var point_b, out var index);

            return result switch
            {
                1 => point_a.value, // exact match or clamped to bounds
                2 => handle_wraparound_interpolation(point_a, point_b, time_ms),
                _ => 0 // default case
            };
        }

        /// <summary>
        /// Handle interpolation when values might wrap around thresholds
        /// </summary>
        private double handle_wraparound_interpolation(metric_point<double> point_a, metric_point<double> point_b, int time_ms)
        {
            double valueA = point_a.value;
            double valueB = point_b.value;

            // Check if values might wrap around 360 degrees
            if (System.Math.Abs(valueA - valueB) > 180)
            {
                // Normalize by adjusting the higher value down by 360 degrees
                if (valueA > valueB)
                    valueA -= 360;
                else
                    valueB -= 360;
            }

            return interpolate_val(valueA, valueB, point_a.time_ms, point_b.time_ms, time_ms);
        }

        public double speed_mps_at_time(int time_ms)
        {
            return interpolate_value(Speeds, time_ms);
        }
    }
}
