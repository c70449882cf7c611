using System.Collections.Generic;
using LorroZo.Core.Geo.Geometry;
using LorroZo.Core.Geo.Operations;
using LorroZo.FileHandling.NativeImporters.BottomClassification;
using LorroZo.FileHandling.NativeImporters.PingReaders;
using LorroZo.Models.Sonar;

namespace LorroZo.FileHandling.NativeImporters.PingConsumers
{
    /// <summary>
    /// Builds the boat track from pings that have a position, keeping a point only when it is at
    /// least half a metre from the last kept point.
    /// </summary>
    public class TrackPointImporter : IPingConsumer
    {
        private SonarLogDataPoint? _lastSonarLogDataPoint;

        private readonly hardness_calculator _hardnessCalculator;

        internal TrackPointImporter(hardness_calculator hardnessCalculator = null)
        {
            _hardnessCalculator = hardnessCalculator;

            TrackPoints = new List<SonarLogDataPoint>();
        }

        public List<SonarLogDataPoint> TrackPoints { get; }

        public void process_ping(PingData ping)
        {
            // Every ping goes to the hardness calculator, including those without a position, so
            // hardness can use returns between kept track points.
            _hardnessCalculator?.add_ping(ping);

            if (!ping.has_valid_position) return;

            // filter to exclude points less than half a metre apart. speeds it up.

            if (!_lastSonarLogDataPoint.HasValue ||
                _lastSonarLogDataPoint.Value.DistancePointToPointMetres(new Point(ping.latitude, ping.longitude)) >= 0.5)
            {
                // Depth is stored in centimetres: a depth of 3.25 m becomes 325.
                _lastSonarLogDataPoint = new SonarLogDataPoint(ping.latitude, ping.longitude, ping.depth_m * 100,
                    ping.time_ms, ping.heading, null);
                TrackPoints.Add(_lastSonarLogDataPoint.Value);

                // Hardness values are only set from the second kept point onwards; the first point
                // never gets them.
                if(_hardnessCalculator != null && TrackPoints.Count > 1)
                    _hardnessCalculator.set_track_point_hardness_values(TrackPoints[TrackPoints.Count - 1].HardnessValues);
            }
        }

        /// <summary>
        /// Filtering runs after all points are collected, so the half-metre spacing was judged
        /// against points that may later be removed.
        /// </summary>
        public void Completed()
        {
            // remove tracks that are outside the lat/lon range. we're or are using a 32bit float conversion during serialisation and
            // the conversion to single might put it outside the range of a float.

            TrackPoints.RemoveAll(s => !Point.CoordinatesWithinRange(s.Latitude, s.Longitude));

            // remove any tracks that are in null island.
            const double EPSILON = 0.000001;
            TrackPoints.RemoveAll(s => System.Math.Abs(s.Latitude) < EPSILON && System.Math.Abs(s.Longitude) < EPSILON);
        }
    }
}
