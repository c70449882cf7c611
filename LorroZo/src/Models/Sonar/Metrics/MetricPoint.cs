/*
 * Pairs a millisecond time offset with a read-only value. Comparison uses only the time, so lists
 * of points sort and binary-search by time.
 */
using System;

namespace LorroZo.Models.Sonar.Metrics
{
    public class MetricPoint<T> : IComparable
    {
        public T Value { get; }

        public int TimeMs { get; }

        public MetricPoint(int time, T value)
        {
            TimeMs = time;
            Value = value;
        }

        public MetricPoint(int time)
        {
            TimeMs = time;
        }

        public int CompareTo(object obj)
        {
            return TimeMs.CompareTo((obj as MetricPoint<T>).TimeMs);
        }
    }
}
