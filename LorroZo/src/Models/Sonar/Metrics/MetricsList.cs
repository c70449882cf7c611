/*
 * Wraps a list of time-stamped points and finds which stored points bracket a given time, so
 * callers can take one sample or interpolate between two. Points stay in the order they are added.
 * PointsForTime's binary search and the min and max offsets assume they were added in ascending
 * time. Subclasses reach the underlying list through the protected field so they can rewrite it in
 * place.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace LorroZo.Models.Sonar.Metrics
{
    public class MetricsList<T> : IEnumerable<MetricPoint<T>>
    {
        protected readonly List<MetricPoint<T>> PointList;

        public MetricsList()
        {
            PointList = new List<MetricPoint<T>>();
        }

        public MetricsList(IEnumerable<MetricPoint<T>> points)
        {
            // Copies the given sequence into a new list, so later changes to the source do not
            // show here; null gives an empty list.
            PointList = points != null ? new List<MetricPoint<T>>(points) : new List<MetricPoint<T>>();
        }

        public MetricPoint<T> this[int index] => PointList[index];

        public int Count => PointList.Count;

        public IEnumerator<MetricPoint<T>> GetEnumerator()
        {
            return PointList.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public void Add(MetricPoint<T> metricPoint)
        {
            PointList.Add(metricPoint);
        }

        public void Add(MetricsList<T> metricsList)
        {
            PointList.AddRange(metricsList);
        }

        public void Clear()
        {
            PointList.Clear();
        }

        public MetricPoint<T> At(int index)
        {
            if (index >= 0 && index < PointList.Count)
                return PointList[index];
            // A bad index raises a plain Exception naming the valid range; for example, index 5
            // with 3 points reports 0 - 2.
            throw new Exception(string.Format("MetricsList index ({0}) out of range (0 - {1}).", index, PointList.Count - 1));
        }

        /// <summary>
        /// Returns all the points that make up either side of this point in time, giving the position and heading at a set time.
        /// </summary>
        public int PointsForTime(int time, out MetricPoint<T> pointOne, out MetricPoint<T> pointTwo, out int pointOneIdx)
        {
            // The result counts the real points found: 0 when empty, 1 when the time is outside
            // the range or matches a point exactly, and 2 when it lies strictly between two.
            // Unused outputs are value-less points that carry only the requested time.
            if (PointList?.Count == 0)
            {
                pointOne = new MetricPoint<T>(time);
                pointTwo = new MetricPoint<T>(time);
                pointOneIdx = -1;
                return 0;
            }

            if (time < PointList[0].TimeMs)
            {
                pointOne = PointList[0];
                pointTwo = new MetricPoint<T>(time);
                pointOneIdx = 0;
                return 1;
            }

            if (time > PointList[PointList.Count - 1].TimeMs)
            {
                pointOneIdx = PointList.Count - 1;
                pointOne = PointList[pointOneIdx];
                pointTwo = new MetricPoint<T>(time);
                return 1;
            }

            // The search uses MetricPoint.CompareTo, so only TimeMs matters; a miss returns the
            // bitwise complement of the next later point's index.
            var idx = PointList.BinarySearch(new MetricPoint<T>(time));
            if (idx < 0)
            {
                // With times 0, 100 and 200, time 150 gives ~2, so idx is 2 and points 1 and 2 are
                // returned; the range checks above keep idx between 1 and Count - 1.
                idx = ~idx;
                pointOneIdx = idx - 1;
                pointOne = PointList[pointOneIdx];
                pointTwo = PointList[idx];
                return 2;
            }

            pointOneIdx = idx;
            pointOne = PointList[idx];
            pointTwo = new MetricPoint<T>(time);
            return 1;
        }


        public int MinTimeOffset()
        {
            // An empty list reports 0, the same as a first point at time 0.
            return PointList?.Count > 0 ? PointList[0].TimeMs : 0;
        }

        public int MaxTimeOffset()
        {
            return PointList?.Count > 0 ? PointList[PointList.Count - 1].TimeMs : 0;
        }
    }
}
