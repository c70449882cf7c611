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
        /// Side-scan runs opposite in time. End and start are swapped and X is mirrored about the
        /// viewer width, e.g. x 100 in an 800-wide view becomes 700.
        /// </summary>
        protected override System.Windows.Rect calcImageRect(SonarViewerVisual viewer)
        {
            var topLeft = viewer.position_depth_to_control_coords(SegmentInfo.EndTimeMs, SegmentInfo.UpperLimit).Value;
            var bottomRight = viewer.position_depth_to_control_coords(SegmentInfo.StartTimeMs, SegmentInfo.LowerLimit).Value;
            System.Windows.Point newTopLeft = new System.Windows.Point(viewer.RenderSize.Width - topLeft.X, topLeft.Y);
            System.Windows.Point newBottomRight = new System.Windows.Point(viewer.RenderSize.Width - bottomRight.X, bottomRight.Y);

            return new System.Windows.Rect(newTopLeft.X, newTopLeft.Y, Math.Max(0, newBottomRight.X + 1 - newTopLeft.X),
                Math.Max(0, newBottomRight.Y + 1 - newTopLeft.Y));
        }
    }
}
