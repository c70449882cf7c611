/*
 * Draws one sonar segment into the viewer and manages the lifetime of its brushes. Render loads a
 * brush when the segment lies near the viewer's time window and drops both brushes when it leaves.
 * A new brush is held as pending and drawn over the current one while it fades in; image_loaded
 * promotes it once its fade ends. unload_image only flags a reload, which the next in-window
 * Render performs.
 */
namespace LorroZo.LegacySonarViewer
{
    using System;
    using System.Windows;
    using System.Windows.Media;
    using LorroZo.FileHandling.SonarDB;
    using LorroZo.Models.Sonar;
    using GalteZo.Core;
    using GalteZo.SonarViewer;
    using global::LorroZo.Core;

    public class SonarSegmentVisual : SonarViewerVisualComponent
    {
        /// <summary>
        /// Margin added on both sides of the visible time window, so that segments just off screen
        /// are loaded ahead.
        /// </summary>
        protected const int BufferTimeLength = 10000;

        /// <summary>
        /// Brush whose image is still loading or fading in; it becomes SegmentBrush when its fade
        /// completes.
        /// </summary>
        protected SegmentBrush PendingSegmentBrush;

        protected bool ReloadRequired = true;

        protected SegmentBrush SegmentBrush;

        public SonarSegmentVisual(SonarViewerVisual sonarVisual, SonarDBSegmentInfo segmentInfo,
            SonarViewerChannelDisplayViewModel channelViewModel) : base(sonarVisual)
        {
            this.SegmentInfo = segmentInfo;
            this.SonarFileImageLoader =
                new SonarFileImageLoader(channelViewModel.SonarViewerViewModel.SonarLog, segmentInfo.Channel);
            this.ChannelViewModel = channelViewModel;
            // Nearest-neighbour scaling keeps each sonar sample a sharp block when the image is
            // stretched.
            VisualBitmapScalingMode = BitmapScalingMode.NearestNeighbor;
        }

        public SonarDBSegmentInfo SegmentInfo { get; }

        public SonarViewerChannelDisplayViewModel ChannelViewModel { get; }

        public SonarFileImageLoader SonarFileImageLoader { get; }

        public void unload_image()
        {
            ReloadRequired = true;
        }

        public void image_loaded(SegmentBrush brush)
        {
            // A brush that a newer pending brush has replaced still calls back here. The reference
            // check ignores it, so only the latest load is promoted.
            if (ReferenceEquals(brush, this.PendingSegmentBrush))
            {
                SegmentBrush = this.PendingSegmentBrush;
                PendingSegmentBrush = null;
            }
        }

        protected void handle_load_image()
        {
            // Any previous pending brush is simply replaced, not nulled, and image_loaded ignores
            // its later callback.
            PendingSegmentBrush = new SegmentBrush(this, SegmentInfo.Channel);

            ReloadRequired = false;
        }

        public override void Render()
        {
            int width = (int) Math.Ceiling(SonarViewer.RenderSize.Width);
            int height = (int) Math.Ceiling(SonarViewer.RenderSize.Height);
            if (width <= 0 || height <= 0)
            {
                return;
            }

            // Overlap test against [Position - Width_ms - BufferTimeLength, Position +
            // BufferTimeLength]. With Position 60000 and Width_ms 20000 the window is
            // 30000..70000, so a segment spanning 65000..75000 is loaded.
            if (SegmentInfo.StartTimeMs <= ChannelViewModel.SonarViewerViewModel.Position + BufferTimeLength &&
                SegmentInfo.EndTimeMs >=
                ChannelViewModel.SonarViewerViewModel.Position - ChannelViewModel.Width_ms - BufferTimeLength)
            {
                if (this.ReloadRequired || (this.SegmentBrush == null && this.PendingSegmentBrush == null))
                {
                    this.handle_load_image();
                }

                Rect imageRect = calcImageRect(this.SonarViewer);
                using (var dc = RenderOpen())
                {
                    if (this.SegmentBrush != null)
                    {
                        dc.DrawRectangle(this.SegmentBrush.Brush, null, imageRect);
                    }

                    // Drawn after the current brush, so the incoming image fades in over the old
                    // one.
                    if (this.PendingSegmentBrush != null)
                    {
                        dc.DrawRectangle(this.PendingSegmentBrush.Brush, null, imageRect);
                    }
                }
            }
            else
            {
                // Marking both brushes null first means a load still in flight is ignored rather
                // than filling a discarded brush. RenderOpen().Close() then empties the drawing.
                this.SegmentBrush?.set_null();
                this.PendingSegmentBrush?.set_null();
                this.PendingSegmentBrush = null;
                this.SegmentBrush = null;
                RenderOpen().Close();
            }
        }

        protected virtual Rect calcImageRect(SonarViewerVisual viewer)
        {
            Point topLeft = viewer.position_depth_to_control_coords(SegmentInfo.StartTimeMs, SegmentInfo.UpperLimit).Value;
            Point bottomRight = viewer.position_depth_to_control_coords(SegmentInfo.EndTimeMs, SegmentInfo.LowerLimit).Value;
            // Height uses an absolute value, so a bottom edge above the top still gives a positive
            // height, measured from topLeft.Y.
            return new Rect(topLeft.X, topLeft.Y, Math.Max(0, bottomRight.X + 1 - topLeft.X), Math.Max(0, Math.Abs(bottomRight.Y + 1 - topLeft.Y)));
        }
    }
}
