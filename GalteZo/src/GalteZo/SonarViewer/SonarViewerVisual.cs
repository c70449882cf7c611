/*
 * Draws one sonar channel as a WPF element whose children are SonarViewerVisualComponent objects,
 * and turns mouse, keyboard, wheel and touch input into pan and zoom changes on two view models.
 * Setting the DataContext to a SonarViewerChannelDisplayViewModel wires it up: the element
 * subscribes to that model and its SonarViewerViewModel, copies limits, position and scale into
 * dependency properties, and builds either one hardware-drawn component or one software visual per
 * segment. View-model changes flow back into those properties, whose callbacks invalidate the
 * element so OnRender asks each component to redraw. Subclasses supply all pixel, time, depth and
 * location conversions.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using LorroZo.LegacySonarViewer;
using LorroZo.Models.Sonar;
using LorroZo.Core;
using GalteZo.Controls.TouchEvents;
using GalteZo.GeoPlotter;
using GalteZo.ViewModels;
using GalteZo.ViewModels.Commands;
using GalteZo.WeakEventListeners;
using GalteZo.UserSettings;

namespace GalteZo.SonarViewer
{
    /// <summary>
    /// Base for sonar channel viewers. It keeps the VisualComponents list in step with its visual
    /// children and leaves coordinate conversion, the depth scale and ruler handling to subclasses.
    /// </summary>
    public abstract class SonarViewerVisual : FrameworkElement
    {
        /// <summary>
        /// Listeners for the two application-wide singletons are held in fields because
        /// PropertyChangedEventManager keeps only weak references to them. The fields keep each
        /// listener alive as long as this element lives, and the singletons never hold the element
        /// strongly.
        /// </summary>
        private readonly WeakEventListener<PropertyChangedEventArgs> _mainDisplayViewModelChangedEventListener;
        /// <summary>
        /// Redraws on any property change of ApplicationSettingsViewModel.Instance.
        /// </summary>
        private readonly WeakEventListener<PropertyChangedEventArgs> _units_changed_listener;
        /// <summary>
        /// Helper that raises DoubleTouchDown on this element; OnDoubleTouchDown turns AutoFit back
        /// on.
        /// </summary>
        private readonly DoubleTouchDownEvent DoubleTouchDown;
        /// <summary>
        /// Helper whose TouchAndHold event opens the context menu at the touch point.
        /// </summary>
        private readonly TouchAndHoldEvent TouchAndHold;
        #region Dependency Properties

        /// <summary>
        /// Time position of the view, in the units of Width_ms. The zoom code treats it as the
        /// later edge of the shown span, so the centre lies at Position minus Width_ms / 2.
        /// zoom_to_extent animates it.
        /// </summary>
        public static DependencyProperty PositionProperty = DependencyProperty.Register(
            "Position", typeof(double), typeof(SonarViewerVisual),
            new UIPropertyMetadata((double)0, PositionPropertyChanged));

        /// <summary>
        /// Depth limits mirrored from the channel view model; a change only redraws. zoom_to_extent
        /// animates both this and UpperLimit.
        /// </summary>
        public static DependencyProperty LowerLimitProperty = DependencyProperty.Register(
            "LowerLimit", typeof(double), typeof(SonarViewerVisual),
            new UIPropertyMetadata((double)0, LowerLimitPropertyChanged));

        public static DependencyProperty UpperLimitProperty = DependencyProperty.Register(
            "UpperLimit", typeof(double), typeof(SonarViewerVisual),
            new UIPropertyMetadata((double)0, UpperLimitPropertyChanged));

        /// <summary>
        /// Time per pixel: zoom sets it to the new width in ms divided by RenderSize.Width, so 800
        /// ms across 400 px gives 2.
        /// </summary>
        public static DependencyProperty HorizontalScaleProperty = DependencyProperty.Register(
            "HorizontalScale", typeof(double), typeof(SonarViewerVisual),
            new UIPropertyMetadata((double)0, HorizontalScalePropertyChanged));

        #endregion

        #region Members

        /// <summary>
        /// _visual_view_model becomes null when the DataContext is anything other than a channel
        /// view model, while _viewer_view_model keeps its last value.
        /// </summary>
        public SonarViewerChannelDisplayViewModel _visual_view_model { get; set; }
        public SonarViewerViewModel _viewer_view_model { get; set; }
        /// <summary>
        /// Last value that passed through the Position setter. It starts at -1000, so a first
        /// assignment of any other value is stored.
        /// </summary>
        private double _position = -1000;
        /// <summary>
        /// Created lazily by add_scale through createSonarDepthScaleVisual and then reused;
        /// remove_scale only takes it out of VisualComponents.
        /// </summary>
        private SonarDepthScaleVisual _depth_scale;
        /// <summary>
        /// Wheel zoom step: scrolling toward the user shows 1.2 times the span, and scrolling away
        /// shows 1/1.2, about 0.83 of it.
        /// </summary>
        private readonly double ZOOM_FACTOR = 1.2;
        /// <summary>
        /// Actual visual child list. OnVisualComponentsCollectionChanged adds and removes items
        /// here in the same order as VisualComponents, so index i in GetVisualChild matches.
        /// </summary>
        protected VisualCollection _visual_children;
        /// <summary>
        /// Decided again on every DataContext change from App.HasDirectX and the user setting. It
        /// selects one hardware component or per-segment software visuals, and
        /// ReplaceSegmentVisuals acts only when it is false.
        /// </summary>
        protected bool _usingHardwareGraphics = true;
        /// <summary>
        /// Time/depth point under the pointer when a left-button Move pan or a middle-button pan
        /// began, and null when no pan runs. OnMouseMove uses it as a fixed anchor.
        /// </summary>
        private Point? _start_pan_point;
        /// <summary>
        /// Time/depth corner where a zoom-box drag started; set together with _zoom_box and cleared
        /// on left button up.
        /// </summary>
        private Point? _zoom_box_start = null;
        /// <summary>
        /// Created afresh on each left press in Move mode.
        /// </summary>
        protected MomentumPan _momentum_pan;

        /// <summary>
        /// Ordered list of drawn components. Items added later become later visual children, so
        /// they lie on top of earlier ones.
        /// </summary>
        private ObservableCollection<SonarViewerVisualComponent> _visual_components;
        /// <summary>
        /// Rubber-band rectangle shown while dragging in Zoom mode. It is in VisualComponents only
        /// during the drag.
        /// </summary>
        private SonarViewerZoomBox _zoom_box;

        /// <summary>
        /// Called on every plotter mouse-mode change so the subclass can drop its ruler or
        /// measurement overlays.
        /// </summary>
        protected abstract void RemoveRulerVisuals();

        /// <summary>
        /// Registers each input and change handler once. Per-model setup waits for the DataContext
        /// handler.
        /// </summary>
        protected SonarViewerVisual()
        {
            _visual_children = new VisualCollection(this);
            DataContextChanged += OnDataContextChanged;
            // Reading VisualComponents here also creates the collection, so the change handler is
            // attached before any component is added.
            VisualComponents.CollectionChanged += OnVisualComponentsCollectionChanged;
            MouseMove += OnMouseMove;
            MouseLeftButtonDown += OnMouseLeftButtonDown;
            MouseRightButtonDown += OnMouseRightButtonDown;
            MouseLeftButtonUp += OnMouseLeftButtonUp;
            MouseWheel += OnMouseWheel;
            //Unfortunately the MouseDown and MouseUp events are non-standard in
            //this class and need to be registered to be able to use them
            AddHandler(Mouse.MouseDownEvent, new MouseButtonEventHandler(MouseDown), true);
            AddHandler(Mouse.MouseUpEvent, new MouseButtonEventHandler(MouseUp), true);
            KeyDown += OnKeyDown;
            _mainDisplayViewModelChangedEventListener =
                new WeakEventListener<PropertyChangedEventArgs>(OnMainDisplayViewModelPropertyChanged);
            // Follows the plotter mouse mode for cursor and ruler updates.
            PropertyChangedEventManager.AddListener(MainDisplayViewModel.Instance, _mainDisplayViewModelChangedEventListener, string.Empty);
            // Manipulation must be enabled for the pinch and pan handlers below to receive touch
            // input.
            IsManipulationEnabled = true;
            TouchAndHold = new TouchAndHoldEvent(this);
            TouchAndHold.TouchAndHold += OnTouchAndHold;
            TouchDown += OnTouchDown;
            ManipulationStarting += SonarViewerVisual_ManipulationStarting;
            ManipulationDelta += SonarViewerVisual_ManipulationDelta;
            ManipulationInertiaStarting += SonarViewerVisual_ManipulationInertiaStarting;
            ManipulationCompleted += SonarViewerVisual_ManipulationCompleted;
            DoubleTouchDown = new DoubleTouchDownEvent(this);
            DoubleTouchDown.DoubleTouchDown += OnDoubleTouchDown;
            _units_changed_listener =
                new WeakEventListener<PropertyChangedEventArgs>((p, v) => InvalidateVisual());
            PropertyChangedEventManager.AddListener(ApplicationSettingsViewModel.Instance, _units_changed_listener, string.Empty);
        }

        /// <summary>
        /// The setter skips writing when the value equals the cached _position. A write fires
        /// PositionPropertyChanged, which pushes the value into the viewer model and redraws.
        /// </summary>
        public double Position
        {
            get => (double)GetValue(PositionProperty);
            set
            {
                if (value != _position)
                {
                    _position = value;
                    SetValue(PositionProperty, value);
                }
            }
        }

        public double LowerLimit
        {
            get => (double)GetValue(LowerLimitProperty);
            set => SetValue(LowerLimitProperty, value);
        }

        public double UpperLimit
        {
            get => (double)GetValue(UpperLimitProperty);
            set => SetValue(UpperLimitProperty, value);
        }


        /// <summary>
        /// Writes only on a real change, so repeated equal values from the view model cause no
        /// redraw.
        /// </summary>
        public double HorizontalScale
        {
            get => (double)GetValue(HorizontalScaleProperty);
            set
            {
                if (value != HorizontalScale)
                {
                    SetValue(HorizontalScaleProperty, value);
                }
            }
        }

        /// <summary>
        /// Width of the shown time span, taken from the channel model, or 0 when there is none.
        /// </summary>
        public double Width_ms
        {
            get
            {
                return _visual_view_model?.Width_ms ?? 0;
            }
        }

        #endregion

        #region FrameworkElement Overrides

        /// <summary>
        /// Counted from VisualComponents, which the collection handler keeps the same length as
        /// _visual_children.
        /// </summary>
        protected override int VisualChildrenCount => VisualComponents.Count;

        /// <summary>
        /// Created on first use.
        /// </summary>
        protected ObservableCollection<SonarViewerVisualComponent> VisualComponents
        {
            get {
                if (_visual_components == null)
                {
                    _visual_components = new ObservableCollection<SonarViewerVisualComponent>();
                }

                return _visual_components;
            }
            set { _visual_components = value; }
        }

        /// <summary>
        /// Static dependency-property callbacks forward to the instance and ignore any other
        /// DependencyObject.
        /// </summary>
        private static void PositionPropertyChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            var visual = o as SonarViewerVisual;

            if (visual != null)
                visual.position_updated();
        }

        private static void LowerLimitPropertyChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            var visual = o as SonarViewerVisual;

            if (visual != null)
                visual.invalidate();
        }

        private static void UpperLimitPropertyChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            var visual = o as SonarViewerVisual;

            if (visual != null)
                visual.invalidate();
        }

        private static void HorizontalScalePropertyChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            var visual = o as SonarViewerVisual;
            visual?.invalidate();
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Runs on every Position change, including each animation tick. It keeps the viewer model
        /// in step before redrawing.
        /// </summary>
        private void position_updated()
        {
            if (_viewer_view_model != null)
                _viewer_view_model.Position = Position;

            InvalidateVisual();
        }

        // A clunky way of notifying the visual thet the properties have changed
        public void invalidate()
        {
            InvalidateVisual();
        }

        /// <summary>
        /// Plus and minus zoom around the centre of the view, and arrows pan by a fixed number of
        /// pixels; Ctrl triples both steps. Example: plus alone gives zoom_factor 1.25, so
        /// zoom(0.8, centre) shows 80% of the span, while Ctrl+minus gives 1.75 and shows 175%.
        /// </summary>
        private void OnKeyDown(object sender, KeyboardEventArgs args)
        {
            var mul_kc = 1;
            if (args.KeyboardDevice.IsKeyDown(Key.LeftCtrl) || args.KeyboardDevice.IsKeyDown(Key.RightCtrl))
            {
                mul_kc = 3;
            }
            var zoom_factor = 1 + 0.25*mul_kc;
            if (args.KeyboardDevice.IsKeyDown(Key.Add) || args.KeyboardDevice.IsKeyDown(Key.OemPlus))
            {
                // Centre point: time is Position minus half the width, since Position is the later
                // edge, and depth is UpperLimit plus half the height.
                zoom(1 / zoom_factor, new Point(_viewer_view_model.Position - _visual_view_model.Width_ms / 2,
                                _visual_view_model.UpperLimit + _visual_view_model.Height / 2));
                args.Handled = true;
            }
            else if (args.KeyboardDevice.IsKeyDown(Key.Subtract) || args.KeyboardDevice.IsKeyDown(Key.OemMinus))
            {
                zoom(zoom_factor, new Point(_viewer_view_model.Position - _visual_view_model.Width_ms / 2,
                                 _visual_view_model.UpperLimit + _visual_view_model.Height / 2));
                args.Handled = true;
            }




            var h_shift = 0.0;
            var v_shift = 0.0;
            // 15 pixels, or 45 with Ctrl, converted to time or vertical units by the subclass's
            // per-pixel scale. Left and Up give negative shifts, toward earlier time and a lower
            // VerticalPosition.
            var px_shift = 15 * mul_kc;
            if (args.KeyboardDevice.IsKeyDown(Key.Left))
            {
                h_shift = horizontal_scale_from_width(_visual_view_model.Width_ms) * -px_shift;
            }
            else if (args.KeyboardDevice.IsKeyDown(Key.Right))
            {
                h_shift = horizontal_scale_from_width(_visual_view_model.Width_ms) * px_shift;
            }

            if (args.KeyboardDevice.IsKeyDown(Key.Up))
            {
                v_shift = vertical_scale_from_height(_visual_view_model.Height) * -px_shift;
            }
            else if (args.KeyboardDevice.IsKeyDown(Key.Down))
            {
                v_shift = vertical_scale_from_height(_visual_view_model.Height) * px_shift;
            }

            // Playback is suspended and resumed around the shift on every key press, even when
            // both shifts are zero.
            _viewer_view_model.suspend_playback();
            if (v_shift != 0)
            {
                _visual_view_model.VerticalPosition += v_shift;
            }

            _viewer_view_model.Position += h_shift;
            _viewer_view_model.resume_playback();
            // Only a key that zoomed or moved the view is marked handled, so other keys (F1, the
            // window's bindings) go on. This handler requires both view models to be set.
            args.Handled |= h_shift != 0 || v_shift != 0;
        }


        /// <summary>
        /// A double tap re-enables automatic fitting, like a mouse double-click.
        /// </summary>
        protected void OnDoubleTouchDown(object sender, EventArgs args)
        {
            _visual_view_model.AutoFit = true;
        }

        #region Manipulation Video

        /// <summary>
        /// Allows pan on both axes and pinch scaling, and makes this element the coordinate space
        /// for the deltas. The mouse cursor stays hidden until ManipulationCompleted restores it.
        /// </summary>
        private void SonarViewerVisual_ManipulationStarting(object sender, ManipulationStartingEventArgs e)
        {
            e.Mode = ManipulationModes.TranslateX | ManipulationModes.TranslateY | ManipulationModes.Scale;
            e.ManipulationContainer = this;
            Mouse.OverrideCursor = Cursors.None;
        }

        private void SonarViewerVisual_ManipulationCompleted(object sender, ManipulationCompletedEventArgs e)
        {
            Mouse.OverrideCursor = null;
        }

        /// <summary>
        /// Inertia starts from the release velocity and slows at 0.00192 device-independent pixels
        /// per square millisecond, so a flick keeps panning for a while.
        /// </summary>
        private void SonarViewerVisual_ManipulationInertiaStarting(object sender, ManipulationInertiaStartingEventArgs e)
        {
            e.TranslationBehavior = new InertiaTranslationBehavior
            {
                InitialVelocity = e.InitialVelocities.LinearVelocity,
                DesiredDeceleration = 0.00192
            };
            e.Handled = true;
        }

        /// <summary>
        /// For a pinch, a spread with Scale.X 1.25 calls zoom(0.8, point under the fingers),
        /// narrowing the span around that point. For a pan, the pixel translation is converted with
        /// units per pixel: 100 px in a 500 px wide view showing 2000 ms moves Position back by 400
        /// ms, so the content follows the finger.
        /// </summary>
        protected virtual void SonarViewerVisual_ManipulationDelta(object sender, ManipulationDeltaEventArgs e)
        {
            if (e.DeltaManipulation.Scale.X != 1)
            {
                zoom(1 / e.DeltaManipulation.Scale.X, new Point(position_to_time(e.ManipulationOrigin), position_to_depth(e.ManipulationOrigin)));
            }

            if (e.DeltaManipulation.Translation.Length != 0)
            {
                var delta_x = e.DeltaManipulation.Translation.X *
                               (_visual_view_model.Width_ms / RenderSize.Width);
                var delta_y = e.DeltaManipulation.Translation.Y *
                                    (_visual_view_model.Height / RenderSize.Height);
                _visual_view_model.VerticalPosition -= delta_y;
                _viewer_view_model.Position -= delta_x;
            }

            e.Handled = true;
            // During inertia, reaching MinTimePosition or MaxTimePosition reports the delta as
            // boundary feedback to WPF.
            if (e.IsInertial)
            {
                if (Position >= _viewer_view_model.MaxTimePosition || Position <= _viewer_view_model.MinTimePosition)
                {
                    e.ReportBoundaryFeedback(e.DeltaManipulation);
                }
            }
        }

        #endregion

        /// <summary>
        /// Detaches from the previous channel model and removes its depth scale and image
        /// components, leaving a zoom box or other components in place. For a new channel model it
        /// subscribes, copies values into the dependency properties and builds new image
        /// components. Images are added before the depth scale, so the scale draws over them.
        /// </summary>
        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (e.OldValue is SonarViewerChannelDisplayViewModel old_view_model)
            {
                old_view_model.PropertyChanged -= OnVisualViewModelPropertyChanged;
                if (old_view_model.SonarViewerViewModel != null)
                    old_view_model.SonarViewerViewModel.PropertyChanged -= OnViewerViewModelPropertyChanged;
                remove_scale();
                // ToList copies the matches so the collection can be changed while looping.
                foreach (var old_visual in VisualComponents.Where(p => p is SonarSegmentVisual || p is Sonar2DVisual || p is SonarSSVisual).ToList())
                {
                    VisualComponents.Remove(old_visual);
                }
            }
            _visual_view_model = DataContext as SonarViewerChannelDisplayViewModel;
            if (_visual_view_model == null)
            {
                return;
            }

            _viewer_view_model = _visual_view_model.SonarViewerViewModel;
            set_cursor();
            // SetVisual and RenderSize give the model a back reference and the current size before
            // its change events are subscribed.
            _visual_view_model.SetVisual(this);
            _visual_view_model.RenderSize = RenderSize;
            _visual_view_model.PropertyChanged += OnVisualViewModelPropertyChanged;
            _viewer_view_model.PropertyChanged += OnViewerViewModelPropertyChanged;
            LowerLimit = _visual_view_model.LowerLimit;
            UpperLimit = _visual_view_model.UpperLimit;
            Position = _viewer_view_model.Position;
            HorizontalScale = _visual_view_model.HorizontalScale;
            _usingHardwareGraphics = App.HasDirectX && UserSettingsSerializer.UseHardwareGraphics;
            if (_usingHardwareGraphics)
            {
                // Direct3D that fails when used (no shader compiler or D3D9 here) is treated as
                // no DirectX: the software path below is taken.
                try
                {
                    // On the hardware path one component draws the whole channel: SonarSSVisual
                    // for SidescanSilver, Sonar2DVisual otherwise.
                    VisualComponents.Add(_visual_view_model.Channel == eSonarChannel.SidescanSilver
                        ? (SonarViewerVisualComponent)new SonarSSVisual(this, _visual_view_model) : new Sonar2DVisual(this, _visual_view_model));
                }
                catch (Exception) { _usingHardwareGraphics = false; }
            }
            if (!_usingHardwareGraphics)
            {
                // On the software path there is one segment visual per file index entry of the
                // channel log.
                foreach (var segment in _visual_view_model.SonarLogChannel.SonarFileIndexEntries)
                {
                    VisualComponents.Add(SonarSegmentVisualFactory.CreateSonarSegmentVisual(this, segment, _visual_view_model));
                }
            }
            if (_viewer_view_model.ShowDepthScale)
            {
                add_scale();
            }
        }

        /// <summary>
        /// Rebuilds the software segment visuals from the channel's current file index entries. It
        /// does nothing on the hardware path, where the single component is kept.
        /// </summary>
        public void ReplaceSegmentVisuals()
        {
            if (_usingHardwareGraphics)
                return;

            var legacy_visuals =
                VisualComponents.Where(p => p is SonarSegmentVisual).ToList();
            foreach (var legacy_visual in legacy_visuals)
            {
                VisualComponents.Remove(legacy_visual);
            }

            foreach (var segment in _visual_view_model.SonarLogChannel.SonarFileIndexEntries)
            {
                VisualComponents.Add(SonarSegmentVisualFactory.CreateSonarSegmentVisual(this, segment, _visual_view_model));
            }
            // The depth scale, when shown, is moved back above the new images.
            if (VisualComponents.Remove(_depth_scale))
            {
                VisualComponents.Add(_depth_scale);
            }
        }
        private void on_frame(object sender, EventArgs args)
        {
        }

        /// <summary>
        /// A mouse-mode change swaps the cursor and lets the subclass clear its ruler visuals.
        /// </summary>
        private void OnMainDisplayViewModelPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            if (args.PropertyName == "VisualPlotterMouseMode")
            {
                set_cursor();
                RemoveRulerVisuals();
            }
        }

        /// <summary>
        /// Position is copied into the dependency property; the setter ignores a repeat of the
        /// cached value, so the round trip started by position_updated stops there. ShowDepthScale
        /// adds or removes the scale and redraws.
        /// </summary>
        protected virtual void OnViewerViewModelPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            if (args.PropertyName == "Position")
            {
                Position = _viewer_view_model.Position;
            }
            else if (args.PropertyName == "ShowDepthScale")
            {
                if (_viewer_view_model.ShowDepthScale)
                {
                    add_scale();
                }
                else
                {
                    remove_scale();
                }
                InvalidateVisual();
            }
        }

        /// <summary>
        /// Limits and horizontal scale are copied into the dependency properties, whose callbacks
        /// redraw. Palette, contrast and brightness changes make each software segment visual
        /// unload its image before the redraw, while other components get only the redraw. Noise
        /// and sharpening settings only redraw.
        /// </summary>
        protected virtual void OnVisualViewModelPropertyChanged(object sender, PropertyChangedEventArgs args)
        {

            if (args.PropertyName == "UpperLimit")
            {
                UpperLimit = _visual_view_model.UpperLimit;
            }
            else if (args.PropertyName == "LowerLimit")
            {
                LowerLimit = _visual_view_model.LowerLimit;
            }
            else if (args.PropertyName == "SelectedPalette" || args.PropertyName == "Contrast" || args.PropertyName == "Brightness")
            {
                foreach (SonarViewerVisualComponent segment in VisualComponents)
                {
                    (segment as SonarSegmentVisual)?.unload_image();
                }
                InvalidateVisual(); 
            }
            else if (args.PropertyName == "NoiseReduction" || args.PropertyName == "NoiseReductionPasses" || args.PropertyName == "Sharpen" || args.PropertyName == "AGInfluence")
            {
                InvalidateVisual();
            }
            else if (args.PropertyName == "HorizontalScale")
            {
                HorizontalScale = _visual_view_model.HorizontalScale;
            }
        }

        /// <summary>
        /// Adds the scale at most once, so calling it while the scale is shown changes nothing.
        /// Without a channel model no scale is made.
        /// </summary>
        private void add_scale()
        {
            if (_visual_view_model == null)
                return;
            if (_depth_scale == null)
            {
                _depth_scale = createSonarDepthScaleVisual();
            }
            if (!VisualComponents.Contains(_depth_scale))
            {
                VisualComponents.Add(_depth_scale);
            }
        }

        protected abstract SonarDepthScaleVisual createSonarDepthScaleVisual();

        /// <summary>
        /// Takes the scale out of the list but keeps the instance for a later add_scale.
        /// </summary>
        private void remove_scale()
        {
            if (_depth_scale != null)
            {
                if (VisualComponents.Contains(_depth_scale))
                {
                    VisualComponents.Remove(_depth_scale);
                }
            }
        }

        /// <summary>
        /// The DrawingContext is not used; instead each component's Render is called, and the
        /// components are the child visuals that appear on screen.
        /// </summary>
        protected override void OnRender(DrawingContext dc)
        {
            foreach (SonarViewerVisualComponent component in VisualComponents)
            {
                component.Render();
            }
        }

        /// <summary>
        /// Indexes VisualComponents directly; valid indexes run from 0 to VisualChildrenCount - 1.
        /// </summary>
        protected override Visual GetVisualChild(int index)
        {
            if (index < 0 || index >= VisualChildrenCount)
                throw new ArgumentOutOfRangeException("index");

            return VisualComponents[index];
        }

        // To ensure that the visual components collection change is handled here too
        private void OnVisualComponentsCollectionChanged(object sender, NotifyCollectionChangedEventArgs args)
        {
            // New components join the visual tree and are rendered at once.
            if (args.NewItems != null)
            {
                foreach (SonarViewerVisualComponent item in args.NewItems)
                {
                    _visual_children.Add(item);
                    item.Render();
                }
            }
            if (args.OldItems != null)
            {
                foreach (SonarViewerVisualComponent item in args.OldItems)
                {
                    _visual_children.Contains(item);
                    _visual_children.Remove(item);
                }
            }
        }

        /// <summary>
        /// Each layout pass hands the offered size to the channel model. The element's own desired
        /// size comes from the FrameworkElement base.
        /// </summary>
        protected override Size MeasureOverride(Size availableSize)
        {
            if (_visual_view_model != null)
            {
                _visual_view_model.RenderSize = availableSize;

            }

            return base.MeasureOverride(availableSize);
        }

        /// <summary>
        /// Picks the cursor resource for the current mouse mode. Ruler and MeasureHeight share one
        /// cursor, and modes without a cursor clear the local Cursor.
        /// </summary>
        private void set_cursor()
        {
            switch (MainDisplayViewModel.Instance.VisualPlotterMouseMode)
            {
                case eVisualPlotterMouseMode.Move:
                    Cursor = ((FrameworkElement)Application.Current.Resources["cursor_move"]).Cursor;
                    break;
                case eVisualPlotterMouseMode.DropPin:
                    Cursor = ((FrameworkElement)Application.Current.Resources["cursor_drop_pin"]).Cursor;
                    break;
                case eVisualPlotterMouseMode.Zoom:
                    Cursor = ((FrameworkElement)Application.Current.Resources["cursor_zoom"]).Cursor;
                    break;
                case eVisualPlotterMouseMode.Ruler:
                case eVisualPlotterMouseMode.MeasureHeight:
                    Cursor = ((FrameworkElement)Application.Current.Resources["cursor_ruler"]).Cursor;
                    break;
                default:
                    Cursor = null;
                    break;
            }
        }

        /// <summary>
        /// Moves the channel to show a time/depth rectangle. The view models receive the final
        /// values at once, then each dependency property whose value changed is animated from its
        /// old value for 350 ms. FillBehavior.Stop removes each animation at its end, so the
        /// property shows its stored value again.
        /// </summary>
        protected void zoom_to_extent(Rect extent)
        {
            var initial_upper_limit = _visual_view_model.UpperLimit;
            var initial_lower_limit = _visual_view_model.LowerLimit;
            var initial_position = Position;
            var initial_horizontal_scale = _visual_view_model.HorizontalScale;
            var zoom_height = Math.Max(SonarViewerChannelDisplayViewModel.MinVerticalDistance, extent.Height);
            var zoom_centre_height =  extent.Top + extent.Height / 2;
            _visual_view_model.UpperLimit = extent.Top;
            // Keeps a minimum depth span. With Top 10, Bottom 10.5 and a MinVerticalDistance of 2,
            // LowerLimit becomes 12.
            _visual_view_model.LowerLimit = Math.Max(extent.Top + SonarViewerChannelDisplayViewModel.MinVerticalDistance, extent.Bottom);
            // VerticalPosition centres the new height on the middle of the rectangle.
            _visual_view_model.VerticalPosition = zoom_centre_height - (_visual_view_model.Height / 2);
            var zoom_width = (double)horizontal_scale_from_width(extent.Width);
            _visual_view_model.HorizontalScale = zoom_width;
            var zoom_centre_width = extent.Left + extent.Width / 2;
            // Position is the later edge, so it is the centre plus half the new width, clamped to
            // MinTimePosition..MaxTimePosition. Example: an extent from 1000 to 3000 ms, with
            // Width_ms now 2000, gives 2000 + 1000 = 3000.
            var new_position = Math.Max(_viewer_view_model.MinTimePosition, Math.Min(_viewer_view_model.MaxTimePosition, zoom_centre_width + Width_ms / 2));
            _viewer_view_model.Position = new_position;
            // Only values that differ from their starting value get an animation.
            if (initial_lower_limit != LowerLimit)
            {
                DoubleAnimation lower_limit_animation = new DoubleAnimation()
                {
                    From = initial_lower_limit,
                    To = LowerLimit,
                    Duration = TimeSpan.FromMilliseconds(350),
                    FillBehavior = FillBehavior.Stop
                };
                BeginAnimation(LowerLimitProperty, lower_limit_animation, HandoffBehavior.SnapshotAndReplace);
            }

            if (initial_upper_limit != UpperLimit)
            {
                DoubleAnimation upper_limit_animation = new DoubleAnimation()
                {
                    From = initial_upper_limit,
                    To = UpperLimit,
                    Duration = TimeSpan.FromMilliseconds(350),
                    FillBehavior = FillBehavior.Stop
                };
                BeginAnimation(UpperLimitProperty, upper_limit_animation, HandoffBehavior.SnapshotAndReplace);
            }

            if (initial_horizontal_scale != HorizontalScale)
            {
                DoubleAnimation horizontal_scale_animation = new DoubleAnimation()
                {
                    From = initial_horizontal_scale,
                    To = _visual_view_model.HorizontalScale,
                    Duration = TimeSpan.FromMilliseconds(350),
                    FillBehavior = FillBehavior.Stop
                };
                BeginAnimation(HorizontalScaleProperty, horizontal_scale_animation, HandoffBehavior.SnapshotAndReplace);
            }

            if (initial_position != Position)
            {
                DoubleAnimation position_animation = new DoubleAnimation()
                {
                    From = initial_position,
                    To = _viewer_view_model.Position,
                    Duration = TimeSpan.FromMilliseconds(350),
                    FillBehavior = FillBehavior.Stop
                };
                BeginAnimation(PositionProperty, position_animation, HandoffBehavior.SnapshotAndReplace);
            }
        }

        /// <summary>
        /// Scales the shown span by zoom_factor, where below 1 zooms in, keeping centre_of_zoom at
        /// the same relative place on screen, and turns AutoFit off. Example: Width_ms 1000, factor
        /// 0.8 and centre at Position - 500 give delta_t -200 and width_factor -0.5, so the new
        /// Position is Position - 100 with width 800, and the centre stays put. Vertically the same
        /// happens from UpperLimit, where the factor is positive.
        /// </summary>
        protected virtual void zoom(double zoom_factor, Point centre_of_zoom)
        {
            _visual_view_model.AutoFit = false;
            var delta_t = _visual_view_model.Width_ms * zoom_factor - _visual_view_model.Width_ms;
            double width_factor = (centre_of_zoom.X - Position) / _visual_view_model.Width_ms;
            var delta_h = _visual_view_model.Height * zoom_factor - _visual_view_model.Height;
            double height_factor = (centre_of_zoom.Y - _visual_view_model.UpperLimit) / _visual_view_model.Height;
            var new_extent = new Rect
            {
                X = Position - (delta_t * width_factor),
                Width = _visual_view_model.Width_ms + delta_t,
                Y = _visual_view_model.UpperLimit - (delta_h * height_factor),
                Height = _visual_view_model.Height + delta_h
            };
            // If the model gives no displayed limits, nothing changes, not even the time axis, but
            // AutoFit is already off.
            if (!_visual_view_model.get_displayed_limits(out var upper, out var lower))
            {
                return;
            }
            // The time axis changes only if the new time per pixel stays within
            // MinHorizontalScale..MaxHorizontalScale. Otherwise the horizontal zoom is skipped
            // while the vertical one may still apply.
            if (new_extent.Width / RenderSize.Width >= SonarViewerChannelDisplayViewModel.MinHorizontalScale &&
                new_extent.Width / RenderSize.Width <= SonarViewerChannelDisplayViewModel.MaxHorizontalScale)
            {
                _viewer_view_model.Position = new_extent.Left;
                _visual_view_model.HorizontalScale = new_extent.Width / RenderSize.Width;
                
            }
            // A span taller than upper - lower is replaced by the whole displayed range starting
            // at lower, and AutoFit is switched back on.
            if (new_extent.Height > upper - lower)
            {
                new_extent = new Rect
                {
                    X = Position - (delta_t * width_factor),
                    Width = _visual_view_model.Width_ms + delta_t,
                    Y = lower,
                    Height = upper - lower
                };
                _visual_view_model.AutoFit = true;
            }
            // Limits are written only for a height of at least MinVerticalDistance and at most
            // upper. LowerLimit again keeps the minimum span below Top.
            if (new_extent.Height >= SonarViewerChannelDisplayViewModel.MinVerticalDistance && new_extent.Height <= upper)
            {
                _visual_view_model.UpperLimit = new_extent.Top;
                _visual_view_model.LowerLimit = Math.Max(new_extent.Top + SonarViewerChannelDisplayViewModel.MinVerticalDistance, new_extent.Bottom);
            }


        }

        /// <summary>
        /// A negative Delta, with the wheel turned toward the user, zooms out by ZOOM_FACTOR, and a
        /// positive one zooms in, anchored at the time and depth under the pointer.
        /// </summary>
        private void OnMouseWheel(object sender, MouseWheelEventArgs e)
        {
            var zoom_factor = e.Delta < 0 ? ZOOM_FACTOR : 1 / ZOOM_FACTOR;
            var centre_of_zoom = new Point(position_to_time(e.GetPosition(this)), position_to_depth(e.GetPosition(this)));
            zoom(zoom_factor, centre_of_zoom);
        }

        /// <summary>
        /// Ends a left-button pan or zoom-box drag and always resumes playback. A box becomes a
        /// zoom only if start and end differ in both time and depth. Its corners are sorted and
        /// clamped to the time range and to MinUpperLimit..MaxLowerLimit before zoom_to_extent.
        /// </summary>
        protected virtual void OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            ReleaseMouseCapture();
            _start_pan_point = null;
            _viewer_view_model.resume_playback();
            var end_point = new Point(position_to_time(e.GetPosition(this)), position_to_depth(e.GetPosition(this)));
            if (_zoom_box != null && VisualComponents.Contains(_zoom_box))
            {
                VisualComponents.Remove(_zoom_box);
                if (end_point.X != _zoom_box_start.Value.X && end_point.Y != _zoom_box_start.Value.Y)
                {
                    _visual_view_model.AutoFit = false;
                    var left = Math.Max(_viewer_view_model.MinTimePosition, Math.Min(end_point.X, _zoom_box_start.Value.X));
                    var top = Math.Max(_visual_view_model.MinUpperLimit, Math.Min(end_point.Y, _zoom_box_start.Value.Y));
                    var bottom = Math.Min(_visual_view_model.MaxLowerLimit, Math.Max(end_point.Y, _zoom_box_start.Value.Y));
                    var right = Math.Min(Math.Max(end_point.X, _zoom_box_start.Value.X), _viewer_view_model.MaxTimePosition);
                    zoom_to_extent(new Rect(new Point(left, top), new Point(right, bottom)));
                }
            }
            _zoom_box = null;
            _zoom_box_start = null;
            Mouse.OverrideCursor = null;
        }

        /// <summary>
        /// Registered with handledEventsToo, so the middle button ends a pan even when another
        /// handler marked the event handled.
        /// </summary>
        private void MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Middle)
            {
                ReleaseMouseCapture();
                Mouse.OverrideCursor = null;
                _start_pan_point = null;
                _viewer_view_model.resume_playback();
            }
            
        }

        /// <summary>
        /// Any button press takes keyboard focus so OnKeyDown receives keys. The middle button
        /// starts a pan in any mouse mode, like Move mode does for the left button, but without
        /// creating a MomentumPan.
        /// </summary>
        private void MouseDown(object sender, MouseButtonEventArgs e)
        {
            Keyboard.Focus(this);
            if (e.ChangedButton == MouseButton.Middle)
            {
                Mouse.Capture(this);
                Mouse.OverrideCursor =
                    ((FrameworkElement)Application.Current.Resources["cursor_moving"]).Cursor;
                _viewer_view_model.suspend_playback();
                _start_pan_point = new Point() { X = position_to_time(e.GetPosition(this)), Y = position_to_depth(e.GetPosition(this)) };
            }
        }

        /// <summary>
        /// A new touch closes a context menu left open by touch-and-hold.
        /// </summary>
        private void OnTouchDown(object sender, TouchEventArgs e)
        {
            if (ContextMenu != null)
            {
                ContextMenu.IsOpen = false;
            }
        }

        /// <summary>
        /// Only TouchEventArgs carry a point. The menu is built for the location under the finger
        /// and then opened explicitly.
        /// </summary>
        private void OnTouchAndHold(object sender, EventArgs args)
        {
            if (args is TouchEventArgs touchArgs)
            {
                create_context_menu(control_position_to_location(touchArgs.GetTouchPoint(this).Position));
                ContextMenu.IsOpen = true;
            }
        }

        /// <summary>
        /// Menu order is the channel model's items for the location, then a separator, then the
        /// items from UndoManager.
        /// </summary>
        private void create_context_menu(LorroZo.Core.Geo.Geometry.Point position)
        {
            var context_menu = new ContextMenu();
            foreach (var item in _visual_view_model.ProvideMenuItems(position))
            {
                context_menu.Items.Add(item);
            }

            context_menu.Items.Add(new Separator());

            foreach (var item in UndoManager.Instance.ProvideMenuItems())
            {
                context_menu.Items.Add(item);
            }

            ContextMenu = context_menu;
        }

        /// <summary>
        /// Builds the menu for the clicked location on button down; WPF then opens the assigned
        /// ContextMenu itself.
        /// </summary>
        protected virtual void OnMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            create_context_menu(control_position_to_location(e.GetPosition(this)));
        }

        /// <summary>
        /// Any left press stops an animated pan, and a double-click turns AutoFit on and ends
        /// there. Otherwise the mouse mode decides: Move captures the mouse and records the pan
        /// anchor, DropPin adds a waypoint at the clicked location and depth, and Zoom starts a new
        /// zoom box, replacing any box left from before.
        /// </summary>
        protected virtual void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            _viewer_view_model.stop_animate_pan();
            if (e.ClickCount == 2)
            {
                _visual_view_model.AutoFit = true;
                e.Handled = true;
                return;
            }
            switch (MainDisplayViewModel.Instance.VisualPlotterMouseMode)
            {
                case eVisualPlotterMouseMode.Move:
                    Mouse.Capture(this);
                    Mouse.OverrideCursor =
                        ((FrameworkElement)Application.Current.Resources["cursor_moving"]).Cursor;
                    _viewer_view_model.suspend_playback();
                    _start_pan_point = new Point() {X = position_to_time(e.GetPosition(this)), Y = position_to_depth(e.GetPosition(this))};
                    _momentum_pan = new MomentumPan(this);
                    break;
                case eVisualPlotterMouseMode.DropPin:
                    var position = control_position_to_location(e.GetPosition(this));
                    var depth = position_to_depth(e.GetPosition(this));
                    WorkspaceViewModel.Instance.WaypointCollectionViewModel.DropPin(position.Latitude, position.Longitude, depth * 100);
                    break;
                case eVisualPlotterMouseMode.Zoom:
                    Mouse.Capture(this);
                    Mouse.OverrideCursor = Cursors.Cross;
                    _viewer_view_model.suspend_playback();
                    if (_zoom_box != null && VisualComponents.Contains(_zoom_box))
                    {
                        VisualComponents.Remove(_zoom_box);
                    }
                    _zoom_box_start = new Point(position_to_time(e.GetPosition(this)), position_to_depth(e.GetPosition(this)));
                    _zoom_box = new SonarViewerZoomBox(this, _zoom_box_start.Value);
                    VisualComponents.Add(_zoom_box);
                    break;
                case eVisualPlotterMouseMode.RegionSelect:
                    break;
                    default:
                        break;
            }
        }

        /// <summary>
        /// Always reports the location under the pointer to the status bar. While this element
        /// holds the capture, it either pans or stretches the zoom box.
        /// </summary>
        protected virtual void OnMouseMove(object sender, MouseEventArgs e)
        {
            if (_viewer_view_model != null)
            {
                var position = control_position_to_location(e.GetPosition(this));
                StatusBarViewModel.Instance.SetMousePosition(position);
            }
            if (Equals(Mouse.Captured))
            {
                if (_start_pan_point.HasValue)
                {
                    var new_position = new Point() {X = position_to_time(e.GetPosition(this)), Y = position_to_depth(e.GetPosition(this))};
                    // The anchor is never moved: after the view shifts by the difference, the
                    // anchor time and depth lie under the pointer again, so the next move measures
                    // only new motion. Example: with the anchor at 5000 ms and the pointer now
                    // over 5300 ms, Position drops by 300.
                    var h_diff = new_position.X - _start_pan_point.Value.X;
                    var v_diff = new_position.Y - _start_pan_point.Value.Y;
                    _visual_view_model.VerticalPosition -= v_diff;
                    _viewer_view_model.Position -= h_diff;
                }
                else if (_zoom_box_start.HasValue && _zoom_box != null)
                {
                    _zoom_box.set_current_position(new Point(position_to_time(e.GetPosition(this)), position_to_depth(e.GetPosition(this))));
                    _zoom_box.Render();
                }
            }
        }

        #endregion

        #region Visual Functions

        /// <summary>
        /// Subclass conversions between control pixels, time in milliseconds, depth and geographic
        /// location; the input handlers call them on every event.
        /// </summary>
        public abstract LorroZo.Core.Geo.Geometry.Point depth_time_to_location(double depth, int time_ms);

        public abstract Point? position_depth_to_control_coords(int position, double depth);

        public abstract double position_to_depth(Point position);

        public abstract double position_to_time(Point position);

        public abstract LorroZo.Core.Geo.Geometry.Point control_position_to_location(Point position);

        /// <summary>
        /// Size of a given span per pixel. Key panning multiplies it by the pixel step, and
        /// zoom_to_extent passes a width in ms to get the new HorizontalScale.
        /// </summary>
        protected abstract double vertical_scale_from_height(double height);

        protected abstract double horizontal_scale_from_width(double width);

        public abstract double distance_screen_point_to_point_m(Point StartPosition, Point EndPosition);

        protected abstract double horizontal_scale_for_depth();

        #endregion


    }
}
