/*
 * Side-scan variant of the segment visual. It differs from the base only in where its image
 * rectangle is placed: the segment's end time maps to the left edge and its start time to the
 * right.
 */
namespace LorroZo.LegacySonarViewer
{
    using System;
    using LorroZo.FileHandling.SonarDB;
    using LorroZo.Models.Sonar;
    using LorroZo.Models.Sonar.Metrics;
    using GalteZo.SonarViewer;
    using global::LorroZo.Core;

    public class SonarSSSegmentVisual : SonarSegmentVisual
    {
        public SonarSSSegmentVisual(SonarViewerVisual sonarVisual, SonarDBSegmentInfo segmentInfo,
            SonarViewerChannelDisplayViewModel channelViewModel)
            : base(sonarVisual, segmentInfo, channelViewModel)
        {
        }

        /// <summary>
        /// Side-scan runs opposite in time, so end and start are swapped.
        /// </summary>
        protected override System.Windows.Rect calcImageRect(SonarViewerVisual viewer)
        {
            var topLeft = viewer.position_depth_to_control_coords(SegmentInfo.EndTimeMs, SegmentInfo.UpperLimit).Value;
            var bottomRight = viewer.position_depth_to_control_coords(SegmentInfo.StartTimeMs, SegmentInfo.LowerLimit).Value;

            // The +1 includes the last pixel column and row, and Max(0, …) keeps width and height
            // from going negative. Unlike the base, the height takes no absolute value, so an
            // inverted vertical span yields zero height.
            return new System.Windows.Rect(topLeft.X, topLeft.Y, Math.Max(0, bottomRight.X + 1 - topLeft.X),
                Math.Max(0, bottomRight.Y + 1 - topLeft.Y));
        }
    }
}
