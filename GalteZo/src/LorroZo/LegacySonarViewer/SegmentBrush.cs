/*
 * Wraps one image brush for a sonar segment and fills it asynchronously. The constructor picks an
 * orientation transform from the channel and asks the visual's loader for the bitmap. The loader
 * calls set_image_brush back on the UI thread, which fades the image in. When the fade ends, the
 * brush hands itself to the visual through image_loaded. set_null marks the brush as dead so that
 * an image arriving later is ignored.
 */
namespace LorroZo.LegacySonarViewer
{
    using System;
    using GalteZo.Core;
    using GalteZo.SonarViewer;
    using global::LorroZo.Core;
    using global::LorroZo.FileHandling.SonarDB;
    using System.Windows.Media.Animation;
    using System.Windows.Media;
    using System.Windows;

    public class SegmentBrush : ObservableObject
    {
        /// <summary>
        /// Shared by every brush of a downward channel: it flips the image vertically and then
        /// turns it 90 degrees, both about the brush centre, because a relative transform works in
        /// 0..1 brush coordinates.
        /// </summary>
        private static readonly TransformGroup _2DTransform;
        private static readonly Transform PortTransform;
        private static readonly Transform StarboardTransform;
        private readonly LorroZo.Core.eSonarChannel _channel;
        private SonarSegmentVisual _visual;

        static SegmentBrush()
        {
            _2DTransform = new TransformGroup();
            _2DTransform.Children.Add(new ScaleTransform(1, -1, 0.5, 0.5));
            _2DTransform.Children.Add(new RotateTransform(90, 0.5, 0.5));
            // Negative scale on both axes turns port images half a turn; starboard images are only
            // flipped vertically.
            PortTransform = new ScaleTransform(-1, -1, 0.5, 0.5);
            StarboardTransform = new ScaleTransform(1, -1, 0.5, 0.5);
        }

        private static Transform TransformForChannel(eSonarChannel channel)
        {
            switch (channel)
            {
                case LorroZo.Core.eSonarChannel.echobottomdownlow:
                case LorroZo.Core.eSonarChannel.echogoodstuffdownhigh:
                case LorroZo.Core.eSonarChannel.echowatercolumndownmiddle:
                {
                    return _2DTransform;
                }

                case LorroZo.Core.eSonarChannel.sidescanportsoft:
                {
                    return PortTransform;
                }

                case LorroZo.Core.eSonarChannel.sidescanstarboardsoft:
                {
                    return StarboardTransform;
                }

                default:
                {
                    // Only the five channels above are handled; the factory builds visuals only
                    // for these same channels.
                    throw new ArgumentOutOfRangeException("channel", channel, null);
                }
            }
        }

        internal System.Windows.Media.ImageBrush Brush { get; }

        public bool IsNull { get; private set; }

        /// <summary>
        /// IsNull is never cleared once set, so set_image_brush ignores any image that arrives
        /// afterwards and the brush stays empty.
        /// </summary>
        public void set_null()
        {
            this.IsNull = true;
            if (this.Brush != null)
            {
                this.Brush.ImageSource = null;
            }
        }

        public bool AnimateOpacity { get; set; }

        internal SegmentBrush(SonarSegmentVisual visual, LorroZo.Core.eSonarChannel channel)
        {
            IsNull = false;
            _visual = visual;
            _channel = channel;
            Brush = new ImageBrush {RelativeTransform = TransformForChannel(_channel)};
            // Loading starts at construction. The loader schedules its continuation on the current
            // synchronization context, so the brush must be created on the UI thread.
            visual.SonarFileImageLoader.load_image_for_visual_async(this, visual.SegmentInfo, false,
                visual.ChannelViewModel.GainByDistCorrection, visual.ChannelViewModel.Brightness,
                visual.ChannelViewModel.Contrast, visual.ChannelViewModel.SelectedPalette);
        }

        public void set_image_brush(ImageSource image)
        {
            if (this.IsNull)
            {
                return;
            }

            this.Brush.ImageSource = image;
            Brush.Opacity = 0;
            var animation = new DoubleAnimation
            {
                From = 0,
                To = 1,
                Duration = TimeSpan.FromMilliseconds(100),
                FillBehavior = FillBehavior.Stop
            };
            animation.Completed += this.on_opacity_animation_complete;
            this.Brush.BeginAnimation(ImageBrush.OpacityProperty, animation);
            // The animated value overrides this local value while the fade runs. With
            // FillBehavior.Stop the animation is removed when it ends, and this local 1 is the
            // opacity that stays.
            Brush.Opacity = 1;
        }

        private void on_opacity_animation_complete(object sender, EventArgs args)
        {
            // Runs only after a full fade. The visual swaps this brush in only if it is still its
            // pending brush. Clearing _visual drops the reference back to the visual.
            this._visual.image_loaded(this);
            this._visual = null;
        }
    }
}
