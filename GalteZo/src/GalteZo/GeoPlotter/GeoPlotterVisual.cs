/*
 * Draws a map in a WPF element and turns mouse, wheel, keyboard and touch input into changes of a
 * geographic extent. The TargetExtent dependency property holds the view's state. Each change
 * invalidates the element, and OnRender derives RenderExtent from it: the target widened to the
 * control's aspect ratio in Web Mercator space. RenderExtent, the cached projected corners and the
 * per-pixel scales feed every pixel-to-map conversion. The visual provider taken from the
 * DataContext supplies drawing-visual components that become this element's children, and its
 * events drive re-rendering and animated extent changes. The mouse mode held by the shared main
 * display view model picks the gesture (pan, selection box, zoom box, ruler, pin, lasso, drag),
 * and most extent edits keep latitude within -75..80 and longitude within -180..180.
 */
using GongSolutions.Wpf.DragDrop;
using LorroZo.Core.Geo.Geometry;
using LorroZo.Core.Geo.Projections;
using LorroZo.Core.Utils;
using GalteZo.ViewModels;
using GalteZo.WeakEventListeners;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Point = System.Windows.Point;
using GeoPoint = LorroZo.Core.Geo.Geometry.Point;

namespace GalteZo.GeoPlotter
{
    public class GeoPlotterVisual : FrameworkElement
    {
        #region dependency properties

        /// <summary>
        /// Borrows Panel's background property so it can be styled like a panel's; OnRender fills
        /// the whole render area with it before the components draw.
        /// </summary>
        public static readonly DependencyProperty BackgroundProperty = Panel.BackgroundProperty.AddOwner(typeof(GeoPlotterVisual));

        /// <summary>
        /// Defaults to null, and its change callback also fires for each value an animation
        /// produces, so every frame of a GeographicExtentAnimation invalidates the element and
        /// recomputes the visible extent.
        /// </summary>
        public static DependencyProperty TargetExtentProperty = DependencyProperty.Register(
            "TargetExtent",
            typeof(GeographicExtent),
            typeof(GeoPlotterVisual),
            new UIPropertyMetadata(null, TargetExtentPropertyChanged));

        public GeographicExtent TargetExtent
        {
            get { return (GeographicExtent)GetValue(TargetExtentProperty); }
            // Animations and bindings write the dependency property directly and skip this setter,
            // so the provider's DisplayedExtent follows only assignments made in code. During an
            // animation it already holds the destination rather than the frame on screen.
            set
            {
                SetValue(TargetExtentProperty, value);
                if (VisualProvider != null)
                {
                    VisualProvider.DisplayedExtent = value;
                }
            }
        }

        /// <summary>
        /// Static callback that WPF registers with the metadata; it forwards to the instance when
        /// the sender is this element type.
        /// </summary>
        private static void TargetExtentPropertyChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            GeoPlotterVisual visual = o as GeoPlotterVisual;
            if (visual != null)
            {
                visual.TargetExtentChanged();
            }
        }

        /// <summary>
        /// Only invalidates. RenderExtent, the padding and the per-pixel scales are recomputed in
        /// the next OnRender, so values read before that render still describe the previous extent.
        /// </summary>
        public void TargetExtentChanged()
        {
            InvalidateVisual();
        }

        public Brush Background
        {
            get { return (Brush)GetValue(BackgroundProperty); }
            set { SetValue(BackgroundProperty, value); }
        }

        #endregion // dependency properties

        /// <summary>
        /// Backing field of RenderExtent; null until the first calculation, or again when the
        /// control has zero size or no target extent.
        /// </summary>
        private GeographicExtent _render_extent;
        /// <summary>
        /// Reused buffer for the hover hit test in OnMouseMove; cleared before each test. Entries
        /// come from an 'as' cast, so an entry can be null.
        /// </summary>
        private readonly List<DrawingVisualComponentAsset> _hit_test_results = new List<DrawingVisualComponentAsset>();
        /// <summary>
        /// Web Mercator coordinates of RenderExtent's corner at minimum longitude and maximum
        /// latitude, cached by update_render_extent for MapCoordsToControlCoords.
        /// </summary>
        public Point? render_north_west;
        /// <summary>
        /// Projected corner at maximum longitude and minimum latitude; null together with
        /// render_north_west when there is no render extent.
        /// </summary>
        public Point? render_south_east;
        /// <summary>
        /// Degrees of longitude per device-independent pixel, set during the render-extent
        /// calculation and 0 before it. Every pan path multiplies pixel offsets by it.
        /// </summary>
        private double x_map_units_per_render_unit;
        /// <summary>
        /// Degrees of latitude per pixel, taken linearly across the target's height even though the
        /// vertical axis is Mercator-projected.
        /// </summary>
        private double y_map_units_per_render_unit;

        /// <summary>
        /// Parents the provider's components to this element in the visual tree. Child counting and
        /// lookup still read from the provider, so both lists must hold the same components in the
        /// same order.
        /// </summary>
        private readonly VisualCollection _visual_children;
        /// <summary>
        /// The weak listeners let the provider and the singleton view model raise events without
        /// keeping this element alive.
        /// </summary>
        private readonly WeakEventListener<VisualComponentsChangedEventArgs> _visual_components_changed_listener;
        private readonly WeakEventListener<VisualComponentItemChangedEventArgs> _visual_component_item_changed_listener;
        private readonly WeakEventListener<PropertyChangedEventArgs> _visual_provider_property_changed_listener;
        private readonly WeakEventListener<PropertyChangedEventArgs> _application_view_model_property_changed_listener;

        /// <summary>
        /// Helper that watches this element's touches and raises TouchAndHold, which opens the
        /// context menu.
        /// </summary>
        private readonly GalteZo.Controls.TouchEvents.TouchAndHoldEvent TouchAndHold;
        private readonly GalteZo.Controls.TouchEvents.DoubleTouchDownEvent DoubleTouch;
        /// <summary>
        /// Touch-down position in control pixels; the manipulation's cumulative translation is
        /// added to it to find the ruler's end while a finger drags.
        /// </summary>
        private Point _ruler_start_window_position;
        /// <summary>
        /// Copy of TargetExtent taken when a touch manipulation starts.
        /// </summary>
        private GeographicExtent manip_extent;

        /// <summary>
        /// Mirrors the provider's component count, so an element without a provider reports no
        /// visual children.
        /// </summary>
        protected override int VisualChildrenCount => null == VisualProvider ? 0 : VisualProvider.VisualComponentCount;

        /// <summary>
        /// Wires every input path and the subscriptions that don't depend on the DataContext.
        /// Subscriptions to provider events happen later, in OnDataContextChanged.
        /// </summary>
        public GeoPlotterVisual()
        {

            this.DataContextChanged += OnDataContextChanged;
            this.MouseLeave += GeoPlotterVisual_MouseLeave;
            this.MouseEnter += GeoPlotterVisual_MouseEnter;
            this.MouseMove += OnMouseMove;
            this.MouseLeftButtonDown += GeoPlotterVisual_MouseLeftButtonDown;
            this.MouseLeftButtonUp += GeoPlotterVisual_MouseLeftButtonUp;
            this.MouseRightButtonDown += GeoPlotterVisual_MouseRightButtonDown;

            // Registered with handledEventsToo set to true, so middle-button panning starts and
            // ends even when another handler has already marked the button event handled.
            this.AddHandler(Mouse.MouseDownEvent,
                new MouseButtonEventHandler(MouseDown), true);

            this.AddHandler(Mouse.MouseUpEvent,
                new MouseButtonEventHandler(MouseUp), true);


            this.KeyDown += OnKeyDown;
            this.MouseWheel += OnMouseWheel;
            // The collection is created here but filled only when a provider arrives.
            this._visual_children = new VisualCollection(this);
            this.UseLayoutRounding = true;
            this.SnapsToDevicePixels = true;


            _visual_components_changed_listener = new WeakEventListener<VisualComponentsChangedEventArgs>(OnVisualComponentsChanged);
            _visual_component_item_changed_listener = new WeakEventListener<VisualComponentItemChangedEventArgs>(OnVisualComponentItemChanged);
            _visual_provider_property_changed_listener = new WeakEventListener<PropertyChangedEventArgs>(OnVisualProviderPropertyChanged);
            _application_view_model_property_changed_listener = new WeakEventListener<PropertyChangedEventArgs>(OnApplicationViewModelPropertyChanged);
            // An empty property name subscribes to changes of every property; the handler filters
            // for the mouse mode.
            PropertyChangedEventManager.AddListener(MainDisplayViewModel.Instance, _application_view_model_property_changed_listener, string.Empty);

            // Picks the cursor for whatever mouse mode is already active, because the mode-change
            // handler runs only on later changes.
            set_cursor();

            // Makes touch input raise the Manipulation* events handled below.
            this.IsManipulationEnabled = true;
            TouchAndHold = new GalteZo.Controls.TouchEvents.TouchAndHoldEvent(this);
            TouchAndHold.TouchAndHold += OnTouchAndHold;
            DoubleTouch = new GalteZo.Controls.TouchEvents.DoubleTouchDownEvent(this);
            DoubleTouch.DoubleTouchDown += DoubleTouch_DoubleTouchDown;
            this.ManipulationStarting += GeoPlotterVisual_ManipulationStarting;
            this.ManipulationDelta += GeoPlotterVisual_ManipulationDelta;
            this.ManipulationInertiaStarting += GeoPlotterVisual_ManipulationInertiaStarting;
            this.ManipulationCompleted += GeoPlotterVisual_ManipulationCompleted;
            this.TouchDown += GeoPlotterVisual_TouchDown;
            this.TouchUp += GeoPlotterVisual_TouchUp;
        }

