/*
 * Wraps a Track for display, exposing its primary track's points and extent, plus two display
 * flags that are kept opposite to each other.
 */
using System.Collections.Generic;
using LorroZo.Core.Geo.Geometry;
using LorroZo.FileHandling.Utils;
using LorroZo.Models;

namespace LorroZo.ViewModels
{

    public class TrackViewModel
    {
        private bool _show_sidescan;
        private bool _show_track_points;
        private Track _track;

        public TrackViewModel(Track track, file_progress_callback callback)
        {
            Track = track;
        }

        /// <summary>
        /// Null when the track has no primary track, because of the null-conditional access; Extent
        /// behaves the same way.
        /// </summary>
        public List<TrackPoint> TrackPoints => Track.PrimaryTrack?.Track_points;

        public GeographicExtent Extent => Track.PrimaryTrack?.Extent;

        public Track Track
        {
            get { return _track; }
            set { _track = value; }
        }

        /// <summary>
        /// Setting either flag writes the opposite value into the other, so setting ShowSidescan to
        /// false turns track points on; both flags start false until one is set.
        /// </summary>
        public bool ShowSidescan
        {
            get { return _show_sidescan; }
            set
            {
                _show_sidescan = value;
                _show_track_points = !value;
            }
        }

        public bool ShowTrackPoints
        {
            get { return _show_track_points; }
            set
            {
                _show_track_points = value;
                _show_sidescan = !value;
            }
        }
    }
}
