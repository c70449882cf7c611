/*
 * Renders one sonar log channel with Direct3D 11 into a DXImageSource, then paints that image into
 * this visual's drawing through an ImageBrush. The constructor derives the ping rate, builds the
 * scene and texture manager, and listens to the view model for palette and sampler changes. Render
 * converts the control size to device pixels, updates the transform for the visible time window,
 * requests texture patches around it and redraws. reset rebuilds the draw arguments whenever the
 * pixel size changes, before redraw uses them. While patches are still arriving, a 50 ms
 * dispatcher timer calls Render again; subclasses supply the pixels-per-ping value, the vertices
 * and the transform holder.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using static System.Math;
using System.Timers;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;
using LorroZo.Models.Sonar;
using LorroZo.ViewModels.Sonar;
using GalteZo.DirectX10;
using GalteZo.WeakEventListeners;
using SharpDX;
using SharpDX.Direct3D11;
using SharpDX.Mathematics.Interop;
using SharpDX.WPF;
using Point = System.Windows.Point;
using Rect = System.Windows.Rect;

namespace GalteZo.SonarViewer
{
    internal abstract class SonarVisual : SonarViewerVisualComponent, IDXAssetConsumer
    {
        /// <summary>
        /// Margin added to each side of the visible window, in the same units as Position, when
        /// requesting texture patches.
        /// </summary>
        private const int BUFFER = 10000;
        private readonly ImageBrush _brush;
        private readonly D3D11 _renderer;
        private readonly WeakEventListener<PropertyChangedEventArgs> _view_model_property_changed;
        protected int patch_height;
        protected int patch_width;
        private DrawEventArgs _draw_args;
        private DXImageSource _image;

        /// <summary>
        /// Default to 1 and are replaced by the monitor's DPI scale in the constructor.
        /// </summary>
        private readonly double _dpiScaleX = 1;
        private readonly double _dpiScaleY = 1;
        /// <summary>
        /// RenderWidth and RenderHeight are device pixels; the 96Dpi fields hold the same size in
        /// WPF units.
        /// </summary>
        protected int RenderHeight;
        protected int RenderWidth;
        protected int RenderHeight96Dpi;
        protected int RenderWidth96Dpi;
        /// <summary>
        /// Kept at 10 when the log has no file index entries.
        /// </summary>
        protected double pings_per_second = 10;
        /// <summary>
        /// Event query that redraw uses to wait until the GPU has finished a frame.
        /// </summary>
        private SharpDX.Direct3D11.Query q;
        protected DX10SonarViewerScene _scene;
        protected SonarViewerDynamicTextureManager _texture_manager;
        private DispatcherTimer _texture_update_timer;

        protected SonarLogChannel SonarLog;
        protected IDirectXTransformHolder _transform_holder;
        protected SonarViewerChannelDisplayViewModel _view_model;


        protected SonarVisual(SonarViewerVisual sonar_viewer, SonarViewerChannelDisplayViewModel view_model, int patch_width = 2048, int patch_height = 512)
            : base(sonar_viewer)
        {
            this.patch_width = patch_width;
            this.patch_height = patch_height;
            SonarLog = view_model.SonarLogChannel;
            _view_model = view_model;

            _image = new DXImageSource();

            _image.IsFrontBufferAvailableChanged += _image_IsFrontBufferAvailableChanged;
            _brush = new ImageBrush {ImageSource = _image};
            var dpiScale = VisualTreeHelper.GetDpi(this);
            _dpiScaleX = dpiScale.DpiScaleX;
            _dpiScaleY = dpiScale.DpiScaleY;


            if (SonarLog.SonarFileIndexEntries.Count > 0)
            {
                var num_pings = SonarLog.SonarFileIndexEntries.Sum((entry) => entry.PingCount);
                // Average ping spacing turned into a rate: entries spanning 0 to 20000 ms with 400
                // pings give 50 ms per ping, so 1000 / 50 = 20 pings per second.
                pings_per_second = 1000.0 / ((SonarLog.SonarFileIndexEntries.Last().EndTimeMs - SonarLog.SonarFileIndexEntries[0].StartTimeMs) / num_pings);
            }

            _renderer = new D3D11(false);

            _scene = new DX10SonarViewerScene(SonarLog.Channel)
            {
                Renderer = _renderer,
            };

            // Times are divided by 1000 and depths by 100; max depth goes in the third argument
            // and min depth in the fourth.
            _scene.attach_track(
                SonarLog.SonarIndexInfo.MinTime / 1000f,
                SonarLog.SonarIndexInfo.MaxTime / 1000f,
                (float) (SonarLog.MaxDepth / 100.0),
                (float) (SonarLog.MinDepth / 100.0),
                SonarLog.AutoGain);


            _scene.set_palette(_view_model.SelectedPalette.PaletteColors.ToArray());
            // Starts with the widest possible range, so nothing is cut off by range.
            _scene.set_start_and_end_ranges(float.MinValue, float.MaxValue);

            _texture_manager = new SonarViewerDynamicTextureManager(_view_model.SonarViewerViewModel.SonarLog, 150, this.patch_width, this.patch_height, SonarLog.SonarFileIndexEntries,_scene);

            _texture_manager.PatchLoaded += patch_loaded;

            // Linear filtering when SamplerMode is true, nearest-point filtering otherwise.
            _scene.set_texture_sample_mode(_view_model.SamplerMode ? SharpDX.Direct3D11.Filter.MinMagMipLinear : SharpDX.Direct3D11.Filter.MinMagMipPoint);

            q = new SharpDX.Direct3D11.Query(_scene.Renderer.Device, new QueryDescription()
            {
                Type = SharpDX.Direct3D11.QueryType.Event,
                Flags = SharpDX.Direct3D11.QueryFlags.None,
            });

            _view_model_property_changed = new WeakEventListener<PropertyChangedEventArgs>(on_view_model_property_changed);
            // An empty property name subscribes to every property change, and the weak listener
            // keeps the view model from holding this visual alive.
            PropertyChangedEventManager.AddListener(
                view_model,
                _view_model_property_changed,
                string.Empty
            );

            DXAssetManager.Instance.register_asset_consumer(this);
        }

        public void Detach()
        {
            // The timer is stopped first so it cannot trigger another Render while the GPU objects
            // are released.
            _texture_update_timer?.Stop();
            _texture_update_timer = null;
            if (_texture_manager != null)
                _texture_manager.PatchLoaded -= patch_loaded;
            _texture_manager = null;
            q?.Dispose();
            q = null;
            if (_scene != null)
            {
                _scene.Renderer.Dispose();
                _scene.Renderer = null;
            }

            _brush.ImageSource = null;
            _image = null;
        }

        private void _image_IsFrontBufferAvailableChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // A lost front buffer is rebuilt only once a non-zero size has been rendered.
            if (_image != null && _image.IsFrontBufferAvailable && RenderHeight > 0 && RenderWidth > 0)
            {
                reset();
                redraw();
            }
        }

        private void on_view_model_property_changed(object sender, PropertyChangedEventArgs args)
        {
            // A palette change is not redrawn here; it appears on the next Render. Only a sampler
            // change redraws at once.
            if (args.PropertyName == "SelectedPalette")
                _scene.set_palette(_view_model.SelectedPalette.PaletteColors.ToArray());
            if (args.PropertyName == "SamplerMode")
            {
                _scene.set_texture_sample_mode(_view_model.SamplerMode ? SharpDX.Direct3D11.Filter.MinMagMipLinear : SharpDX.Direct3D11.Filter.MinMagMipPoint);
                redraw();
            }
        }

        public override void Render()
        {
            // Any pending retry is cancelled; a new one is started at the end only if updates
            // remain.
            _texture_update_timer?.Stop();
            _texture_update_timer = null;

            // Example: a width of 500.4 units at scale 1.25 gives 501, then 626.25, rounded up to
            // 627 device pixels.
            RenderWidth96Dpi = (int)Ceiling(SonarViewer.RenderSize.Width);
            RenderWidth = (int)Ceiling(RenderWidth96Dpi*_dpiScaleX);
            RenderHeight96Dpi = (int)Ceiling(SonarViewer.RenderSize.Height);
            RenderHeight = (int)Ceiling(RenderHeight96Dpi*_dpiScaleY);

            // With a zero size nothing is drawn and no retry timer is started.
            if (RenderHeight <= 0 || RenderWidth <= 0)
                return;

            var visible_range = new Rect(
                new Point(
                    _view_model.SonarViewerViewModel.Position - _view_model.Width_ms,
                    SonarViewer.UpperLimit),
                new Point(
                    _view_model.SonarViewerViewModel.Position,
                    SonarViewer.LowerLimit)
            );

            // Created once, on the first Render, then updated for each new window.
            if (_transform_holder == null)
            {
                _transform_holder = create_transform_holder(visible_range);
            }
            _transform_holder.update(visible_range);

            // Example: Position 60000 and Width_ms 20000 request textures from 30000 to 70000.
            _texture_manager.load_texture_for_range((int)(_view_model.SonarViewerViewModel.Position - _view_model.Width_ms) - BUFFER, (int)_view_model.SonarViewerViewModel.Position + BUFFER, _view_model.NoiseReduction, _view_model.NoiseReductionPasses == eNoiseReduction.x2);

            // True means some patches are still waiting to be uploaded.
            var texture_update_pending = _texture_manager.upload_pending_updates();

            _scene.pixels_per_ping = pixels_per_ping();
            create_dx_vertices();

            _scene.set_scale_and_translate(_transform_holder.scale_x, _transform_holder.scale_y, _transform_holder.translate_x, _transform_holder.translate_y);
            _scene.set_range((float) SonarViewer.LowerLimit, (float) SonarViewer.UpperLimit);

            set_image_attributes();

            // The draw arguments carry the target size, so they are rebuilt whenever the image
            // size no longer matches.
            if (_draw_args == null || _image.PixelWidth != RenderWidth || _image.PixelHeight != RenderHeight)
                reset();

            redraw();

            if (texture_update_pending)
                _texture_update_timer = new DispatcherTimer(TimeSpan.FromMilliseconds(50), DispatcherPriority.Normal, on_texture_update_timer, Application.Current.MainWindow.Dispatcher);
        }

        private void reset()
        {
            // Draw arguments target the shared image at the device-pixel size; the renderer and
            // viewport are reset to match.
            _draw_args = new DrawEventArgs()
            {
                TotalTime = TimeSpan.Zero,
                DeltaTime = TimeSpan.Zero,
                RenderSize = new Size(RenderWidth, RenderHeight),
                Target = _image,
            };

            _scene.Renderer.Reset(_draw_args);

            _scene.set_viewport_dimensions(RenderWidth, RenderHeight);
        }

        private void redraw()
        {
            // RenderOpen replaces the visual's previous drawing with the one made here.
            using (var dc = RenderOpen())
            {
                _scene.Renderer.Render(_draw_args);

                // The loop yields until the GPU signals the event, so the image is invalidated
                // only after the frame is complete.
                _scene.Renderer.Device.ImmediateContext.End(q);

                while (!_scene.Renderer.Device.ImmediateContext.IsDataAvailable(q))
                {
                    System.Threading.Thread.Yield();
                }

                _image.Invalidate();


                // Drawn in WPF units so the device-pixel image fills the control exactly at the
                // current DPI.
                dc.DrawRectangle(_brush, null, new Rect(new Point(0, 0), new Point(RenderWidth96Dpi, RenderHeight96Dpi)));
            }
        }

        private void render_calculated_depth_points(SonarLogChannel sonarLog, DrawingContext dc, int display_start_time,
            int display_end_time)
        {
            var points = new List<Point>();
            // Samples depth every 500 ms, end time included; if start is after end the geometry
            // stays empty.
            for (double time = display_start_time; time <= display_end_time; time += 500)
            {
                points.Add(SonarViewer.position_depth_to_control_coords((int)time,
                    sonarLog.TrackMetrics.DepthAtTime((int) time) / 100.0).Value);
            }

            var streamGeometry = new StreamGeometry();
            if (points.Count > 0)
            {
                using (var ctx = streamGeometry.Open())
                {
                    ctx.BeginFigure(points[0], false, false);
                    ctx.PolyLineTo(points, true, false);
                }
            }

            dc.DrawGeometry(null, new Pen(Brushes.HotPink, 3), streamGeometry);
        }

        /// <summary>
        /// A DispatcherTimer repeats, but Render stops it on entry, so each tick acts as one retry.
        /// </summary>
        private void on_texture_update_timer(object sender, EventArgs args)
        {
            Render();
        }

        /// <summary>
        /// Restarting the timer on every loaded patch means a burst of loads leads to a single
        /// Render 50 ms after the last one.
        /// </summary>
        private void patch_loaded(object sender, EventArgs args)
        {
            if (_texture_update_timer != null)
            {
                _texture_update_timer.Stop();
                _texture_update_timer = null;
            }

            _texture_update_timer = new DispatcherTimer(TimeSpan.FromMilliseconds(50), DispatcherPriority.Normal, on_texture_update_timer, Application.Current.MainWindow.Dispatcher);
        }

        protected abstract float pixels_per_ping();
        protected abstract void create_dx_vertices();

        protected virtual void set_image_attributes()
        {
            // Brightness and contrast come from the view model; the third value is fixed at 1.0.
            this._scene.set_image_attributes(_view_model.Brightness, _view_model.Contrast, 1.0f);
        }
        protected abstract IDirectXTransformHolder create_transform_holder(Rect visible_range);

        private void render_depth_points(SonarLogChannel sonarLog, DrawingContext dc, int display_start_time, int display_end_time)
        {
        }

      }
}