        /// <summary>
        /// Scales an extent about a map point and keeps that point at the same fractional position
        /// in the result. A factor above 1 zooms out and below 1 zooms in. Example: longitudes
        /// -10..10 with factor 1.25 about longitude 5 give width_change 5 and x_fraction 0.75, so
        /// the result is -13.75..11.25. It is 25 wide, and 5 still lies 75% of the way across.
        /// Latitude is treated the same way, then the result is capped and shifted into bounds.
        /// </summary>
        public static GeographicExtent ExpandExtent(GeographicExtent extent, double zoom_factor, Point center_of_zoom)
        {
            // A zero-width or zero-height extent would make the fractions divide by zero, so it is
            // returned unchanged.
            if (extent.Width == 0 || extent.Height == 0)
            {
                return extent;
            }
            double width_change = extent.Width * zoom_factor - extent.Width;
            double x_fraction = (center_of_zoom.X - extent.MinLongitude) / extent.Width;
            double height_change = extent.Height * zoom_factor - extent.Height;
            double y_fraction = (center_of_zoom.Y - extent.MinLatitude) / extent.Height;
            GeographicExtent result = new GeographicExtent
            {
                MinLongitude = extent.MinLongitude - width_change * x_fraction,
                MaxLongitude = extent.MaxLongitude + width_change * (1 - x_fraction),
                MinLatitude = extent.MinLatitude - height_change * y_fraction,
                MaxLatitude = extent.MaxLatitude + height_change * (1 - y_fraction)
            };
            // An extent wider than all longitudes, or taller than the 155-degree band from -75 to
            // 80, is snapped to the whole range on that axis.
            if (result.Width > 360)
            {
                result.MinLongitude = -180;
                result.MaxLongitude = 180;
            }
            if (result.Height > 155)
            {
                result.MinLatitude = -75;
                result.MaxLatitude = 80;
            }
            // Out-of-range edges are shifted back rather than cropped, which keeps the zoomed
            // size. Example: 170..190 becomes 160..180. The width cap above makes one shift per
            // axis enough.
            if (result.MaxLongitude > 180)
            {
                result.MinLongitude -= result.MaxLongitude - 180;
                result.MaxLongitude = 180;
            }
            else if (result.MinLongitude < -180)
            {
                result.MaxLongitude += -180 - result.MinLongitude;
                result.MinLongitude = -180;
            }
            // The same shift keeps latitude inside -75..80, the band every pan and zoom path here
            // clamps to.
            if (result.MaxLatitude > 80)
            {
                result.MinLatitude -= result.MaxLatitude - 80;
                result.MaxLatitude = 80;
            }
            else if (result.MinLatitude < -75)
            {
                result.MaxLatitude += -75 - result.MinLatitude;
                result.MinLatitude = -75;
            }
            return result;
        }

        /// <summary>
        /// The order matters. The provider first learns the new RenderSize. RenderExtent is then
        /// recalculated from TargetExtent and that size, which also refreshes the scales, padding
        /// and projected corners and passes the extent to the provider. Each component then redraws
        /// its own visual through this element's conversions. The drawing context itself only
        /// paints the background.
        /// </summary>
        protected override void OnRender(DrawingContext dc)
        {
            if (VisualProvider != null)
            {
                VisualProvider.RenderSize = RenderSize;
            }
            RenderExtent = calculate_render_size_in_map_coords();
            dc.DrawRectangle(Background, null, new Rect(RenderSize));
            if (VisualProvider != null)
            {
                // Each component renders into its own DrawingVisual child; nothing of it goes
                // through dc.
                for (int i = 0; i < VisualProvider.VisualComponentCount; ++i)
                {
                    VisualProvider.GetVisualComponent(i).Render(this);
                }
            }
        }

        /// <summary>
        /// Indexes straight into the provider's components, matching VisualChildrenCount; an
        /// out-of-range index throws as WPF expects.
        /// </summary>
        protected override Visual GetVisualChild(int index)
        {
            if (index < 0 || index >= VisualChildrenCount)
            {
                throw new ArgumentOutOfRangeException("index");
            }
            return VisualProvider.GetVisualComponent(index);
        }

        /// <summary>
        /// Allows every manipulation mode, reports positions relative to this element, and hides
        /// the mouse cursor until ManipulationCompleted clears the override.
        /// </summary>
        private void GeoPlotterVisual_ManipulationStarting(object sender, ManipulationStartingEventArgs e)
        {
            manip_extent = TargetExtent;
            e.Mode = ManipulationModes.All;
            e.ManipulationContainer = this;
            Mouse.OverrideCursor = Cursors.None;
        }

        private void GeoPlotterVisual_TouchUp(object sender, TouchEventArgs e)
        {
            // Ending the ruler here means the next manipulation deltas pan and zoom instead of
            // stretching a ruler.
            _ruler_start_point = null;
        }

