/*
 * Turns a stored sonar segment into a frozen indexed bitmap. load_image_for_visual_async reads the
 * segment's bytes through an image reader and remaps each byte with brightness and contrast. It
 * builds an 8-bit palette bitmap on a worker task and passes it to the brush on the calling
 * thread's synchronization context. Depth and index helpers convert between a distance within a
 * depth span and a pixel column.
 */
namespace LorroZo.LegacySonarViewer
{
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Media;
    using System.Windows.Media.Imaging;
    using LorroZo.FileHandling.SonarDB;
    using LorroZo.Models.Sonar;
    using GalteZo.ViewModels;
    using LorroZo.Models.Sonar.Metrics;
    using System.Threading.Tasks;
    using LorroZo.Core;

    public class SonarFileImageLoader
    {
        private List<Color> _palette;
        public eSonarChannel _sonarChannel;
        private bool _sonar_file_opened;
        private readonly LorroZo.Models.Sonar.SonarLog _sonarLog;
        private readonly TrackMetrics _trackMetrics;
        private readonly sidescan_auto_gain _autogain;

        public List<Color> Palette
        {
            get { return SelectedPalette?.LegacySonarPalette; }
        }

        public Palette SelectedPalette { get; set; }

        /// <summary>
        /// Contrast correction factor: 0 gives 1.0, and 128 gives 259*383/(255*131), about 2.97. It
        /// rises steeply as sensitivity nears 259, where the divisor becomes zero.
        /// </summary>
        public double contrast_factor(int sensitivity)
        {
            return (259.0 * (sensitivity + 255.0)) / (255.0 * (259.0 - sensitivity));
        }

        public class segment_bitmap_info
        {
            public int ping_width;
            public int height;
            public byte[] data;
            public int offset_top;
            public int offset_bottom;
        }

        public SonarFileImageLoader(LorroZo.Models.Sonar.SonarLog sonarLog, eSonarChannel sonarChannel)
        {
            _sonarChannel = sonarChannel;
            _sonarLog = sonarLog;
            if (sonarLog.TrackChannels.ContainsKey(sonarChannel))
            {
                _trackMetrics = sonarLog.TrackChannels[sonarChannel].TrackMetrics;
            }
        }

        /// <summary>
        /// Shifts the byte by brightness*150, scales its distance from mid-grey 128 by contrast,
        /// and clamps the result to 0..255. Example: raw 100, contrast 1, brightness 0.2 gives
        /// 100+30-128=2, then 2+128=130.
        /// </summary>
        protected byte adjust_raw_value(byte raw_value, double contrast, double brightness)
        {
            return (byte)Math.Min(255, Math.Max(0, ((int)(contrast * (raw_value + brightness * 150.0 - 128) + 128))));
        }

        public void load_image_for_visual_async(SegmentBrush brush, SonarDBSegmentInfo segmentInfo, bool slantRangeCorrect, bool gainAdjust, float brightness, float sensitivity, Palette palette)
        {
            SelectedPalette = palette;
            WriteableBitmap wb = null;
            Task.Run(() =>
            {
                segment_bitmap_info seg_info = new segment_bitmap_info
                {
                    data = load_segment_bytes(segmentInfo),
                    height = segmentInfo.PingCount,
                    offset_top = 0,
                    ping_width = segmentInfo.PingLength
                };
                for (int i = 0; i < seg_info.data.Length; ++i)
                {
                    // The sensitivity argument is used directly as the contrast multiplier here.
                    seg_info.data[i] = this.adjust_raw_value(seg_info.data[i], sensitivity, brightness);
                }

                // With zero pings or zero ping length, wb stays null and the brush receives a null
                // image.
                if (seg_info.ping_width > 0 && seg_info.height > 0)
                {
                    // Palette is read inside the task, so it uses whatever SelectedPalette holds
                    // at that moment.
                    BitmapPalette p = new BitmapPalette(Palette);
                    wb = new WriteableBitmap(seg_info.ping_width, seg_info.height, 96, 96, PixelFormats.Indexed8, p);
                    Int32Rect rect = new Int32Rect(0, 0, seg_info.ping_width, seg_info.height);
                    // Indexed8 uses one byte per pixel, so the stride equals ping_width and data
                    // must hold ping_width*height bytes.
                    wb.WritePixels(rect, seg_info.data, seg_info.ping_width, 0);
                    // Freezing lets the bitmap built on the worker thread be used by the UI
                    // thread.
                    wb.Freeze();
                }
            }).ContinueWith(p =>
            {
                // ContinueWith without options runs even when the first task faulted; in that case
                // wb is still null.
                brush.set_image_brush(wb);
            },TaskScheduler.FromCurrentSynchronizationContext());
        }

        public byte[] load_segment_bytes(SonarDBSegmentInfo segmentInfo)
        {
            // Gives null when no reader is found for the channel and file.
            return sonar_image_reader_manager.get_image_reader(segmentInfo.Channel, _sonarLog.FullFilename)?.read_bytes_for_segment(segmentInfo);
        }

        private int IndexForDepthM(double lowerLimit, double upperLimit, double depth, int width)
        {
            // Scales depth by width over the span size and clamps to 0..width-1. For a span of
            // 0..20, depth 5 and width 400 this gives 100. Only the span's size is used, not its
            // start.
            return Math.Max(0, Math.Min(width - 1, (int)(depth / Math.Abs(lowerLimit - upperLimit) * width)));
        }

        private double DepthMForIndex(double lowerLimit, double upperLimit, int index, int width)
        {
            // Inverse of IndexForDepthM, without clamping: index 100 of 400 over a 20 m span gives
            // 5.
            return (((float)index) / width) * Math.Abs(lowerLimit - upperLimit);
        }
    }
}
