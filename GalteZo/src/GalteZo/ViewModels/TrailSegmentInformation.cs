/*
 * Summarises one trail segment: its start time in local time, its duration, its point count and a
 * path length that is computed in the background. The length is 0 at first and is set later, with
 * a change notification.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using LorroZo.Core.Geo.Operations;
using LorroZo.Models.GPSAssets.Trails;
using GalteZo.Core;

namespace GalteZo.ViewModels
{
    public class TrailSegmentInformation : ObservableObject
    {
        private double _lengthMetres;

        /// <summary>
        /// With an empty segment, every property keeps its default value.
        /// </summary>
        internal TrailSegmentInformation(List<TrailPoint> segment)
        {
            if (segment.Count > 0)
            {
                StartTime = segment[0].Time.LocalDateTime;
                // The duration is the last point's time minus the first point's time.
                Duration = segment[segment.Count - 1].Time - segment[0].Time;

                double lengthMetres = 0;
                // The distance is computed on the thread pool. FromCurrentSynchronizationContext
                // throws if the constructing thread has no synchronization context, so this
                // constructor must run on a thread such as the UI thread, where the result is
                // later assigned.
                Task.Run(() =>
                {
                    lengthMetres = DistanceCalculations.DistanceForPath(segment);
                }).ContinueWith((p) =>
                {
                    LengthMetres = lengthMetres;
                }, TaskScheduler.FromCurrentSynchronizationContext());

                NumPoints = segment.Count;
            }
        }

        public DateTime StartTime { get; }

        public TimeSpan Duration { get; }

        public int NumPoints { get; }

        public double LengthMetres
        {
            get { return _lengthMetres; }
            set
            {
                _lengthMetres = value;
                NotifyPropertyChanged(nameof(LengthMetres));
            }
        }
    }
}