        private void DoubleTouch_DoubleTouchDown(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Closes any open context menu first. In Ruler mode it stores the start in map and control
        /// coordinates and shows a ruler with no end yet. Otherwise it selects the last hovered
        /// component's asset, passing whether Control is held.
        /// </summary>
        private void GeoPlotterVisual_TouchDown(object sender, TouchEventArgs e)
        {
            if (ContextMenu != null)
            {
                ContextMenu.IsOpen = false;
            }
            if (MainDisplayViewModel.Instance.VisualPlotterMouseMode == eVisualPlotterMouseMode.Ruler)
            {
                Mouse.OverrideCursor = Cursors.Cross;
                _ruler_start_point = ControlToMapCoords(e.GetTouchPoint(this).Position);
                _ruler_start_window_position = e.GetTouchPoint(this).Position;
                VisualProvider.VisualLayerRuler.Update(_ruler_start_point, null);
            }
            else
            {
                VisualProvider.VisualSelected(_mouse_over_component?.VisualAsset, (Keyboard.Modifiers & ModifierKeys.Control) > 0);
            }
        }

        /// <summary>
        /// Touch-and-hold acts as a right click: the context menu is built for the touched map
        /// point and opened at once.
        /// </summary>
        private void OnTouchAndHold(object sender, EventArgs args)
        {
            TouchEventArgs e = args as TouchEventArgs;
            if (TargetExtent != null && e != null)
            {
                Point? p = ControlToMapCoords(e.GetTouchPoint(this).Position);
                // Point.X holds longitude and Point.Y latitude throughout this class, while
                // GeoPoint takes latitude first, hence the swapped order.
                right_button_down(new GeoPoint(p.Value.Y, p.Value.X));
                ContextMenu.IsOpen = true;

            }
        }

        private void GeoPlotterVisual_ManipulationCompleted(object sender, ManipulationCompletedEventArgs e)
        {
            Mouse.OverrideCursor = null;
        }

        /// <summary>
        /// Outside Ruler mode a lifted finger keeps panning at its last linear velocity, slowing by
        /// 0.0048 device-independent units per square millisecond. In Ruler mode no inertia
        /// behaviour is set here.
        /// </summary>
        private void GeoPlotterVisual_ManipulationInertiaStarting(object sender, ManipulationInertiaStartingEventArgs e)
        {
            if (MainDisplayViewModel.Instance.VisualPlotterMouseMode != eVisualPlotterMouseMode.Ruler)
            {
                e.TranslationBehavior = new InertiaTranslationBehavior
                {
                    InitialVelocity = e.InitialVelocities.LinearVelocity,
                    DesiredDeceleration = 0.0048
                };
                e.Handled = true;
            }
        }

        /// <summary>
        /// While a ruler is active, the drag moves only the ruler's end. Otherwise the delta
        /// applies a pinch zoom about the manipulation origin and then a pan.
        /// </summary>
        private void GeoPlotterVisual_ManipulationDelta(object sender, ManipulationDeltaEventArgs e)
        {
            if (_ruler_start_point.HasValue)
            {
                // The manipulation reports its total translation since it started, so the end
                // point is the touch-down position plus that total.
                Point end = new Point(_ruler_start_window_position.X + e.CumulativeManipulation.Translation.X,
                                      _ruler_start_window_position.Y + e.CumulativeManipulation.Translation.Y);
                VisualProvider.VisualLayerRuler.Update(_ruler_start_point, ControlToMapCoords(end));
            }
            else
            {
                // The larger of the two scale factors drives the zoom. Spreading fingers gives a
                // scale above 1, and its inverse shrinks the extent. Example: scale 1.1 gives
                // factor about 0.909.
                double zoom = Math.Max(e.DeltaManipulation.Scale.X, e.DeltaManipulation.Scale.Y);
                if (zoom != 1.0)
                {
                    TargetExtent = ExpandExtent(TargetExtent, 1.0 / zoom, ControlToMapCoords(e.ManipulationOrigin).Value);
                }
                // The pixel translation becomes degrees via the per-pixel scales. Longitude
                // subtracts it, so dragging right reveals the west. Latitude adds it because
                // screen y grows downward. An over-long delta is cut so the edge lands exactly on
                // the bound. Example: MinLatitude -70, y scale 0.1 and d_latitude -80 would give
                // -78, so d_latitude becomes (-75 + 70) / 0.1 = -50 and MinLatitude ends at -75.
                if (e.DeltaManipulation.Translation.Length != 0)
                {
                    double d_longitude = e.DeltaManipulation.Translation.X;
                    double d_latitude = e.DeltaManipulation.Translation.Y;

                    if (TargetExtent.MinLatitude + d_latitude * y_map_units_per_render_unit < -75)
                    {
                        d_latitude = (-75 - TargetExtent.MinLatitude) / (y_map_units_per_render_unit);
                    }
                    else if (TargetExtent.MaxLatitude + d_latitude * y_map_units_per_render_unit > 80)
                    {
                        d_latitude = (80 - TargetExtent.MaxLatitude) / (y_map_units_per_render_unit);
                    }

                    if (TargetExtent.MinLongitude - d_longitude * x_map_units_per_render_unit < -180)
                    {
                        // Solves MinLongitude - d * scale = -180 for d, so the western edge stops
                        // exactly at -180.
                        d_longitude = (TargetExtent.MinLongitude + 180) / (x_map_units_per_render_unit);

                    }
                    else if (TargetExtent.MaxLongitude - d_longitude * x_map_units_per_render_unit > 180)
                    {
                        d_longitude = (TargetExtent.MaxLongitude - 180) / (x_map_units_per_render_unit);
                    }
                    // Built from TargetExtent after any zoom assigned above, so a pinch and a drag
                    // in one delta combine.
                    TargetExtent = new GeographicExtent
                    {
                        MinLongitude = TargetExtent.MinLongitude - d_longitude * x_map_units_per_render_unit,
                        MaxLongitude = TargetExtent.MaxLongitude - d_longitude * x_map_units_per_render_unit,
                        MinLatitude = TargetExtent.MinLatitude + d_latitude * y_map_units_per_render_unit,
                        MaxLatitude = TargetExtent.MaxLatitude + d_latitude * y_map_units_per_render_unit
                    };
                }
            }
            e.Handled = true;
        }

        private void GeoPlotterVisual_MouseEnter(object sender, MouseEventArgs e)
        {
        }

        /// <summary>
        /// Tells both the provider and the hovered component that the pointer left, then forgets
        /// the hover so the next hit test starts fresh.
        /// </summary>
        private void GeoPlotterVisual_MouseLeave(object sender, MouseEventArgs e)
        {
            VisualProvider.MouseLeave();
            _mouse_over_component?.MouseLeave();
            _mouse_over_component = null;
        }

        /// <summary>
        /// Zooms about the map point under the pointer with an animation. While a wheel animation
        /// is pending, each tick compounds onto current_zoom_target rather than onto the
        /// half-animated TargetExtent. Example: two quick ticks inward give 0.8 × 0.8 = 0.64 of the
        /// starting size. The event is marked handled even when the pointer has no map position.
        /// </summary>
        private void OnMouseWheel(object sender, MouseWheelEventArgs e)
        {
            Point? zoom_center = ControlToMapCoords(e.GetPosition(this));
            if (zoom_center.HasValue)
            {
                double zoom_multiplier = e.Delta < 0 ? ZOOM_FACTOR : 1 / ZOOM_FACTOR; // Zoom OUT if mouse wheels DOWN and vice versa
                if (current_zoom_target == null)
                {
                    current_zoom_target = ExpandExtent(TargetExtent, zoom_multiplier, zoom_center.Value);
                }
                else
                {
                    current_zoom_target = ExpandExtent(current_zoom_target, zoom_multiplier, zoom_center.Value);
                }
                animate_mouse_wheel_zoom(current_zoom_target);
            }
            e.Handled = true;
        }

        /// <summary>
        /// Wheel step: 1.25 zooms out, and its inverse 0.8 zooms in.
        /// </summary>
        private const double ZOOM_FACTOR = 1.25;
        /// <summary>
        /// Destination of the zoom in progress; null once the animation completes or after a slider
        /// zoom, so the next zoom starts from TargetExtent.
        /// </summary>
        private GeographicExtent current_zoom_target;
        /// <summary>
        /// Destination used by two_stage_zoom_stage_one_complete; cleared once that second
        /// animation has started.
        /// </summary>
        private GeographicExtent second_stage_target;
        /// <summary>
        /// Converts an increment into a multiplier of 1 + 0.25 × |increment|. Positive increments
        /// zoom in by using the inverse. Example: increment 2 gives 1.5, so the extent shrinks to
        /// 2/3. The result is applied at once, without animation.
        /// </summary>
        private void zoom(Point center_zoom, double increment)
        {
            double zoom_multiplier = 1 + .25 * Math.Abs(increment);
            if (increment > 0)
            {
                zoom_multiplier = 1 / zoom_multiplier;
            }
            if (current_zoom_target == null)
            {
                current_zoom_target = ExpandExtent(TargetExtent, zoom_multiplier, center_zoom);
            }
            else
            {
                current_zoom_target = ExpandExtent(current_zoom_target, zoom_multiplier, center_zoom);
            }
            animate_slider_zoom(current_zoom_target);
        }

        /// <summary>
        /// Pans by a pixel offset starting from RenderExtent, the padded extent actually visible,
        /// rather than from TargetExtent. The clamps mirror the drag paths, but both latitude
        /// checks and both longitude checks run, not 'else if'.
        /// </summary>
        private void pan(double dX, double dY)
        {
            if (RenderExtent.MinLatitude + dY * y_map_units_per_render_unit < -75)
            {
                dY = (-75 - RenderExtent.MinLatitude) / (y_map_units_per_render_unit);
            }
            if (RenderExtent.MaxLatitude + dY * y_map_units_per_render_unit > 80)
            {
                dY = (80 - RenderExtent.MaxLatitude) / (y_map_units_per_render_unit);
            }

            if (RenderExtent.MinLongitude - dX * x_map_units_per_render_unit < -180)
            {
                dX = (RenderExtent.MinLongitude + 180) / (x_map_units_per_render_unit);

            }
            if (RenderExtent.MaxLongitude - dX * x_map_units_per_render_unit > 180)
            {
                dX = (RenderExtent.MaxLongitude - 180) / (x_map_units_per_render_unit);
            }
            TargetExtent = new GeographicExtent
            {
                MinLongitude = RenderExtent.MinLongitude - dX * x_map_units_per_render_unit,
                MaxLongitude = RenderExtent.MaxLongitude - dX * x_map_units_per_render_unit,
                MinLatitude = RenderExtent.MinLatitude + dY * y_map_units_per_render_unit,
                MaxLatitude = RenderExtent.MaxLatitude + dY * y_map_units_per_render_unit
            };
        }

        /// <summary>
        /// Zoom requests from the provider are centred on the middle of the visible extent.
        /// </summary>
        private void OnVisualProviderZoomChanged(object sender, double increment)
        {
            Point center_of_zoom = new Point(RenderExtent.Center.Longitude, RenderExtent.Center.Latitude);
            zoom(center_of_zoom, increment);
        }

        /// <summary>
        /// Holding Control doubles every step. For + and - the value 1 + 0.25 × increment goes to
        /// zoom as its increment, which maps it again. Example: a plain + passes 1.25, which
        /// becomes multiplier 1.3125, inverted to about 0.76. Arrow keys pan 15 pixels (30 with
        /// Control). Left passes a positive dX, which moves the view west because pan subtracts it.
        /// Down is tested after Up, so Down wins when both are held. A zoom and a pan can both run
        /// from one key event.
        /// </summary>
        private void OnKeyDown(object sender, KeyboardEventArgs args)
        {
            int increment = 1;
            if (args.KeyboardDevice.IsKeyDown(Key.LeftCtrl) || args.KeyboardDevice.IsKeyDown(Key.RightCtrl))
            {
                increment *= 2;
            }

            double zoom_multiplier = 1 + 0.25 * increment;
            if (args.KeyboardDevice.IsKeyDown(Key.Add) || args.KeyboardDevice.IsKeyDown(Key.OemPlus))
            {
                zoom(new Point(RenderExtent.Center.Longitude, RenderExtent.Center.Latitude), zoom_multiplier);
                args.Handled = true;
            }
            else if (args.KeyboardDevice.IsKeyDown(Key.Subtract) || args.KeyboardDevice.IsKeyDown(Key.OemMinus))
            {
                zoom(new Point(RenderExtent.Center.Longitude, RenderExtent.Center.Latitude), -zoom_multiplier);
                args.Handled = true;
            }


            // Pan
            double dX = 0;
            double dY = 0;

            if (args.KeyboardDevice.IsKeyDown(Key.Left))
            {
                dX = 15.0;
            }
            else if (args.KeyboardDevice.IsKeyDown(Key.Right))
            {
                dX = -15.0;
            }
            if (args.KeyboardDevice.IsKeyDown(Key.Up))
            {
                dY = 15.0;
            }

            if (args.KeyboardDevice.IsKeyDown(Key.Down))
            {
                dY = -15.0;
            }
            if (dX != 0 || dY != 0)
            {
                this.pan(dX * increment, dY * increment);
                args.Handled = true;
            }
        }

        /// <summary>
        /// Animates from the current value to second_stage_target over 350 ms, composed onto any
        /// running animation. The base value is then set to the provider's DesiredExtent, so the
        /// property stays there when the animation stops.
        /// </summary>
        private void two_stage_zoom_stage_one_complete(object sender, EventArgs args)
        {
            GeographicExtentAnimation second_animation = new GeographicExtentAnimation
            {
                From = TargetExtent.Clone(),
                To = second_stage_target,
                Duration = TimeSpan.FromMilliseconds(350),
                FillBehavior = System.Windows.Media.Animation.FillBehavior.Stop,
                EasingFunction = new QuarticEase() { EasingMode = EasingMode.EaseInOut },
            };
            second_animation.Completed += OnZoomAnimationComplete;
            BeginAnimation(TargetExtentProperty, second_animation, HandoffBehavior.Compose);
            second_stage_target = null;
            TargetExtent = VisualProvider.DesiredExtent.Clone();
        }

        /// <summary>
        /// Control-pixel point where a drag pan began. Each move is measured from here and from
        /// _start_pan_extent, so errors don't accumulate across moves.
        /// </summary>
        private Point? _start_pan_point;
        /// <summary>
        /// Copy of TargetExtent at pan start; the copy keeps later assignments from altering the
        /// reference extent.
        /// </summary>
        private GeographicExtent _start_pan_extent;
        /// <summary>
        /// Map-coordinate corner where a selection box began; null when no box is being drawn.
        /// </summary>
        private Point? _rubberband_start_point;

        /// <summary>
        /// Recentres on the requested point while keeping the current width and height. The new
        /// extent is applied only if both corners pass the range check. Otherwise the request is
        /// ignored rather than clamped.
        /// </summary>
        private void OnGeoPlotterVisualCenterView(object sender, GeoPlotterVisualCenterViewArgs args)
        {
            if (TargetExtent != null)
            {
                double width = TargetExtent.Width;
                double height = TargetExtent.Height;
                GeographicExtent result = new GeographicExtent
                {
                    MinLatitude = args.Latitude - height / 2,
                    MaxLatitude = args.Latitude + height / 2,
                    MinLongitude = args.Longitude - width / 2,
                    MaxLongitude = args.Longitude + width / 2
                };
                if (GeoPoint.CoordinatesWithinRange(result.MinLatitude, result.MinLongitude)
                 && GeoPoint.CoordinatesWithinRange(result.MaxLatitude, result.MaxLongitude))
                {
                    TargetExtent = result.Clone();
                }
            }
        }

        /// <summary>
        /// Cursors come from application resources stored as FrameworkElements whose Cursor is
        /// read. In Draw mode the default cursor shows while hovering an editing route point or an
        /// existing waypoint, and the edit cursor everywhere else. This is why hover changes call
        /// this method again.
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
                case eVisualPlotterMouseMode.Ruler:
                    Cursor = ((FrameworkElement)Application.Current.Resources["cursor_ruler"]).Cursor;
                    break;
                case eVisualPlotterMouseMode.Zoom:
                    Cursor = ((FrameworkElement)Application.Current.Resources["cursor_zoom"]).Cursor;
                    break;
                case eVisualPlotterMouseMode.RegionSelect:
                    Cursor = ((FrameworkElement)Application.Current.Resources["cursor_region_select"]).Cursor;
                    break;
                case eVisualPlotterMouseMode.Draw:
                    Cursor = _mouse_over_component?.VisualAsset as EditingRoutePointViewModel != null
                             ||
                             _mouse_over_component?.VisualAsset as ExtantWaypointViewModel != null
                        ? null
                        : ((FrameworkElement)Application.Current.Resources["cursor_edit"]).Cursor;
                    break;
                case eVisualPlotterMouseMode.LassoSelect:
                    Cursor = ((FrameworkElement)Application.Current.Resources["cursor_lasso"]).Cursor;
                    break;
                default:
                    Cursor = null;
                    break;
            }
        }

        /// <summary>
        /// When the mouse mode changes, state left by the previous mode is cleared (selection box,
        /// lasso, ruler) so it can't leak into the new mode. Then the cursor is updated.
        /// </summary>
        private void OnApplicationViewModelPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            if (args.PropertyName == "VisualPlotterMouseMode")
            {
                if (MainDisplayViewModel.Instance.VisualPlotterMouseMode != eVisualPlotterMouseMode.RegionSelect)
                {
                    nullify_region_select();
                }
                if (MainDisplayViewModel.Instance.VisualPlotterMouseMode != eVisualPlotterMouseMode.LassoSelect)
                {
                    _lassoSelection = false;
                    VisualProvider.ClearLassoSelection();
                }

                if (MainDisplayViewModel.Instance.VisualPlotterMouseMode != eVisualPlotterMouseMode.Ruler)
                {
                    _ruler_start_point = null;
                    VisualProvider.VisualLayerRuler.Update(null, null);
                }
                set_cursor();
            }
        }

        /// <summary>
        /// A new DesiredExtent is animated to over 600 ms with a cubic ease-out. FillBehavior.Stop
        /// drops the animated value at the end, so the base value is set to the destination right
        /// after starting. Without that, the view would jump back when the animation finishes. A
        /// change of Extent only seeds TargetExtent when none is set yet.
        /// </summary>
        private void OnVisualProviderPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            if (args.PropertyName == "DesiredExtent")
            {
                GeographicExtentAnimation animation = new GeographicExtentAnimation
                {
                    From = TargetExtent.Clone(),
                    To = VisualProvider.DesiredExtent.Clone(),
                    Duration = TimeSpan.FromMilliseconds(600),
                    FillBehavior = System.Windows.Media.Animation.FillBehavior.Stop,
                    EasingFunction = new CubicEase() { EasingMode = EasingMode.EaseOut },
                };
                animation.Completed += OnZoomAnimationComplete;
                _animating_zoom = true;
                this.BeginAnimation(TargetExtentProperty, animation, HandoffBehavior.Compose);
                TargetExtent = VisualProvider.DesiredExtent.Clone();
            }
            else if (args.PropertyName == "Extent")
            {
                if (TargetExtent == null)
                {
                    TargetExtent = VisualProvider.Extent.Clone();
                }
            }
        }

        public GeoPlotterVisualProvider VisualProvider { get; internal set; }
        /// <summary>
        /// Moves every subscription from the old provider to the new one. Removing first keeps the
        /// old provider's events from reaching this element. The starting extent comes from the
        /// provider's DisplayedExtent (the same object, not a copy) or else a copy of
        /// DesiredExtent. Components are then generated, parented and rendered, and a full redraw
        /// is requested.
        /// </summary>
        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Disconnects the previous provider's components from the visual tree before new ones
            // arrive.
            _visual_children.Clear();
            _mouse_over_component = null;

            if (VisualProvider != null)
            {
                PropertyChangedEventManager.RemoveListener(VisualProvider, _visual_provider_property_changed_listener, string.Empty);
                VisualComponentItemChangedEventManager.RemoveListener(VisualProvider, _visual_component_item_changed_listener);
                VisualComponentsChangedEventManager.RemoveListener(VisualProvider, _visual_components_changed_listener);
                VisualProvider.GeoPlotterVisualZoomChanged -= OnVisualProviderZoomChanged;
                VisualProvider.GeoPlotterVisualCenterView -= OnGeoPlotterVisualCenterView;
            }
            VisualProvider = (e.NewValue as GeoPlotterVisualProvider);
            if (VisualProvider != null)
            {
                PropertyChangedEventManager.AddListener(VisualProvider, _visual_provider_property_changed_listener, string.Empty);
                VisualComponentItemChangedEventManager.AddListener(VisualProvider, _visual_component_item_changed_listener);
                VisualComponentsChangedEventManager.AddListener(VisualProvider, _visual_components_changed_listener);
                VisualProvider.GeoPlotterVisualZoomChanged += OnVisualProviderZoomChanged;
                VisualProvider.GeoPlotterVisualCenterView += OnGeoPlotterVisualCenterView;
                if (VisualProvider.DisplayedExtent != null)
                {
                    TargetExtent = VisualProvider.DisplayedExtent;
                }
                else if (VisualProvider.DesiredExtent != null)
                {
                    TargetExtent = VisualProvider.DesiredExtent.Clone();
                }
                VisualProvider.GenerateVisualComponents();
                // Components a layer kept from before (and so did not announce again) are parented here.
                for (int i = 0; i < VisualProvider.VisualComponentCount; ++i)
                {
                    var component = VisualProvider.GetVisualComponent(i);
                    // A visual can have only one parent, and VisualCollection.Add throws for one
                    // that already has a parent.
                    if (VisualTreeHelper.GetParent(component) != null) continue;
                    _visual_children.Add(component);
                    component.Render(this);
                }
                InvalidateVisual();
            }
        }

        /// <summary>
        /// The getter computes the value lazily on first use. It can still return null when the
        /// control has no size or there is no target extent. The setter refreshes the cached
        /// projected corners before passing the value to the provider, so conversions never see a
        /// stale pair.
        /// </summary>
        public GeographicExtent RenderExtent
        {
            get
            {
                if (_render_extent == null)
                {
                    RenderExtent = calculate_render_size_in_map_coords();
                }
                return _render_extent;
            }
            set
            {
                _render_extent = value;
                update_render_extent();
                if (VisualProvider != null)
                {
                    VisualProvider.RenderExtent = value;
                }
            }
        }

        /// <summary>
        /// A null ChangedItems asks for every component to redraw; otherwise only the listed
        /// components redraw themselves.
        /// </summary>
        public void OnVisualComponentItemChanged(object sender, VisualComponentItemChangedEventArgs args)
        {
            if (args.ChangedItems == null) // refresh all items
            {
                for (int i = 0; i < VisualProvider.VisualComponentCount; ++i)
                {
                    VisualProvider.GetVisualComponent(i).Render(this);
                }
            }
            else
            {
                foreach (DrawingVisualComponent visual_component in args.ChangedItems)
                {
                    visual_component.Render(this);
                }
            }
        }

        /// <summary>
        /// New components join the visual tree and draw at once. If adding one throws (for example,
        /// it already has a parent), the component is still rendered. Removed components leave the
        /// tree, though the provider's count and order still drive child lookup.
        /// </summary>
        public void OnVisualComponentsChanged(object sender, VisualComponentsChangedEventArgs args)
        {
            if (args.NewItems != null)
            {
                foreach (DrawingVisualComponent visual_component in args.NewItems)
                {
                    try
                    {
                        _visual_children.Add(visual_component);
                    }
                    catch (Exception)
                    {
                    }
                    visual_component.Render(this);
                }
            }
            if (args.OldItems != null)
            {
                foreach (DrawingVisualComponent visual_component in args.OldItems)
                {
                    _visual_children.Remove(visual_component);
                }
            }
        }

        /// <summary>
        /// Drops the hover when the pointer is no longer over the remembered component, so the
        /// context menu is built for what is actually under it.
        /// </summary>
        private void GeoPlotterVisual_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (TargetExtent != null)
            {
                Point? position = ControlToMapCoords(e.GetPosition(this));
                if (!ComponentUnderMouse(sender, e, _mouse_over_component))
                {
                    _mouse_over_component = null;
                }
                right_button_down(new GeoPoint(position.Value.Y, position.Value.X));
            }
        }

        /// <summary>
        /// Selects the hovered asset alone, or clears the selection when nothing is hovered. It
        /// then replaces the context menu with the provider's generated menu for this map point, or
        /// an empty menu when there is no generator.
        /// </summary>
        private void right_button_down(GeoPoint p)
        {
            if (_mouse_over_component == null)
            {
                VisualProvider.VisualSelected(null, false);
            }
            if (_mouse_over_component != null)
            {
                VisualProvider.VisualSelected(_mouse_over_component.VisualAsset, false);
            }
            this.ContextMenu = new ContextMenu();
            if (VisualProvider.ContextMenuGenerator != null)
            {
                this.ContextMenu = VisualProvider.ContextMenuGenerator.GenerateMenu(p);
            }
        }

        private void GeoPlotterVisual_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
        }

        /// <summary>
        /// Component whose asset is under the pointer. It is set by hover hit testing and used for
        /// selection, dragging and the Draw-mode cursor.
        /// </summary>
        DrawingVisualComponentAsset _mouse_over_component;
        /// <summary>
        /// Component being dragged; set on the first captured move over a draggable asset and ended
        /// on button up.
        /// </summary>
        DrawingVisualComponentAsset _dragging_component;
        /// <summary>
        /// Map position where the current drag started; drag offsets are measured from it in
        /// degrees.
        /// </summary>
        Point _drag_start;
        /// <summary>
        /// True while an extent animation runs; it pauses hover hit testing and blocks starting a
        /// zoom box.
        /// </summary>
        public bool _animating_zoom;
        /// <summary>
        /// Momentum-pan animation kept so the next left click or momentum pan can stop it.
        /// </summary>
        private GeographicExtentAnimation _extent_animation;


        /// <summary>
        /// Ends whatever the button-down started for the current mode, then handles any pending
        /// double click and drag end, and reports the release to the provider in map coordinates.
        /// </summary>
        private void GeoPlotterVisual_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (TargetExtent != null)
            {
                this.ReleaseMouseCapture();
                Mouse.OverrideCursor = null;

                Point? position = ControlToMapCoords(e.GetPosition(this));
                switch (MainDisplayViewModel.Instance.VisualPlotterMouseMode)
                {
                    case eVisualPlotterMouseMode.Move:
                        _start_pan_point = null;

                        // A fast release keeps the map moving. The last movement must exceed 20
                        // pixels, and the glide covers 7 times that movement. Example: a last
                        // movement of (10, -25) has length about 26.9, giving dX 70 and dY -175
                        // before clamping. The glide is animated over 750 ms.
                        if (_momentum_pan != null)
                        {
                            if (_momentum_pan.last_movement.Length > 20)
                            {
                                double dX = _momentum_pan.last_movement.X * 7;
                                double dY = _momentum_pan.last_movement.Y * 7;
                                _momentum_pan = null;

                                if (TargetExtent.MinLatitude + dY * y_map_units_per_render_unit < -75)
                                {
                                    dY = (-75 - TargetExtent.MinLatitude) / (y_map_units_per_render_unit);
                                }
                                else if (TargetExtent.MaxLatitude + dY * y_map_units_per_render_unit > 80)
                                {
                                    dY = (80 - TargetExtent.MaxLatitude) / (y_map_units_per_render_unit);
                                }

                                if (TargetExtent.MinLongitude - dX * x_map_units_per_render_unit < -180)
                                {
                                    dX = (TargetExtent.MinLongitude + 180) / (x_map_units_per_render_unit);

                                }
                                else if (TargetExtent.MaxLongitude - dX * x_map_units_per_render_unit > 180)
                                {
                                    dX = (TargetExtent.MaxLongitude - 180) / (x_map_units_per_render_unit);
                                }
                                GeographicExtent new_extent = new GeographicExtent
                                {
                                    MinLongitude = TargetExtent.MinLongitude - dX * x_map_units_per_render_unit,
                                    MaxLongitude = TargetExtent.MaxLongitude - dX * x_map_units_per_render_unit,
                                    MinLatitude = TargetExtent.MinLatitude + dY * y_map_units_per_render_unit,
                                    MaxLatitude = TargetExtent.MaxLatitude + dY * y_map_units_per_render_unit
                                };
                                if (_extent_animation != null)
                                {
                                    // Any earlier momentum animation is removed so the new one
                                    // starts from the value actually shown.
                                    this.BeginAnimation(GeoPlotterVisual.TargetExtentProperty, null);
                                    _extent_animation = null;
                                }

                                _extent_animation = new GeographicExtentAnimation
                                {
                                    From = TargetExtent.Clone(),
                                    To = new_extent,
                                    Duration = TimeSpan.FromMilliseconds(750),
                                    FillBehavior = System.Windows.Media.Animation.FillBehavior.Stop,
                                    EasingFunction = new CubicEase() { EasingMode = EasingMode.EaseOut },
                                };
                                _extent_animation.Completed += OnZoomAnimationComplete;
                                _animating_zoom = true;
                                // SnapshotAndReplace takes the current animated value as the start
                                // and discards other running animations on the property.
                                BeginAnimation(GeoPlotterVisual.TargetExtentProperty, _extent_animation, HandoffBehavior.SnapshotAndReplace);
                                TargetExtent = new_extent;
                            }
                        }
                        break;
                    case eVisualPlotterMouseMode.Select:
                    case eVisualPlotterMouseMode.Draw:
                        // The provider gets the first chance at a double click; when it reports
                        // the click handled, the flag is cleared so the fit-window fallback below
                        // does not run.
                        if (_double_click)
                        {
                            if (VisualProvider.DoubleClick())
                            {
                                _double_click = false;
                            }
                        }
                        // Min and max of the two corners give a valid box whichever way the
                        // pointer was dragged.
                        if (_rubberband_start_point.HasValue && position.HasValue)
                        {
                            VisualProvider.SelectionComplete(new GeographicExtent(Math.Min(_rubberband_start_point.Value.X, position.Value.X),
                                                                          Math.Min(_rubberband_start_point.Value.Y, position.Value.Y),
                                                                          Math.Max(_rubberband_start_point.Value.X, position.Value.X),
                                                                          Math.Max(_rubberband_start_point.Value.Y, position.Value.Y)));
                            _rubberband_start_point = null;
                        }
                        break;
                    case eVisualPlotterMouseMode.Zoom:
                        _zoom_box_start_point = null;
                        // Only a box with area is used. It is clamped to the map bounds, animated
                        // to over 350 ms, and kept as the new base value; the provider's box is
                        // cleared either way.
                        if (VisualProvider.ZoomBox != null && VisualProvider.ZoomBox.Width > 0 && VisualProvider.ZoomBox.Height > 0)
                        {
                            VisualProvider.ZoomBox.MinLongitude = Math.Max(VisualProvider.ZoomBox.MinLongitude, -180.0);
                            VisualProvider.ZoomBox.MaxLongitude = Math.Min(VisualProvider.ZoomBox.MaxLongitude, 180.0);
                            VisualProvider.ZoomBox.MinLatitude = Math.Max(VisualProvider.ZoomBox.MinLatitude, -75.0);
                            VisualProvider.ZoomBox.MaxLatitude = Math.Min(VisualProvider.ZoomBox.MaxLatitude, 80.0);
                            GeographicExtentAnimation animation = new GeographicExtentAnimation
                            {
                                From = TargetExtent.Clone(),
                                To = VisualProvider.ZoomBox.Clone(),
                                Duration = TimeSpan.FromMilliseconds(350),
                                FillBehavior = System.Windows.Media.Animation.FillBehavior.Stop,
                                EasingFunction = new CubicEase() { EasingMode = EasingMode.EaseOut },
                            };
                            animation.Completed += OnZoomAnimationComplete;
                            _animating_zoom = true;
                            BeginAnimation(TargetExtentProperty, animation, HandoffBehavior.Compose);
                            TargetExtent = VisualProvider.ZoomBox;
                        }
                        VisualProvider.ZoomBox = null;
                        break;
                    case eVisualPlotterMouseMode.RegionSelect:

                        if (_rubberband_start_point.HasValue && position.HasValue)
                        {
                            VisualProvider.SelectionComplete(new GeographicExtent(Math.Min(_rubberband_start_point.Value.X, position.Value.X),
                                                                          Math.Min(_rubberband_start_point.Value.Y, position.Value.Y),
                                                                          Math.Max(_rubberband_start_point.Value.X, position.Value.X),
                                                                          Math.Max(_rubberband_start_point.Value.Y, position.Value.Y)));

                            _rubberband_start_point = null;
                        }
                        break;
                    default:
                        break;

                }
                // A double click no handler consumed fits the window via the provider's command.
                if (_double_click)
                {
                    VisualProvider?.FitWindow.Execute(this);
                    _double_click = false;
                }
                if (_dragging_component != null)
                {
                    _dragging_component.DragEnd();
                    _dragging_component = null;
                }
                // The provider hears about every release that has a map position, after the
                // mode-specific handling above.
                if (position.HasValue)
                {
                    VisualProvider.MouseUp(position.Value.X, position.Value.Y);
                }
            }
        }

        /// <summary>
        /// Each wheel tick restarts the animation from the value currently shown to the accumulated
        /// target. The base value is set to the target so it stays there once FillBehavior.Stop
        /// removes the animation.
        /// </summary>
        private void animate_mouse_wheel_zoom(GeographicExtent target_extent)
        {
            GeographicExtentAnimation animation = new GeographicExtentAnimation
            {
                From = TargetExtent.Clone(),
                To = target_extent,
                Duration = TimeSpan.FromMilliseconds(400),
                FillBehavior = FillBehavior.Stop,
                EasingFunction = new CubicEase() { EasingMode = EasingMode.EaseOut },
            };
            animation.Completed += OnZoomAnimationComplete;
            _animating_zoom = true;
            BeginAnimation(TargetExtentProperty, animation, HandoffBehavior.SnapshotAndReplace);
            TargetExtent = target_extent;
        }

        /// <summary>
        /// Applies the zoom at once and clears the accumulated target, so the next zoom starts from
        /// the new TargetExtent.
        /// </summary>
        private void animate_slider_zoom(GeographicExtent target_extent)
        {
            TargetExtent = target_extent;
            current_zoom_target = null;
        }

        /// <summary>
        /// Clears any render transform, commits the accumulated zoom target as the base value, and
        /// resets the zoom state.
        /// </summary>
        private void OnMouseWheelZoomAnimationComplete(object sender, EventArgs e)
        {
            this.RenderTransform = null;
            TargetExtent = current_zoom_target;
            _animating_zoom = false;
            current_zoom_target = null;
        }

        /// <summary>
        /// Runs when any extent animation here completes. It clears the animating flag, the
        /// accumulated wheel target and the momentum animation reference, so new zooms and hover
        /// hit tests resume.
        /// </summary>
        private void OnZoomAnimationComplete(object sender, EventArgs e)
        {
            _animating_zoom = false;
            current_zoom_target = null;
            _extent_animation = null;
        }

        private void nullify_region_select()
        {
            // The assignment only happens when a box exists, so clearing an already-empty box does
            // not notify the provider.
            if (VisualProvider.SelectionBox != null)
            {
                VisualProvider.SelectionBox = null;
            }
        }

        /// <summary>
        /// Ends a middle-button pan whatever the mouse mode. The handler sees the event even when
        /// already handled.
        /// </summary>
        private void MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Middle)
            {
                ReleaseMouseCapture();
                Mouse.OverrideCursor = null;
                _start_pan_point = null;
                _start_pan_extent = null;
            }
        }

        /// <summary>
        /// Takes keyboard focus so the key handlers work after any click. A middle-button press
        /// starts a pan in every mouse mode by capturing the mouse and recording the start point
        /// and extent that OnMouseMove pans from.
        /// </summary>
        private void MouseDown(object sender, MouseButtonEventArgs e)
        {
            Keyboard.Focus(this);
            if (e.ChangedButton == MouseButton.Middle)
            {
                Mouse.Capture(this);
                Mouse.OverrideCursor = ((FrameworkElement)Application.Current.Resources["cursor_moving"]).Cursor;
                _start_pan_point = e.GetPosition(this);
                _start_pan_extent = TargetExtent.Clone();
            }
        }

        /// <summary>
        /// Hit tests at the pointer, skipping visuals that aren't mouse-accepting assets while
        /// still searching their children, and reports whether the given component was hit. A null
        /// component always gives false, because a visual hit is never null.
        /// </summary>
        private bool ComponentUnderMouse(object sender, MouseButtonEventArgs e, object component)
        {
            var hitTestResults = new List<object>();
            VisualTreeHelper.HitTest(this, target =>
            {
                var asset_component = target as DrawingVisualComponentAsset;
                if (asset_component != null && asset_component.AcceptsMouseEvents)
                {
                    return HitTestFilterBehavior.Continue;
                }
                return HitTestFilterBehavior.ContinueSkipSelf;
            },
            testResult =>
            {
                var s2 = testResult.VisualHit;
                hitTestResults.Add(s2);
                return HitTestResultBehavior.Continue;
            }, new PointHitTestParameters(e.GetPosition((UIElement)sender)));
            return hitTestResults.Contains(component);
        }


        /// <summary>
        /// Set by a second click in Select or Draw mode and consumed on the following button
        /// release.
        /// </summary>
        private bool _double_click;

        private void GeoPlotterVisual_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (_extent_animation != null)
            {
                // freeze the current value and then stop the animation
                if (DependencyPropertyHelper.GetValueSource(this, TargetExtentProperty).IsAnimated)
                {
                    // Writing the current animated value as the local value before removing the
                    // animation freezes the view where it appears. Otherwise removal would jump
                    // the view to the animation's destination.
                    SetValue(TargetExtentProperty, GetValue(TargetExtentProperty));
                }
                this.BeginAnimation(GeoPlotterVisual.TargetExtentProperty, null);
                _extent_animation = null;
            }
            if (TargetExtent != null)
            {
                Point screen_position = e.GetPosition(this);
                Point? position = ControlToMapCoords(screen_position);
                switch (MainDisplayViewModel.Instance.VisualPlotterMouseMode)
                {
                    // Starts a drag pan: the mouse is captured so moves keep arriving outside the
                    // element, and MomentumPan tracks movement for the glide on release.
                    case eVisualPlotterMouseMode.Move:
                        Mouse.Capture(this);
                        Mouse.OverrideCursor = ((FrameworkElement)Application.Current.Resources["cursor_moving"]).Cursor;
                        _start_pan_point = screen_position;
                        _start_pan_extent = TargetExtent.Clone();
                        _momentum_pan = new MomentumPan(this);
                        break;
                    case eVisualPlotterMouseMode.Ruler:
                        Mouse.Capture(this);
                        Mouse.OverrideCursor = Cursors.Cross;
                        // The start is stored for the captured mouse moves that stretch the ruler;
                        // the ruler first shows only its start.
                        _ruler_start_point = ControlToMapCoords(screen_position);
                        VisualProvider.VisualLayerRuler.Update(position, null);
                        break;
                    case eVisualPlotterMouseMode.Select:
                    case eVisualPlotterMouseMode.Draw:
                        Mouse.Capture(this);
                        // A single click first selects the hovered asset, then checks the pointer
                        // is really over it. In Select mode an empty spot starts a selection box.
                        // A second click only marks a pending double click for button up.
                        if (e.ClickCount == 1)
                        {
                            nullify_region_select();

                            VisualProvider.VisualSelected(_mouse_over_component?.VisualAsset, (Keyboard.Modifiers & ModifierKeys.Control) > 0);
                            if (!ComponentUnderMouse(sender, e, _mouse_over_component))
                            {
                                _mouse_over_component = null;
                            }
                            if (_mouse_over_component == null && MainDisplayViewModel.Instance.VisualPlotterMouseMode == eVisualPlotterMouseMode.Select)
                            {
                                VisualProvider.SelectionBox = null;
                                _rubberband_start_point = position;
                            }
                        }
                        else if (e.ClickCount == 2)
                        {
                            _double_click = true;
                        }

                        break;
                    case eVisualPlotterMouseMode.Zoom:
                        Mouse.Capture(this);
                        // While an extent animation runs, the press is captured but no zoom box
                        // starts, since the extent under the pointer is still moving.
                        if (!_animating_zoom)
                        {
                            Mouse.OverrideCursor = Cursors.Cross;
                            VisualProvider.ZoomBox = null;
                            _zoom_box_start_point = position;
                        }
                        break;
                    case eVisualPlotterMouseMode.RegionSelect:
                        Mouse.Capture(this);
                        VisualProvider.SelectionBox = null;
                        _rubberband_start_point = position;
                        break;
                    case eVisualPlotterMouseMode.DropPin:
                        nullify_region_select();
                        Point? p = ControlToMapCoords(screen_position);
                        if (p.HasValue)
                        {
                            // The range check takes latitude first, while PinDropped takes
                            // longitude first, so the coordinates are passed in opposite orders.
                            if (GeoPoint.CoordinatesWithinRange(p.Value.Y, p.Value.X))
                            {
                                VisualProvider.PinDropped(p.Value.X, p.Value.Y);
                            }
                        }
                        break;
                    case eVisualPlotterMouseMode.LassoSelect:
                        Mouse.Capture(this);
                        // Only the first click starts a lasso, and only when the pointer has a map
                        // position.
                        if (e.ClickCount == 1)
                        {
                            if (position != null)
                            {
                                _lassoSelection = true;
                                VisualProvider.StartLassoSelection(new GeoPoint(position.Value.Y, position.Value.X));
                            }
                        }

                        break;
                    default:
                        break;

                }
                // The provider learns of every press with a map position, together with the
                // hovered asset, after the mode-specific handling.
                if (position.HasValue)
                {
                    VisualProvider.MouseDown(position.Value.X, position.Value.Y, _mouse_over_component?.VisualAsset);
                }
            }
        }

        /// <summary>
        /// True while a lasso is being drawn; captured mouse moves extend it until the mode
        /// changes.
        /// </summary>
        bool _lassoSelection;
        /// <summary>
        /// Map-coordinate corner where a zoom box began; null when no zoom box is being drawn.
        /// </summary>
        private Point? _zoom_box_start_point;
        /// <summary>
        /// Map point where the ruler starts; non-null exactly while a ruler gesture is running.
        /// </summary>
        private Point? _ruler_start_point;
        /// <summary>
        /// Tracks pointer movement during a left-button pan so the release can decide on a momentum
        /// glide.
        /// </summary>
        private MomentumPan _momentum_pan;

        /// <summary>
        /// Every move over a valid map position updates the status bar and the provider's pointer
        /// position. With the mouse captured, the first active gesture in this order gets the move:
        /// pan, selection box, zoom box, ruler, lasso, drag. Without capture, the move updates
        /// which component is hovered.
        /// </summary>
        private void OnMouseMove(object sender, MouseEventArgs e)
        {
            if (TargetExtent != null)
            {
                Point? position = ControlToMapCoords(e.GetPosition(this));
                if (!position.HasValue)
                {
                    return;
                }
                StatusBarViewModel.Instance.SetMousePosition(new GeoPoint(position.Value.Y, position.Value.X));
                VisualProvider.MousePosition = position;
                if (this == Mouse.Captured)
                {
                    // The pan is measured from the start point and start extent rather than the
                    // previous move. Example: start longitudes 0..10, a scale of 0.01 degrees per
                    // pixel and a pointer 100 pixels to the right give dX 100, so the longitudes
                    // become -1..9.
                    if (_start_pan_point != null)
                    {
                        Point current_point = e.GetPosition(this);
                        double dX = current_point.X - _start_pan_point.Value.X;
                        double dY = current_point.Y - _start_pan_point.Value.Y;

                        if (_start_pan_extent.MinLatitude + dY * y_map_units_per_render_unit < -75)
                        {
                            dY = (-75 - _start_pan_extent.MinLatitude) / (y_map_units_per_render_unit);
                        }
                        else if (_start_pan_extent.MaxLatitude + dY * y_map_units_per_render_unit > 80)
                        {
                            dY = (80 - _start_pan_extent.MaxLatitude) / (y_map_units_per_render_unit);
                        }

                        if (_start_pan_extent.MinLongitude - dX * x_map_units_per_render_unit < -180)
                        {
                            dX = (_start_pan_extent.MinLongitude + 180) / (x_map_units_per_render_unit);
                        }
                        else if (_start_pan_extent.MaxLongitude - dX * x_map_units_per_render_unit > 180)
                        {
                            dX = (_start_pan_extent.MaxLongitude - 180) / (x_map_units_per_render_unit);
                        }

                        TargetExtent = new GeographicExtent
                        {
                            MinLongitude = _start_pan_extent.MinLongitude - dX * x_map_units_per_render_unit,
                            MaxLongitude = _start_pan_extent.MaxLongitude - dX * x_map_units_per_render_unit,
                            MinLatitude = _start_pan_extent.MinLatitude + dY * y_map_units_per_render_unit,
                            MaxLatitude = _start_pan_extent.MaxLatitude + dY * y_map_units_per_render_unit
                        };
                    }
                    else if (_rubberband_start_point != null)
                    {
                        Mouse.OverrideCursor = Cursors.Cross;
                        if (position != null)
                        {
                            VisualProvider.SelectionChanged(new GeographicExtent(Math.Min(_rubberband_start_point.Value.X, position.Value.X),
                                                                      Math.Min(_rubberband_start_point.Value.Y, position.Value.Y),
                                                                      Math.Max(_rubberband_start_point.Value.X, position.Value.X),
                                                                      Math.Max(_rubberband_start_point.Value.Y, position.Value.Y)));
                        }
                    }
                    else if (_zoom_box_start_point != null)
                    {
                        if (position != null)
                        {
                            VisualProvider.ZoomBox = new GeographicExtent(Math.Min(_zoom_box_start_point.Value.X, position.Value.X),
                                                               Math.Min(_zoom_box_start_point.Value.Y, position.Value.Y),
                                                               Math.Max(_zoom_box_start_point.Value.X, position.Value.X),
                                                               Math.Max(_zoom_box_start_point.Value.Y, position.Value.Y));
                        }
                    }
                    else if (_ruler_start_point != null)
                    {
                        VisualProvider.VisualLayerRuler.Update(_ruler_start_point, ControlToMapCoords(e.GetPosition(this)));
                    }
                    else if (_lassoSelection)
                    {
                        VisualProvider.ExtendLassoSelection(new GeoPoint(position.Value.Y, position.Value.X));
                    }
                    else
                    {
                        // A drag begins on the first captured move over a draggable hovered asset.
                        // Offsets are in degrees from the map point where it began. The method
                        // returns early, so the provider's MouseMoved is not called while
                        // dragging.
                        if (_dragging_component == null && _mouse_over_component != null && _mouse_over_component.VisualAsset.CanDrag)
                        {
                            _dragging_component = _mouse_over_component;
                            _drag_start = position.Value;
                            _dragging_component.DragStart();
                        }
                        if (_dragging_component != null)
                        {
                            Point drag_now = position.Value;
                            _dragging_component.Dragging(new Point(drag_now.X - _drag_start.X, drag_now.Y - _drag_start.Y));
                            return;
                        }
                    }
                }
                else
                {
                    // Hover tracking pauses during extent animations and while a context menu is
                    // open, so the remembered component stays the one the menu was built for.
                    if (!_animating_zoom)
                    {
                        if (ContextMenu != null && ContextMenu.IsOpen)
                        {
                            return;
                        }
                        _hit_test_results.Clear();
                        VisualTreeHelper.HitTest(this, hit_test_filter_callback, hit_test_result_callback, new PointHitTestParameters(e.GetPosition((UIElement)sender)));

                        if (_hit_test_results.Count > 0)
                        {
                            // Hits are tried in the order WPF reports them, topmost first. The
                            // first selectable component whose MouseOver returns an asset wins.
                            // The hovered component becomes the provider's component for that
                            // asset, which can differ from the visual that was hit.
                            foreach (var visual_component in _hit_test_results)
                            {
                                if (_mouse_over_component != null)
                                {
                                    if (_mouse_over_component != visual_component)
                                    {
                                        _mouse_over_component.MouseLeave();
                                    }
                                }
                                if (visual_component != null && VisualProvider.SelectionManager.IsAssetSelectable(visual_component.VisualAsset))
                                {
                                    VisualAsset asset = visual_component?.MouseOver(ControlToMapCoords(e.GetPosition(this)).Value);
                                    if (asset != null)
                                    {
                                        _mouse_over_component = VisualProvider.GetVisualComponentForAsset(asset);
                                        set_cursor();
                                        VisualProvider?.MouseMoved(e.GetPosition(this), position.Value.X, position.Value.Y, false, _mouse_over_component?.VisualAsset);
                                        return;
                                    }
                                }
                            }
                        }
                        // Nothing hoverable is under the pointer, so any previous hover ends and
                        // the cursor returns to the mode's default.
                        _mouse_over_component?.MouseLeave();
                        _mouse_over_component = null;
                        set_cursor();

                    }
                }
                // When a hover was found, MouseMoved was already called before returning, so each
                // move reaches the provider at most once.
                if (position.HasValue)
                {
                    VisualProvider?.MouseMoved(e.GetPosition(this), position.Value.X, position.Value.Y, false, _mouse_over_component?.VisualAsset);
                }
            }
        }

        /// <summary>
        /// Collects every visual hit, nulls included when the visual isn't an asset, and keeps the
        /// hit test going so all layers under the pointer are seen.
        /// </summary>
        public HitTestResultBehavior hit_test_result_callback(HitTestResult result)
        {
            _hit_test_results.Add(result.VisualHit as DrawingVisualComponentAsset);
            return HitTestResultBehavior.Continue;
        }

        /// <summary>
        /// Mouse-accepting asset visuals are tested. Any other visual is skipped but its children
        /// are still searched.
        /// </summary>
        public HitTestFilterBehavior hit_test_filter_callback(DependencyObject o)
        {
            if ((o as DrawingVisualComponentAsset) != null && (o as DrawingVisualComponentAsset).AcceptsMouseEvents)
            {
                return HitTestFilterBehavior.Continue;
            }
            return HitTestFilterBehavior.ContinueSkipSelf;
        }

        /// <summary>
        /// Computes the visible extent. The target's corners are projected to Web Mercator and the
        /// aspect ratios compared. The spare pixels become XPadding or YPadding, longitude widens
        /// linearly by half the padding on each side, and latitude widens in projected space before
        /// projecting back. Example: a projected target ratio of 2 in a 1000×400 control (ratio
        /// 2.5) uses 800 pixels, so XPadding is 200 and each side gains 100 pixels' worth of
        /// longitude. Returns null for a zero-size control or a missing target.
        /// </summary>
        public GeographicExtent calculate_render_size_in_map_coords()
        {
            if (RenderSize.Width == 0 || RenderSize.Height == 0)
            {
                return null;
            }

            GeographicExtent source_extent = TargetExtent;
            // A zero-width or zero-height target would divide by zero below, so the whole world is
            // used in its place.
            if (source_extent != null)
            {
                if (source_extent.Width == 0 || source_extent.Height == 0)
                {
                    // default to the whole world
                    source_extent = GeographicExtent.WholeWorld;
                }
            }
            if (source_extent != null)
            {
                // Holds two points (minimum longitude with maximum latitude, then maximum
                // longitude with minimum latitude) in radians; TransformForward projects both in
                // place.
                double[] north_west_coords =
                {
                    source_extent.MinLongitude.to_radians(),
                    source_extent.MaxLatitude.to_radians(),
                    source_extent.MaxLongitude.to_radians(),
                    source_extent.MinLatitude.to_radians()
                };
                web_mercator_projection.TransformForward(north_west_coords, 0, 2);

                double x_distance = north_west_coords[2] - north_west_coords[0];
                double y_distance = north_west_coords[1] - north_west_coords[3];
                // Width-to-height ratio of the target in projected units, compared with the
                // control's pixel ratio to find which axis is padded.
                double target_ratio = x_distance / y_distance;

                double current_ratio = RenderSize.Width / RenderSize.Height;

                // Padding is reset on every call, so only the axis chosen below keeps a non-zero
                // value.
                this.XPadding = 0;
                double intermediate_width = RenderSize.Width;
                this.YPadding = 0;
                double intermediate_height = RenderSize.Height;
                // A control relatively wider than the target uses its full height, leaving
                // horizontal padding; a relatively taller one leaves vertical padding. Equal
                // ratios leave no padding.
                if (current_ratio > target_ratio)
                {
                    intermediate_width = target_ratio * RenderSize.Height;
                    this.XPadding = RenderSize.Width - intermediate_width;
                }
                else if (current_ratio < target_ratio)
                {

                    intermediate_height = RenderSize.Width / target_ratio;
                    this.YPadding = RenderSize.Height - intermediate_height;
                }

                // Degrees per pixel over the part of the control the target fills; the zero check
                // avoids dividing by a zero width.
                x_map_units_per_render_unit = intermediate_width == 0 ? 0.0 : (source_extent.Width) / intermediate_width;
                // After projection, index 3 holds the projected minimum latitude and index 1 the
                // maximum, so 'top' is the southern edge and 'bottom' the northern.
                double top = north_west_coords[3];
                double bottom = north_west_coords[1];
                double render_height_in_map_units = bottom - top;
                double y_scale = render_height_in_map_units / intermediate_height; // intermediate_height is the height of the render area less top and bottom pixels used for padding

                // Half the vertical padding is added beyond each latitude edge in projected units.
                // Inverse projection then turns those edges back into the visible latitudes.
                double[] south_east_coords =
                {
                    north_west_coords[0],
                    top - this.YPadding/2 * y_scale, 
                    north_west_coords[0],
                    bottom + YPadding/2 * y_scale
                };

                web_mercator_projection.TransformInverse(south_east_coords, 0, 2);

                // Linear degrees per pixel over the height the target fills, used by every pan
                // path to turn vertical pixels into latitude.
                y_map_units_per_render_unit = intermediate_height == 0 ? 0.0 : (source_extent.Height) / intermediate_height;

                // The visible extent: the target's longitudes widened by half the horizontal
                // padding on each side, with the inverse-projected latitudes.
                return new GeographicExtent(
                    source_extent.MinLongitude - x_map_units_per_render_unit * (XPadding / 2),
                    south_east_coords[1].to_degrees(),
                    source_extent.MaxLongitude + x_map_units_per_render_unit * (XPadding / 2),
                    south_east_coords[3].to_degrees()
                    );
            }
            return null;
        }

        /// <summary>
        /// Caches the projected corners of RenderExtent so the map-to-control conversions don't
        /// reproject the extent for every point; both corners become null with no extent.
        /// </summary>
        private void update_render_extent()
        {
            if (_render_extent == null)
            {
                render_north_west = null;
                render_south_east = null;
                return;
            }

            double[] coords =
            {
                RenderExtent.MinLongitude.to_radians(),
                RenderExtent.MaxLatitude.to_radians(),
                RenderExtent.MaxLongitude.to_radians(),
                RenderExtent.MinLatitude.to_radians()
            };
            web_mercator_projection.TransformForward(coords, 0, 2);
            render_north_west = new Point { X = coords[0], Y = coords[1] };
            render_south_east = new Point { X = coords[2], Y = coords[3] };
        }

        /// <summary>
        /// Projects the point, then interpolates linearly between the cached projected corners. The
        /// x fraction runs west to east. For y, the fraction from the southern edge is subtracted
        /// from 1 because screen y grows downward. Example: a point at the projected middle maps to
        /// (Width/2, Height/2). NaN, such as 0/0 from a zero-size extent, gives null.
        /// </summary>
        public Point? MapCoordsToControlCoords(double longitude, double latitude)
        {
            if (RenderExtent == null || !render_north_west.HasValue || !render_south_east.HasValue)
            {
                return null;
            }


            double[] coords = { longitude.to_radians(), latitude.to_radians() };
            web_mercator_projection.TransformForward(coords, 0, 1);

            Point p = new Point
            {
                X = (coords[0] - render_north_west.Value.X) / (render_south_east.Value.X - render_north_west.Value.X) * RenderSize.Width,
                Y = (1 - ((coords[1] - render_south_east.Value.Y) / (render_north_west.Value.Y - render_south_east.Value.Y))) * RenderSize.Height
            };
            if (Double.IsNaN(p.X) || Double.IsNaN(p.Y))
            {
                return null;
            }
            return p;
        }

        /// <summary>
        /// Same conversion rounded to whole pixels with Math.Round, which rounds halves to even
        /// (2.5 gives 2). It reports failure as false instead of null.
        /// </summary>
        public bool MapCoordsToControlCoords(double longitude, double latitude, ref int x, ref int y)
        {
            if (RenderExtent == null || !render_north_west.HasValue || !render_south_east.HasValue)
            {
                return false;
            }


            double[] coords = { longitude.to_radians(), latitude.to_radians() };
            web_mercator_projection.TransformForward(coords, 0, 1);

            double px = (coords[0] - render_north_west.Value.X) / (render_south_east.Value.X - render_north_west.Value.X) * RenderSize.Width;
            double py = (1 - ((coords[1] - render_south_east.Value.Y) / (render_north_west.Value.Y - render_south_east.Value.Y))) * RenderSize.Height;
            if (Double.IsNaN(px) || Double.IsNaN(py))
            {
                return false;
            }
            x = (int)Math.Round(px);
            y = (int)Math.Round(py);
            return true;
        }

        /// <summary>
        /// Vertical pixels left over when the control is relatively taller than the target;
        /// recomputed with each render-extent calculation.
        /// </summary>
        public double YPadding { get; private set; }

        /// <summary>
        /// Horizontal pixels left over when the control is relatively wider than the target;
        /// recomputed the same way.
        /// </summary>
        public double XPadding { get; private set; }

        /// <summary>
        /// Inverse of MapCoordsToControlCoords. It reprojects RenderExtent's corners on each call,
        /// interpolates the pixel's fractions in projected space, projects back and converts to
        /// degrees, with X as longitude and Y as latitude. Any exception along the way gives null.
        /// </summary>
        public Point? ControlToMapCoords(Point control_coords)
        {
            if (RenderExtent == null)
            {
                return null;
            }
            try
            {
                double[] coords =
            {
                RenderExtent.MinLongitude.to_radians(),
                RenderExtent.MaxLatitude.to_radians(),
                RenderExtent.MaxLongitude.to_radians(),
                RenderExtent.MinLatitude.to_radians()
            };
                web_mercator_projection.TransformForward(coords, 0, 2);

                double[] location =
                {
                (control_coords.X/RenderSize.Width) * (coords[2] - coords[0]) + coords[0],
                (1-(control_coords.Y/RenderSize.Height)) * (coords[1] - coords[3]) + coords[3]
            };
                web_mercator_projection.TransformInverse(location, 0, 1);

                Point p = new Point
                {
                    X = location[0].to_degrees(),
                    Y = location[1].to_degrees()
                };
                if (double.IsNaN(p.X) || double.IsNaN(p.Y))
                {
                    // A NaN result breaks into an attached debugger, and the NaN point is still
                    // returned to the caller.
                    System.Diagnostics.Debugger.Break();
                }
                return p;
            }
            catch (Exception)
            {

            }
            return null;
        }
    }
}
