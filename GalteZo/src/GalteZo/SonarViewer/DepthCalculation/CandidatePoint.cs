/*
 * Holds one candidate depth sample with its processed and raw values, and orders candidates so
 * that a non-generic sort puts the highest Value first.
 */
using System;

namespace GalteZo.SonarViewer.DepthCalculation
{
    class CandidatePoint : IComparable
    {
        internal float RawValue;
        internal float Value;
        internal float Depth;

        internal CandidatePoint(float depth, float value, float rawValue)
        {
            Depth = depth;
            Value = value;
            RawValue = rawValue;
        }

        public int CompareTo(object obj)
        {
            return CompareTo((CandidatePoint)obj);
        }

        /// <summary>
        /// Comparison is reversed, so sorting yields descending Value; a non-CandidatePoint
        /// argument fails the cast.
        /// </summary>
        private int CompareTo(CandidatePoint p)
        {
            return p.Value.CompareTo(Value);
        }
    }
}
