/*
 * Renders a projected map inside a WPF element and turns mouse, keyboard and touch input into
 * changes of the shown geographic extent. TargetExtent is the requested view, and each change to
 * it invalidates the element. OnRender then widens it through ComputeRenderExtent into
 * renderExtent so it fills the control, and derives the projected corners and per-pixel ratios
 * that the coordinate conversions and pan code read. Drawing and hit testing go through the
 * MapVisualProvider taken from DataContext, whose events and properties feed back into the extent,
 * often through an ExtentAnimation whose base value is set to the destination right away. The
 * mouse mode in MapViewModel.Instance decides what a press, a drag and a release do.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Xml.Serialization;
using System.ComponentModel;
using LorroZo.Core;
using LorroZo.Core.Geo.Operations;
using LorroZo.Core.Geo.Geometry;
using LorroZo.Core.Utils;
using System.Windows.Media.TextFormatting;
using GalteZo.ViewModels;
using Point = System.Windows.Point;

namespace Views
{
    /// <summary>
    /// Geospatial plotter Control
    /// </summary>
    public sealed class GeoMapControl : FrameworkElement
    {
        /// <summary>
        /// Owner type passed to AddOwner when sharing Panel's background property.
        /// </summary>
        private static readonly Type ownerType = typeof(GeoMapControl);
        /// <summary>
        /// Reuses Panel.BackgroundProperty instead of registering a new property; OnRender fills
        /// the whole RenderSize with this brush before the provider's components render.
        /// </summary>
        public static readonly DependencyProperty BackgroundProperty =
       Panel.BackgroundProperty.AddOwner(ownerType);

        /// <summary>
        /// Requested geographic extent. The null default leaves the control blank until a provider
        /// supplies one. Every change, including each frame of an ExtentAnimation, runs
        /// OnTargetExtentChanged and so schedules a new render.
        /// </summary>
        public static DependencyProperty TargetExtentProperty = DependencyProperty.Register(StringResources.cfa(997672934),
            typeof(GeographicExtent), typeof(GeoMapControl), new UIPropertyMetadata(null, new PropertyChangedCallback(OnTargetExtentChanged)));

        /// <summary>
        /// Extent actually drawn: TargetExtent widened on one axis so its aspect matches the
        /// control. It stays null until the control has a nonzero size and a target.
        /// </summary>
        private GeographicExtent renderExtent;
        /// <summary>
        /// Projected coordinates of the render extent's north-west corner (minimum longitude,
        /// maximum latitude), refreshed by UpdateProjectedCorners. The screen conversions return
        /// null or false while either corner is unset.
        /// </summary>
        public Point? ProjectedNorthWest;
        /// <summary>
        /// South-east counterpart of ProjectedNorthWest (maximum longitude, minimum latitude).
        /// </summary>
        public Point? ProjectedSouthEast;
        /// <summary>
        /// Degrees of longitude per pixel of the fitted target area. ComputeRenderExtent sets it,
        /// and the pan code uses it to turn pixel drags and key pans into extent shifts.
        /// </summary>
        private double longitudePerPixel;
        /// <summary>
        /// Degrees of latitude per pixel, a plain ratio of the target height in degrees to its
        /// fitted pixel height, so pans shift latitudes by the same degrees per pixel at any
        /// latitude.
        /// </summary>
        private double latitudePerPixel;
        /// <summary>
        /// Set in ComputeRenderExtent to the spare vertical pixels when the control is taller than
        /// the target's projected aspect; the horizontal remainder goes to offsetY.
        /// </summary>
        private double offsetX;
        /// <summary>
        /// Spare horizontal pixels when the control is wider than the target's projected aspect;
        /// ComputeRenderExtent splits them evenly to both sides of the render extent.
        /// </summary>
        private double offsetY;
        /// <summary>
        /// Reused buffer for the hover hit test: cleared in HandleMouseMove and filled by
        /// CollectHitResult.
        /// </summary>
        private readonly List<MapItem> hitItems = new List<MapItem>();
        /// <summary>
        /// Child visual collection owned by this element. Provider visuals are added and removed in
        /// OnProviderVisualsChanged, and the whole collection is cleared when DataContext changes.
        /// </summary>
        private readonly VisualCollection visuals;
        private MapVisualProvider visualProvider;
        /// <summary>
        /// These handler instances are kept in fields so the same objects can be passed to the
        /// remove calls when DataContext moves to another provider.
        /// </summary>
        private readonly WeakEventHandler<VisualsChangedArgs> visualsChangedListener;
        private readonly WeakEventHandler<ItemsChangedArgs> itemsChangedListener;
        private readonly WeakEventHandler<PropertyChangedEventArgs> providerPropertyListener;
        /// <summary>
        /// Listens to every property of the shared MapViewModel. It is registered once in the
        /// constructor, with an empty property name.
        /// </summary>
        private readonly WeakEventHandler<PropertyChangedEventArgs> viewModelPropertyListener;
        /// <summary>
        /// Raises HandleTouchHold on touch-and-hold, which opens the context menu.
        /// </summary>
        private readonly TouchHelper touchHelper;
        /// <summary>
        /// Created with this element and given HandleDragHelperEvent for double touch down.
        /// </summary>
        private readonly DragHelper dragHelper;
        /// <summary>
        /// Screen position where a ruler touch began. HandleManipulationDelta adds the cumulative
        /// translation to it to find the ruler's current end.
        /// </summary>
        private Point rulerTouchStart;
        /// <summary>
        /// TargetExtent as it was when the current touch manipulation started.
        /// </summary>
        private GeographicExtent manipulationStartExtent;
        /// <summary>
        /// Zoom target built up across wheel, key and provider zoom steps. While it is non-null,
        /// each new step zooms this extent instead of TargetExtent, so quick wheel ticks compound
        /// instead of restarting from a half-animated value. It is cleared when an animation
        /// completes or when the extent is set immediately.
        /// </summary>
        private GeographicExtent pendingZoomExtent;
        /// <summary>
        /// Map item under the pointer from the last hover hit test. It decides what a click
        /// selects, what gets dragged and which cursor Draw mode shows.
        /// </summary>
        private MapItem hoveredItem;
        /// <summary>
        /// Item being dragged with the left button. It is set from hoveredItem on the first
        /// captured move and ended on button up.
        /// </summary>
        private MapItem draggedItem;
        /// <summary>
        /// Longitude (X) and latitude (Y) where the drag started; drag offsets are reported in
        /// degrees relative to it.
        /// </summary>
        private Point dragStartPosition;
        /// <summary>
        /// True from the start of each extent animation until HandleAnimationCompleted. While it is
        /// set, hover hit testing and new zoom boxes are skipped.
        /// </summary>
        public bool IsAnimating;
        /// <summary>
        /// Current fling animation from a Move-mode release, kept so a new left press or another
        /// fling can stop it.
        /// </summary>
        private ExtentAnimation panAnimation;
        /// <summary>
        /// Screen point where a pan started, set by a left press in Move mode or by a middle press.
        /// While it is set and the mouse is captured, moves pan the map.
        /// </summary>
        private Point? panStartPoint;
        /// <summary>
        /// Clone of TargetExtent at pan start. Each move offsets this fixed extent by the total
        /// drag, so small errors do not build up across moves.
        /// </summary>
        private GeographicExtent panStartExtent;
        /// <summary>
        /// Longitude/latitude corner where a Select or RegionSelect rubber band began.
        /// </summary>
        private Point? selectionStart;
        /// <summary>
        /// Longitude/latitude corner where a Zoom-mode box began.
        /// </summary>
        private Point? zoomBoxStart;
        /// <summary>
        /// Longitude/latitude where the ruler starts. While it is set, touch and captured mouse
        /// drags update the ruler instead of panning.
        /// </summary>
        private Point? rulerStart;
        /// <summary>
        /// Created at a Move-mode press. Its last_movement() on release decides whether a fling
        /// follows.
        /// </summary>
        private PanManipulator panManipulator;
        /// <summary>
        /// Set by a second click in Select or Draw mode and consumed on button up, either by the
        /// provider's DoubleClick or by FitWindow.
        /// </summary>
        private bool doubleClickPending;

        /// <summary>
        /// Wires all input handlers, creates the child visual collection and listens to the shared
        /// view model. IsManipulationEnabled must be true for the touch manipulation events below
        /// to be raised.
        /// </summary>
        public GeoMapControl()
        {
            this.DataContextChanged += this.HandleDataContextChanged;
            MouseLeave += this.HandleMouseLeave;
            this.MouseEnter += this.HandleMouseEnter;
            this.MouseMove += this.HandleMouseMove;
            this.MouseLeftButtonDown += this.HandleMouseLeftButtonDown;
            this.MouseLeftButtonUp += this.HandleMouseLeftButtonUp;
            this.MouseRightButtonDown += this.HandleMouseRightButtonDown;
            // Registered with handledEventsToo set to true, so keyboard focus and the
            // middle-button pan still happen when another handler already marked the press
            // handled.
            this.AddHandler(Mouse.MouseDownEvent, new MouseButtonEventHandler(this.HandleMouseDown), true);
            this.AddHandler(Mouse.MouseUpEvent, new MouseButtonEventHandler(this.HandleMouseUp), true);
            this.KeyDown += this.HandleKeyDown;
            this.MouseWheel += this.HandleMouseWheel;
            this.visuals = new VisualCollection(this);
            // Layout rounding and device pixel snapping keep the background rectangle and the
            // children on whole pixels.
            this.UseLayoutRounding = true;
            this.SnapsToDevicePixels = true;
            this.visualsChangedListener = new WeakEventHandler<VisualsChangedArgs>(this.OnProviderVisualsChanged);
            this.itemsChangedListener = new WeakEventHandler<ItemsChangedArgs>(this.OnProviderItemsChanged);
            this.providerPropertyListener = new WeakEventHandler<PropertyChangedEventArgs>(this.OnProviderPropertyChanged);
            this.viewModelPropertyListener = new WeakEventHandler<PropertyChangedEventArgs>(this.OnViewModelPropertyChanged);
            PropertyChangedEventManager.AddListener(MapViewModel.Instance, this.viewModelPropertyListener, String.Empty);
            // Sets the initial cursor for whatever mode the view model is already in.
            this.UpdateCursor();
            this.IsManipulationEnabled = true;
            this.touchHelper = new TouchHelper(this);
            this.touchHelper.TouchAndHold(new EventHandler(this.HandleTouchHold));
            this.dragHelper = new DragHelper(this);
            this.dragHelper.DoubleTouchDown(new EventHandler(this.HandleDragHelperEvent));
            this.ManipulationStarting += this.HandleManipulationStarting;
            this.ManipulationDelta += this.HandleManipulationDelta;
            this.ManipulationInertiaStarting += this.HandleManipulationInertiaStarting;
            this.ManipulationCompleted += this.HandleManipulationCompleted;
            this.TouchDown += this.HandleTouchDown;
            this.TouchUp += this.HandleTouchUp;
        }

        /// <summary>
        /// The provider counts the children, so with no provider the control has none;
        /// GetVisualChild checks its index against this count.
        /// </summary>
        protected override int VisualChildrenCount { get { return VisualProvider == null ? 0 : VisualProvider.VisualComponentCount; } }

        public double GetOffsetX()
        {
            return this.offsetX;
        }

        void SetOffsetX(double value)
        {
            this.offsetX = value;
        }

        public double GetOffsetY()
        {
            return this.offsetY;
        }

        void SetOffsetY(double value)
        {
            this.offsetY = value;
        }

        /// <summary>
        /// Builds the render extent on first use if no render has happened yet. It can still return
        /// null when the control has no size or TargetExtent is null, and the conversion methods
        /// check for that.
        /// </summary>
        public GeographicExtent GetCurrentExtent()
        {
            if (this.renderExtent == null)
                this.ApplyExtent(this.ComputeRenderExtent());

            return this.renderExtent;
        }

        /// <summary>
        /// Stores the extent to draw, recomputes the projected corners from it and passes it on to
        /// the provider. Passing null clears the corners, so the screen conversions fail until the
        /// next valid extent arrives.
        /// </summary>
        public void ApplyExtent(GeographicExtent extent)
        {
            this.renderExtent = extent;

            this.UpdateProjectedCorners();

            if (this.VisualProvider != null)
                this.VisualProvider.RenderExtent = extent;
        }

        /// <summary>
        /// Plus and minus zoom about the current center, and arrow keys pan by 15 pixels; holding
        /// either Ctrl key doubles both steps.
        /// </summary>
        void HandleKeyDown(object sender, KeyboardEventArgs e)
        {
            Int32 multiplier = 1;
            if (e.KeyboardDevice.IsKeyDown(Key.LeftCtrl) || e.KeyboardDevice.IsKeyDown(Key.RightCtrl))
            {
                multiplier = 2;
            }

            // The step is 1.25 normally and 1.5 with Ctrl. ZoomAbout turns it into the factor 1 +
            // 0.25 × step, for example 1.3125, and inverts that factor for zoom in.
            Double zoomStep = 1.0 + 0.25 * multiplier;
            if (e.KeyboardDevice.IsKeyDown(Key.Add) || e.KeyboardDevice.IsKeyDown(Key.OemPlus))
            {
                // A positive step zooms in because ZoomAbout divides by the factor: + without Ctrl
                // shrinks the extent to about 0.762 of its size around the center.
                this.ZoomAbout(new Point(this.GetCurrentExtent().Center.Longitude, this.GetCurrentExtent().Center.Latitude), zoomStep);
                e.Handled = true;
            }
            else if (e.KeyboardDevice.IsKeyDown(Key.Subtract) || e.KeyboardDevice.IsKeyDown(Key.OemMinus))
            {
                // A negative step enlarges the extent by the factor, for example ×1.3125 without
                // Ctrl.
                this.ZoomAbout(new Point(this.GetCurrentExtent().Center.Longitude, this.GetCurrentExtent().Center.Latitude), -zoomStep);
                e.Handled = true;
            }

            // PanBy subtracts x from longitudes, so Left (positive) moves the view west and Right
            // moves it east.
            Double x = 0.0;
            if (e.KeyboardDevice.IsKeyDown(Key.Left))
            {
                x = 15;
            }
            else if (e.KeyboardDevice.IsKeyDown(Key.Right))
            {
                x = -15;
            }

            // Up raises latitudes through a positive y. Because Down is tested in a separate if,
            // Down wins when both keys are held.
            Double y = 0.0;
            if (e.KeyboardDevice.IsKeyDown(Key.Up))
            {
                y = 15;
            }
            if (e.KeyboardDevice.IsKeyDown(Key.Down))
            {
                y = -15;
            }

            if (x != 0 || y != 0)
            {
                // The multiplier doubles the pan to 30 pixels with Ctrl; PanBy converts pixels to
                // degrees and clamps the result.
                this.PanBy(x * multiplier, y * multiplier);
                e.Handled = true;
            }
        }

        /// <summary>
        /// Scales an extent by factor about origin (longitude X, latitude Y) so the origin keeps
        /// its relative position; a factor above 1 zooms out and one below 1 zooms in. The result
        /// is kept within longitudes -180..180 and latitudes -75..80. When only one edge overflows,
        /// the extent slides back inside instead of shrinking. A zero-width or zero-height extent
        /// is returned unchanged.
        /// </summary>
        public static GeographicExtent ZoomExtentAbout(GeographicExtent extent, Double factor, Point origin)
        {
            if (extent.Width == 0 || extent.Height == 0)
                return extent;

            GeographicExtent result = new GeographicExtent();
            // Total growth in degrees, shared between the two sides by bias, the origin's fraction
            // across the width. Example: -10..10 with factor 1.25 and origin 0 gives scale 5 and
            // bias 0.5, so the result is -12.5..12.5.
            Double scale = (extent.Width * factor) - extent.Width;
            Double bias = ((origin.X - extent.MinLongitude) / extent.Width);
            Double yScale = (extent.Height * factor) - extent.Height;
            Double biasy = ((origin.Y - extent.MinLatitude) / extent.Height);


            result.MinLongitude = extent.MinLongitude - (scale * bias);
            result.MaxLongitude = extent.MaxLongitude + (scale * (1 - bias));
            result.MinLatitude = extent.MinLatitude - (yScale * biasy);
            result.MaxLatitude = extent.MaxLatitude + (yScale * (1 - biasy));

            // An extent wider than the whole world or taller than the latitude range collapses to
            // that full range.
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

            // Overflow on one edge slides the extent back inside and keeps its width; for example
            // 170..190 becomes 160..180.
            if (result.MaxLongitude > 180)
            {
                result.MinLongitude -= (result.MaxLongitude - 180);
                result.MaxLongitude = 180;
            }
            else if (result.MinLongitude < -180)
            {
                result.MaxLongitude += (-180 - result.MinLongitude);
                result.MinLongitude = -180;
            }

            // The same slide applies to latitude, against the 80 north and -75 south bounds used
            // throughout this control.
            if (result.MaxLatitude > 80)
            {
                result.MinLatitude -= (result.MaxLatitude - 80);
                result.MaxLatitude = 80;
            }
            else if (result.MinLatitude < -75)
            {
                result.MaxLatitude += (-75 - result.MinLatitude);
                result.MinLatitude = -75;
            }

            return result;
        }

        /// <summary>
        /// RenderSize is handed to the provider before the extent is recomputed. The background
        /// then fills the whole control, and each provider component redraws itself against this
        /// control.
        /// </summary>
        protected override void OnRender(DrawingContext dc)
        {
            if (this.VisualProvider != null)
            {
                this.VisualProvider.RenderSize = this.RenderSize;
            }

            // Recomputed on every render, so a resize or TargetExtent change updates renderExtent,
            // the projected corners and the per-pixel ratios before the components draw.
            this.ApplyExtent(this.ComputeRenderExtent());
            dc.DrawRectangle(this.Background, null, new Rect(this.RenderSize));

            if (this.VisualProvider != null)
            {
                for (int i = 0; i < this.VisualProvider.VisualComponentCount; i++)
                {
                    this.VisualProvider.GetVisualComponent(i).Render(this);
                }
            }
        }

        /// <summary>
        /// Delegates to the provider, using the same bound as VisualChildrenCount.
        /// </summary>
        protected override Visual GetVisualChild(Int32 index)
        {
            if (index < 0 || index >= this.VisualChildrenCount)
                throw new ArgumentOutOfRangeException(StringResources.cfa(997672947));

            return this.VisualProvider.GetVisualComponent(index);
        }

        /// <summary>
        /// Fits TargetExtent into the control in projected units and returns the wider extent that
        /// fills the whole control, centered on the target. It returns null when the control has no
        /// size or there is no target, and it replaces a target with zero width or height by the
        /// whole world. As side effects it sets the offsets and the per-pixel ratios.
        /// </summary>
        public GeographicExtent ComputeRenderExtent()
        {
            if (this.RenderSize.Width == 0 || this.RenderSize.Height == 0)
                return null;

            var targetExtent = TargetExtent;

            if(targetExtent != null)
            {
                if (targetExtent.Width == 0 || targetExtent.Height == 0)
                    targetExtent = GeographicExtent.WholeWorld;
            }

            if (targetExtent != null)
            {
                // Corners in radians, north-west then south-east, projected in place as two
                // coordinate pairs.
                var tx = new Double[] {MathUtils.to_radians(targetExtent.MinLongitude),
                    MathUtils.to_radians(targetExtent.MaxLatitude),
                    MathUtils.to_radians(targetExtent.MaxLongitude),
                    MathUtils.to_radians(targetExtent.MinLatitude) };

                web_mercator_projection.TransformForward(tx, 0, 2);

                Double mercWidth, mercHeight;
                // Projected width over projected height of the target. Comparing it with the
                // control's aspect picks the axis that has spare pixels.
                Double mercAspect = (tx[2] - tx[0]) / (tx[1] - tx[3]);
                Double blockAspect = this.RenderSize.Width / this.RenderSize.Height;
                this.SetOffsetY(0);
                mercWidth = this.RenderSize.Width;
                this.SetOffsetX(0);
                mercHeight = this.RenderSize.Height;
                // Example: an 800×400 control and a target with projected aspect 1 give mercWidth
                // 400 and 400 spare horizontal pixels, 200 on each side.
                if (blockAspect > mercAspect)
                {
                    mercWidth = mercAspect * this.RenderSize.Height;
                    // The horizontal remainder is stored through SetOffsetY and the vertical one
                    // through SetOffsetX; the return expression reads them the same way.
                    this.SetOffsetY(this.RenderSize.Width - mercWidth);
                }
                else if (blockAspect < mercAspect)
                {
                    mercHeight = this.RenderSize.Width / mercAspect;
                    this.SetOffsetX(this.RenderSize.Height - mercHeight);
                }

                // Degrees per pixel over the fitted width. In the example above, a -10..10 target
                // gives 0.05, so 200 spare pixels add 10 degrees per side.
                this.longitudePerPixel = mercWidth == 0 ? 0 : targetExtent.Width / mercWidth;

                double minMercY = tx[3], maxMercY = tx[1];
                // The spare vertical pixels are split evenly below and above the target, converted
                // to projected units at the target's own projected-units-per-pixel ratio, and then
                // inverse-projected to latitudes.
                double mercVertPerPixel = (maxMercY - minMercY) / mercHeight;
                var extendedTx = new Double[]
                {
                    tx[0],
                    minMercY - (this.GetOffsetX() / 2) * mercVertPerPixel,
                    tx[0],
                    maxMercY + (this.GetOffsetX() / 2) * mercVertPerPixel
                };
                // Only the latitude results at indices 1 and 3 are read afterwards; longitudes are
                // widened linearly in degrees below.
                web_mercator_projection.TransformInverse(extendedTx, 0, 2);
                // Linear ratio of the target height in degrees to its fitted pixel height.
                this.latitudePerPixel = mercHeight == 0 ? 0 : targetExtent.Height / mercHeight;

                // The constructor order here is minimum longitude, minimum latitude, maximum
                // longitude, maximum latitude.
                return new GeographicExtent(
                    targetExtent.MinLongitude - (this.longitudePerPixel * (this.GetOffsetY() / 2)),
                    MathUtils.to_degrees(extendedTx[1]),
                    targetExtent.MaxLongitude + (this.longitudePerPixel * (this.GetOffsetY() / 2)),
                    MathUtils.to_degrees(extendedTx[3]));

            }

            return null;
        }

        /// <summary>
        /// Projects the render extent's corners for the screen conversions, or clears them when
        /// there is no render extent.
        /// </summary>
        private void UpdateProjectedCorners()
        {
            if (this.renderExtent == null)
            {
                this.ProjectedNorthWest = null;
                this.ProjectedSouthEast = null;
                return;
            }

            double[] corners = new[] { MathUtils.to_radians((this.GetCurrentExtent().MinLongitude)), MathUtils.to_radians(this.GetCurrentExtent().MaxLatitude), MathUtils.to_radians(this.GetCurrentExtent().MaxLongitude), MathUtils.to_radians(this.GetCurrentExtent().MinLatitude) };
            web_mercator_projection.TransformForward(corners, 0, 2);

            this.ProjectedNorthWest = new Point() { X = corners[0], Y = corners[1] };
            this.ProjectedSouthEast = new Point() { X = corners[2], Y = corners[3] };
        }

        /// <summary>
        /// Projects the coordinate and interpolates linearly between the projected corners. The
        /// north-west corner lands at (0, 0) and the south-east corner at the full width and
        /// height, so a point at the extent's projected center maps to half the width and height.
        /// Points outside the extent give coordinates outside the control, and a NaN result gives
        /// null.
        /// </summary>
        public Point? LatLonToScreen(double longitude, double latitude)
        {
            if (this.GetCurrentExtent() == null || !this.ProjectedNorthWest.HasValue || !this.ProjectedSouthEast.HasValue)
                return null;

            double[] src = new[]{
                    MathUtils.to_radians(longitude),
                    MathUtils.to_radians(latitude)
                };

            web_mercator_projection.TransformForward(src, 0, 1);
            Point screen = new Point
            {
                X = (((src[0] - this.ProjectedNorthWest.Value.X) / (this.ProjectedSouthEast.Value.X - this.ProjectedNorthWest.Value.X)) * this.RenderSize.Width),
                Y = ((1 - (src[1] - this.ProjectedSouthEast.Value.Y) / (this.ProjectedNorthWest.Value.Y - this.ProjectedSouthEast.Value.Y)) * this.RenderSize.Height)
            };

            if (Double.IsNaN(screen.X) || Double.IsNaN(screen.Y))
                return null;

            return screen;
        }

        /// <summary>
        /// Same mapping as LatLonToScreen, rounded to whole pixels; x and y are left untouched when
        /// it returns false.
        /// </summary>
        public Boolean TryLatLonToScreen(double longitude, double latitude, ref int x, ref int y)
        {
            if (this.GetCurrentExtent() == null || !this.ProjectedNorthWest.HasValue || !this.ProjectedSouthEast.HasValue)
                return false;

            var src = new[]{
                MathUtils.to_radians(longitude),
                MathUtils.to_radians(latitude)
            };

            web_mercator_projection.TransformForward(src, 0, 1);

            double pX = (((src[0] - this.ProjectedNorthWest.Value.X) / (this.ProjectedSouthEast.Value.X - this.ProjectedNorthWest.Value.X)) * this.RenderSize.Width),
            pY = ((1 - (src[1] - this.ProjectedSouthEast.Value.Y) / (this.ProjectedNorthWest.Value.Y - this.ProjectedSouthEast.Value.Y)) * this.RenderSize.Height);

            if (Double.IsNaN(pX) || Double.IsNaN(pY)) return false;

            x = (Int32)Math.Round(pX);
            y = (Int32)Math.Round(pY);

            return true;
        }

        /// <summary>
        /// Inverse of LatLonToScreen: the screen fraction is applied between the projected corners,
        /// then inverse-projected and returned with longitude in X and latitude in Y. Any exception
        /// from the projection gives null.
        /// </summary>
        public Point? ScreenToLatLon(Point screen)
        {
            if (this.GetCurrentExtent() == null)
                return null;

            try
            {

                Double[] dest = new Double[] {
                MathUtils.to_radians(this.GetCurrentExtent().MinLongitude),
                MathUtils.to_radians(this.GetCurrentExtent().MaxLatitude),
                MathUtils.to_radians(this.GetCurrentExtent().MaxLongitude),
                MathUtils.to_radians(this.GetCurrentExtent().MinLatitude) };
                web_mercator_projection.TransformForward(dest, 0, 2);

                // Screen Y is flipped: Y 0 gives the north edge and Y equal to RenderSize.Height
                // gives the south edge.
                Double[] projected = new Double[] {
            (dest[0] + ((screen.X / this.RenderSize.Width) * (dest[2] - dest[0]))),
            (1 - (screen.Y) / this.RenderSize.Height) * (dest[1] - dest[3]) + dest[3] };

                web_mercator_projection.TransformInverse(projected, 0, 1);

                Point result = new Point
                {
                    X = MathUtils.to_degrees(projected[0]),
                    Y = MathUtils.to_degrees(projected[1])
                };

                // A NaN result is still returned after Debugger.Break.
                if (Double.IsNaN(result.X) || Double.IsNaN(result.Y))
                {
                    Debugger.Break();
                }


                return result;
            }
            catch (Exception)
            {
                return null;
            }

        }

        /// <summary>
        /// Assigning through this property also copies the value to the provider's DisplayedExtent,
        /// which HandleDataContextChanged later restores from. Values set by animations or by
        /// SetValue directly are not copied.
        /// </summary>
        public GeographicExtent TargetExtent
        {
            get { return (GeographicExtent)GetValue(TargetExtentProperty); }
            set
            {
                SetValue(TargetExtentProperty, value);

                if(VisualProvider != null)
                this.VisualProvider.DisplayedExtent = value;
            }
        }

        /// <summary>
        /// Runs on every value change of the dependency property, animated frames included, and
        /// only schedules a redraw.
        /// </summary>
        static void OnTargetExtentChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            GeoMapControl control = d as GeoMapControl;
            if (control != null)
            {
                control.Refresh();
            }
        }

        /// <summary>
        /// InvalidateVisual leads to OnRender, which recomputes the render extent from
        /// TargetExtent.
        /// </summary>
        public void Refresh()
        {
            this.InvalidateVisual();
        }

        public System.Windows.Media.Brush Background
        {
            get { return (System.Windows.Media.Brush)this.GetValue(BackgroundProperty); }
            set { this.SetValue(BackgroundProperty, value); }
        }

        /// <summary>
        /// Ends any ruler measurement when a finger lifts; the ruler graphic is left as it was last
        /// updated.
        /// </summary>
        private void HandleTouchUp(object sender, TouchEventArgs e)
        {
            this.rulerStart = null;
        }

        /// <summary>
        /// Set only from HandleDataContextChanged; VisualChildrenCount and OnRender treat null as
        /// having no provider.
        /// </summary>
        public MapVisualProvider VisualProvider
        {
            get { return this.visualProvider; }
            internal set { this.visualProvider = value; }
        }

        private void HandleDragHelperEvent(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Closes any open context menu. In Ruler mode it starts a ruler at the touch point with no
        /// end yet. Otherwise it selects the hovered item's asset, adding to the selection when
        /// Ctrl is held.
        /// </summary>
        private void HandleTouchDown(object sender, TouchEventArgs e)
        {
            if (this.ContextMenu != null)
                this.ContextMenu.IsOpen = false;

            if (MapViewModel.Instance.VisualPlotterMouseMode == PlotterMouseMode.Ruler)
            {
                Mouse.OverrideCursor = Cursors.Cross;
                this.rulerStart = this.ScreenToLatLon(e.GetTouchPoint(this).Position);
                this.rulerTouchStart = e.GetTouchPoint(this).Position;
                this.VisualProvider.VisualLayerRuler.Update(this.rulerStart, null);
            }
            else
            {
                VisualProvider.VisualSelected((this.hoveredItem?.VisualAsset()), (Keyboard.Modifiers & ModifierKeys.Control) > 0 ? true : false);
            }
        }

        /// <summary>
        /// TouchHelper's EventArgs is cast to TouchEventArgs, and nothing happens when there is no
        /// target extent or the argument is not a touch. The geometry Point takes latitude first,
        /// so Y comes before X.
        /// </summary>
        private void HandleTouchHold(object sender, EventArgs e)
        {
            TouchEventArgs touch = e as TouchEventArgs;
            if(this.TargetExtent != null && touch != null)
            {
                var position = this.ScreenToLatLon(touch.GetTouchPoint(this).Position);
                this.BuildContextMenu(new LorroZo.Core.Geo.Geometry.Point(position.Value.Y, position.Value.X));
                this.ContextMenu.IsOpen = true;
            }
        }

        /// <summary>
        /// Restores the cursor hidden in HandleManipulationStarting.
        /// </summary>
        private void HandleManipulationCompleted(object sender, ManipulationCompletedEventArgs e)
        {
            Mouse.OverrideCursor = null;
        }

        /// <summary>
        /// Outside Ruler mode, a flick keeps panning with its release velocity and slows at the
        /// given DesiredDeceleration; in Ruler mode no inertia behavior is set here.
        /// </summary>
        private void HandleManipulationInertiaStarting(object sender, ManipulationInertiaStartingEventArgs e)
        {
            if (MapViewModel.Instance.VisualPlotterMouseMode != PlotterMouseMode.Ruler)
            {
                e.TranslationBehavior = new InertiaTranslationBehavior() { InitialVelocity = e.InitialVelocities.LinearVelocity, DesiredDeceleration = 4.8e-3 };
                e.Handled = true;
            }
        }

        /// <summary>
        /// With a ruler started, the end point follows the touch. Otherwise a pinch scale zooms
        /// about the manipulation origin, and the per-step translation pans, clamped to the same
        /// bounds as PanBy.
        /// </summary>
        private void HandleManipulationDelta(object sender, ManipulationDeltaEventArgs e)
        {
            if (this.rulerStart.HasValue)
            {
                Point thisPos = new Point(this.rulerTouchStart.X + e.CumulativeManipulation.Translation.X, this.rulerTouchStart.Y + e.CumulativeManipulation.Translation.Y);
                this.VisualProvider.VisualLayerRuler.Update(this.rulerStart, this.ScreenToLatLon(thisPos));
            }
            else
            {
                // The larger axis scale is used, and TargetExtent is scaled by its inverse:
                // spreading the fingers by 1.25 shrinks the extent to 0.8 and zooms in.
                double factor = Math.Max(e.DeltaManipulation.Scale.X, e.DeltaManipulation.Scale.Y);
                if (factor != 1.0)
                {
                    TargetExtent = ZoomExtentAbout(TargetExtent, 1 / factor, this.ScreenToLatLon(e.ManipulationOrigin).Value);
                }
                if (e.DeltaManipulation.Translation.Length != 0)
                {
                    double translateX = e.DeltaManipulation.Translation.X, translateY = e.DeltaManipulation.Translation.Y;
                    // Translation is in pixels. Each clamp picks the translation that puts the
                    // crossing edge exactly on -75, 80, -180 or 180.
                    if (TargetExtent.MinLatitude + translateY * this.latitudePerPixel < -75)
                        translateY = (-75 - TargetExtent.MinLatitude) / this.latitudePerPixel;
                    else if (TargetExtent.MaxLatitude + translateY * this.latitudePerPixel > 80)
                        translateY = (80 - TargetExtent.MaxLatitude) / this.latitudePerPixel;
                    if (TargetExtent.MinLongitude - translateX * this.longitudePerPixel < -180)
                        translateX = (TargetExtent.MinLongitude + 180) / this.longitudePerPixel;
                    else if (TargetExtent.MaxLongitude - translateX * this.longitudePerPixel > 180)
                        translateX = (TargetExtent.MaxLongitude - 180) / this.longitudePerPixel;

                    // Longitudes subtract the translation and latitudes add it, so the map content
                    // follows the finger in both directions.
                    TargetExtent = new GeographicExtent
                    {
                        MinLongitude = TargetExtent.MinLongitude - (translateX * this.longitudePerPixel),
                        MaxLongitude = TargetExtent.MaxLongitude - (translateX * this.longitudePerPixel),
                        MinLatitude = TargetExtent.MinLatitude + (translateY * this.latitudePerPixel),
                        MaxLatitude = TargetExtent.MaxLatitude + (translateY * this.latitudePerPixel)
                    };
                }
            }

            e.Handled = true;
        }

        /// <summary>
        /// Records the starting extent, allows every manipulation kind, reports positions relative
        /// to this control and hides the cursor until the manipulation completes.
        /// </summary>
        private void HandleManipulationStarting(object sender, ManipulationStartingEventArgs e)
        {
            this.manipulationStartExtent = this.TargetExtent;
            e.Mode = ManipulationModes.All;
            e.ManipulationContainer = this;
            Mouse.OverrideCursor = Cursors.None;
        }

        private void HandleMouseEnter(object sender, MouseEventArgs e)
        {
        }

        /// <summary>
        /// Tells the provider and the hovered item that the pointer left, then forgets the hovered
        /// item.
        /// </summary>
        private void HandleMouseLeave(object sender, MouseEventArgs e)
        {
            this.VisualProvider.MouseLeave();

            this.hoveredItem?.MouseLeave();
            this.hoveredItem = null;
        }

        /// <summary>
        /// Wheel down (negative delta) zooms out by 1.25 and wheel up zooms in by 0.8, about the
        /// geographic point under the pointer, animated over 400 ms. While an animation is still
        /// running, each step applies to pendingZoomExtent, so three quick ticks up give 0.8³ ≈
        /// 0.51 of the size. The event is marked handled even when the pointer maps to no
        /// coordinate.
        /// </summary>
        private void HandleMouseWheel(object sender, MouseWheelEventArgs e)
        {
            Point? position = this.ScreenToLatLon(e.GetPosition(this));
            if (position.HasValue)
            {
                Double scale = (e.Delta < 0) ? 1.25 : 0.8;
                this.pendingZoomExtent = this.pendingZoomExtent == null ? ZoomExtentAbout(this.TargetExtent, scale, position.Value) : ZoomExtentAbout(this.pendingZoomExtent, scale, position.Value);
                this.AnimateToExtent(pendingZoomExtent);
            }

            e.Handled = true;
        }

        /// <summary>
        /// Converts a signed step to a factor: a positive step zooms in by 1/(1 + 0.25·step) and a
        /// negative one zooms out by 1 + 0.25·|step|. Unlike the wheel, the result is applied at
        /// once without animation.
        /// </summary>
        private void ZoomAbout(Point center, Double scale)
        {
            Double factor = 1 + 0.25 * Math.Abs(scale);
            if (scale > 0)
                factor = 1 / factor;

            this.pendingZoomExtent = this.pendingZoomExtent == null ? ZoomExtentAbout(this.TargetExtent, factor, center) : ZoomExtentAbout(this.pendingZoomExtent, factor, center);
            this.SetExtentImmediately(this.pendingZoomExtent);
        }

        /// <summary>
        /// Shifts the current render extent by pixel amounts, subtracting x from longitudes and
        /// adding y to latitudes. Each amount is clamped so no edge passes -75, 80, -180 or 180.
        /// The shifted render extent, not the previous target, becomes TargetExtent.
        /// </summary>
        private void PanBy(double x, double y)
        {
            // Example: with MinLatitude -70, 0.5 degrees per pixel and y -20, the edge would reach
            // -80, so y becomes -10 and the edge lands on -75.
            if (this.GetCurrentExtent().MinLatitude + y * this.latitudePerPixel < -75)
                y = (-75 - this.GetCurrentExtent().MinLatitude) / this.latitudePerPixel;
            if (this.GetCurrentExtent().MaxLatitude + y * this.latitudePerPixel > 80)
                y = (80 - this.GetCurrentExtent().MaxLatitude) / this.latitudePerPixel;

            if (this.GetCurrentExtent().MinLongitude - x * this.longitudePerPixel < -180)
                x = (this.GetCurrentExtent().MinLongitude - -180) / this.longitudePerPixel;
            if (this.GetCurrentExtent().MaxLongitude - x * this.longitudePerPixel > 180)
                x = ((this.GetCurrentExtent().MaxLongitude - 180)) / this.longitudePerPixel;

            this.TargetExtent = new GeographicExtent
            {
                MinLongitude = this.GetCurrentExtent().MinLongitude - x * this.longitudePerPixel,
                MaxLongitude = this.GetCurrentExtent().MaxLongitude - x * this.longitudePerPixel,
                MinLatitude = this.GetCurrentExtent().MinLatitude + y * this.latitudePerPixel,
                MaxLatitude = this.GetCurrentExtent().MaxLatitude + y * this.latitudePerPixel
            };
        }

        /// <summary>
        /// Provider-raised zoom step, applied about the current center through ZoomAbout.
        /// </summary>
        private void HandleZoomChanged(object sender, double scale)
        {
            this.ZoomAbout(new Point(this.GetCurrentExtent().Center.Longitude, this.GetCurrentExtent().Center.Latitude), scale);
        }

        /// <summary>
        /// Recenters on the given location while keeping the current size. The change is skipped
        /// when either corner falls outside the range CoordinatesWithinRange accepts.
        /// </summary>
        void HandleCenterView(object sender, GeoLocation e)
        {
            if (this.TargetExtent != null)
            {
                Double width = this.TargetExtent.Width, height = this.TargetExtent.Height;
                GeographicExtent centered = new GeographicExtent
                {
                    MinLatitude = e.Latitude - (height / 2),
                    MaxLatitude = e.Latitude + (height / 2),
                    MinLongitude = e.Longitude - (width / 2),
                    MaxLongitude = e.Longitude + (width / 2)
                };
                if (LorroZo.Core.Geo.Geometry.Point.CoordinatesWithinRange(centered.MinLatitude, centered.MinLongitude) && LorroZo.Core.Geo.Geometry.Point.CoordinatesWithinRange(centered.MaxLatitude, centered.MaxLongitude))
                    TargetExtent = centered.Clone();
            }
        }

        /// <summary>
        /// Picks the cursor for the current mode from application resources. In Draw mode the
        /// default cursor (null) is used while the hovered asset is an EditingRoutePointViewModel
        /// or an ExtantWaypointViewModel.
        /// </summary>
        private void UpdateCursor()
        {
            switch (MapViewModel.Instance.VisualPlotterMouseMode)
            {
                case PlotterMouseMode.Move:
                    this.Cursor = ((FrameworkElement)Application.Current.Resources[StringResources.cfa(997672900)]).Cursor;
                    break;
                case PlotterMouseMode.DropPin:
                    this.Cursor = ((FrameworkElement)Application.Current.Resources[StringResources.cfa(997672918)]).Cursor;
                    break;
                case PlotterMouseMode.Ruler:
                    this.Cursor = ((FrameworkElement)Application.Current.Resources[StringResources.cfa(997671996)]).Cursor;
                    break;
                case PlotterMouseMode.Zoom:
                    this.Cursor = ((FrameworkElement)Application.Current.Resources[StringResources.cfa(997671945)]).Cursor;
                    break;
                case PlotterMouseMode.RegionSelect:
                    this.Cursor = ((FrameworkElement)Application.Current.Resources[StringResources.cfa(997671963)]).Cursor;
                    break;
                case PlotterMouseMode.Draw:
                    this.Cursor = (this.hoveredItem?.VisualAsset() is EditingRoutePointViewModel || this.hoveredItem?.VisualAsset() is ExtantWaypointViewModel) ? null : ((FrameworkElement)Application.Current.Resources[StringResources.cfa(997672060)]).Cursor;
                    break;
                default:
                    this.Cursor = null;
                    break;
            }
        }

        /// <summary>
        /// For one property name only, it resets state that belongs to other modes: leaving
        /// RegionSelect clears the selection box, and leaving Ruler drops the ruler start and hides
        /// the ruler. The cursor is updated afterwards.
        /// </summary>
        private void OnViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == StringResources.cfa(997672014))
            {
                if (MapViewModel.Instance.VisualPlotterMouseMode != PlotterMouseMode.RegionSelect)
                {
                    this.ClearSelectionBox();
                }

                if (MapViewModel.Instance.VisualPlotterMouseMode != PlotterMouseMode.Ruler)
                {
                    this.rulerStart = null;
                    this.VisualProvider?.VisualLayerRuler.Update(null, null);
                }
                this.UpdateCursor();
            }
        }

        /// <summary>
        /// Reacts to two provider properties. For the first, the view moves to DesiredExtent,
        /// directly when there is no target yet and otherwise through a 600 ms eased animation. For
        /// the second, Extent is copied only when no target exists.
        /// </summary>
        private void OnProviderPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == StringResources.cfa(997672109))
            {
                if (this.TargetExtent == null)
                {
                    this.TargetExtent = this.VisualProvider.DesiredExtent.Clone();
                    return;
                }
                ExtentAnimation animation = new ExtentAnimation
                {
                    From = this.TargetExtent.Clone(),
                    To = this.VisualProvider.DesiredExtent.Clone(),
                    Duration = TimeSpan.FromMilliseconds(600),
                    FillBehavior = FillBehavior.Stop,
                    EasingFunction = new CubicEase { EasingMode = EasingMode.EaseOut }
                };
                animation.Completed += this.HandleAnimationCompleted;
                this.IsAnimating = true;
                // The animation uses FillBehavior.Stop, and the base value is set to the
                // destination right after, so when the animation ends the property rests on
                // DesiredExtent instead of snapping back.
                this.BeginAnimation(TargetExtentProperty, animation, HandoffBehavior.Compose);
                this.TargetExtent = this.VisualProvider.DesiredExtent.Clone();
            }
            else if (e.PropertyName == StringResources.cfa(997672121))
            {
                if (this.TargetExtent == null)
                {
                    this.TargetExtent = this.VisualProvider.Extent.Clone();
                }
            }
        }

        /// <summary>
        /// Detaches every listener from the old provider, attaches them to the new one if
        /// DataContext is a MapVisualProvider, and picks the starting extent. Any other DataContext
        /// leaves VisualProvider null.
        /// </summary>
        private void HandleDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // The old visuals and the hovered item belong to the previous provider, so they are
            // dropped first.
            this.visuals.Clear();
            this.hoveredItem = null;
            if (VisualProvider != null)
            {
                PropertyChangedEventManager.RemoveListener(VisualProvider, this.providerPropertyListener, String.Empty);
                WeakEvents.RemoveListener(VisualProvider, this.itemsChangedListener);
                VisualEvents.RemoveListener(VisualProvider, this.visualsChangedListener);

                VisualProvider.GeoPlotterVisualZoomChanged -= this.HandleZoomChanged;
                VisualProvider.GeoPlotterVisualCenterView -= this.HandleCenterView;
            }
            VisualProvider = e.NewValue as MapVisualProvider;
            if (VisualProvider != null)
            {

                PropertyChangedEventManager.AddListener(VisualProvider, this.providerPropertyListener, String.Empty);
                WeakEvents.AddListener(VisualProvider, this.itemsChangedListener);
                VisualEvents.AddListener(VisualProvider, this.visualsChangedListener);

                VisualProvider.GeoPlotterVisualZoomChanged += this.HandleZoomChanged;
                VisualProvider.GeoPlotterVisualCenterView += this.HandleCenterView;

                // DisplayedExtent, which the TargetExtent setter keeps up to date, restores a view
                // already shown for this provider; otherwise DesiredExtent is cloned.
                if (VisualProvider.DisplayedExtent != null)
                    TargetExtent = VisualProvider.DisplayedExtent;
                else if (VisualProvider.DesiredExtent != null)
                    TargetExtent = VisualProvider.DesiredExtent.Clone();
                // Components are generated after the listeners are attached, so any
                // visuals-changed notification this raises reaches OnProviderVisualsChanged.
                VisualProvider.GenerateVisualComponents();

                this.InvalidateVisual();
            }
        }

        /// <summary>
        /// A null ChangedItems list means everything changed, so every provider component
        /// re-renders; otherwise only the listed items do.
        /// </summary>
        public void OnProviderItemsChanged(object sender, ItemsChangedArgs e)
        {
            if (e.ChangedItems() == null)
            {
                for (int i = 0; i < this.VisualProvider.VisualComponentCount; i++)
                {
                    this.VisualProvider.GetVisualComponent(i).Render(this);
                }
                return;
            }
            foreach (IRenderable item in e.ChangedItems())
                item.Render(this);
        }

        /// <summary>
        /// New visuals are attached as children and rendered, and removed ones are detached. An
        /// exception from adding a visual is ignored, and the item is rendered anyway.
        /// </summary>
        public void OnProviderVisualsChanged(object sender, VisualsChangedArgs e)
        {
            if (e.NewItems() != null)
            {
                foreach (IRenderable item in e.NewItems())
                {
                    try
                    {
                        this.visuals.Add((Visual)item);
                    }
                    catch(Exception)
                    { }
                    item.Render(this);
                }
            }
            if (e.OldItems() != null)
            {
                foreach (IRenderable item in e.OldItems())
                {
                    this.visuals.Remove((Visual)item);
                }
            }
        }


        /// <summary>
        /// Drops the hovered item when the click point no longer hits it, then builds the context
        /// menu for the clicked location. Unlike the touch-hold path, IsOpen is not set here.
        /// </summary>
        private void HandleMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (this.TargetExtent != null)
            {
                Point? position = this.ScreenToLatLon(e.GetPosition(this));
                if (!this.IsUnderMouse(sender, e, this.hoveredItem))
                {
                    this.hoveredItem = null;
                }
                this.BuildContextMenu(new LorroZo.Core.Geo.Geometry.Point(position.Value.Y, position.Value.X));
            }
        }

        /// <summary>
        /// Firing the context menu generation.
        /// </summary>
        private void BuildContextMenu(LorroZo.Core.Geo.Geometry.Point location)
        {
            // The provider's selection is updated first: it is cleared when nothing is hovered and
            // otherwise set to the hovered asset alone.
            if (this.hoveredItem == null)
            {
                VisualProvider.VisualSelected((AssetItem)null, false);
            }

            if (this.hoveredItem != null)
            {
                VisualProvider.VisualSelected(this.hoveredItem.VisualAsset(), false);
            }

            // An empty menu is the fallback when the provider has no generator.
            this.ContextMenu = new ContextMenu();
            if (VisualProvider.ContextMenuGenerator != null)
            {
                this.ContextMenu = VisualProvider.ContextMenuGenerator.GenerateMenu(location);
            }
        }

        /// <summary>
        /// Finishes whatever the press started in the current mode. It then runs any pending
        /// double-click fitting, ends any drag and reports the release to the provider. Nothing
        /// happens when there is no target extent.
        /// </summary>
        private void HandleMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (TargetExtent != null)
            {
                this.ReleaseMouseCapture();
                Mouse.OverrideCursor = null;

                Point? position = this.ScreenToLatLon(e.GetPosition(this));
                switch (MapViewModel.Instance.VisualPlotterMouseMode)
                {
                    case PlotterMouseMode.Move:
                        this.panStartPoint = null;
                        if (this.panManipulator != null)
                        {
                            // A fling happens only when the last movement is longer than 20;
                            // shorter releases just stop the pan.
                            Vector velocity = this.panManipulator.last_movement();
                            if (velocity.Length > 20)
                            {
                                velocity = this.panManipulator.last_movement();
                                // The last movement is multiplied by 7 to get the fling distance
                                // in pixels: (10, -30) has length about 31.6 and gives a 70 by
                                // -210 pixel fling, clamped to the map bounds like PanBy.
                                Double vx = velocity.X * 7, vy = velocity.Y * 7;
                                this.panManipulator = null;
                                if (this.TargetExtent.MinLatitude + vy * this.latitudePerPixel < -75)
                                    vy = (-75 - this.TargetExtent.MinLatitude) / this.latitudePerPixel;
                                else if (this.TargetExtent.MaxLatitude + vy * this.latitudePerPixel > 80)
                                    vy = (80 - this.TargetExtent.MaxLatitude) / this.latitudePerPixel;
                                if (this.TargetExtent.MinLongitude - vx * this.longitudePerPixel < -180)
                                    vx = (this.TargetExtent.MinLongitude + 180) / this.longitudePerPixel;
                                else if (this.TargetExtent.MaxLongitude - vx * this.longitudePerPixel > 180)
                                    vx = (this.TargetExtent.MaxLongitude - 180) / this.longitudePerPixel;

                                GeographicExtent thisExtent = new GeographicExtent {
                                    MinLongitude = this.TargetExtent.MinLongitude - vx * this.longitudePerPixel,
                                    MaxLongitude = this.TargetExtent.MaxLongitude - vx * this.longitudePerPixel,
                                    MinLatitude = this.TargetExtent.MinLatitude + vy * this.latitudePerPixel,
                                    MaxLatitude = this.TargetExtent.MaxLatitude + vy * this.latitudePerPixel
                                };

                                // A running fling is removed before the new one starts.
                                if (this.panAnimation != null)
                                {
                                    this.BeginAnimation(TargetExtentProperty, null);
                                    this.panAnimation = null;
                                }
                                this.panAnimation = new ExtentAnimation()
                                {
                                    From = this.TargetExtent.Clone(),
                                    To = thisExtent,
                                    Duration = TimeSpan.FromMilliseconds(750),
                                    FillBehavior = FillBehavior.Stop,
                                    EasingFunction = new CubicEase() { EasingMode = EasingMode.EaseOut }
                                };
                                this.panAnimation.Completed += this.HandleAnimationCompleted;
                                this.IsAnimating = true;
                                // SnapshotAndReplace starts from the current animated value. The
                                // base value is then set to the destination so the map stays there
                                // after the 750 ms animation stops.
                                this.BeginAnimation(TargetExtentProperty, this.panAnimation, HandoffBehavior.SnapshotAndReplace);
                                this.TargetExtent = thisExtent;
                            }
                            
                        }
                        break;
                    case PlotterMouseMode.Select:
                    case PlotterMouseMode.Draw:
                        if (this.doubleClickPending)
                        {
                            // When DoubleClick() returns true, the pending double click is consumed, so
                            // the fit-window step further down does not run.
                            if (this.VisualProvider.DoubleClick())
                                this.doubleClickPending = false;
                        }

                        // Min and max order the corners, so the drag may go in any direction: a
                        // start at (10, 50) and a release at (5, 40) give the extent 5, 40, 10,
                        // 50.
                        if (this.selectionStart.HasValue && position.HasValue)
                        {
                            this.VisualProvider.SelectionComplete(new GeographicExtent(
                                    Math.Min(this.selectionStart.Value.X, position.Value.X),
                                    Math.Min(this.selectionStart.Value.Y, position.Value.Y),
                                    Math.Max(this.selectionStart.Value.X, position.Value.X),
                                    Math.Max(this.selectionStart.Value.Y, position.Value.Y)));
                            this.selectionStart = null;
                        }
                        break;
                    case PlotterMouseMode.Zoom:
                        this.zoomBoxStart = null;
                        // Only a box with positive width and height zooms. It is first clipped to
                        // the map bounds and then animated to over 350 ms.
                        if (VisualProvider.ZoomBox != null && VisualProvider.ZoomBox.Width > 0 && VisualProvider.ZoomBox.Height > 0)
                        {
                            VisualProvider.ZoomBox.MinLongitude = Math.Max(VisualProvider.ZoomBox.MinLongitude, -180);
                            VisualProvider.ZoomBox.MaxLongitude = Math.Min(VisualProvider.ZoomBox.MaxLongitude, 180);
                            VisualProvider.ZoomBox.MinLatitude = Math.Max(VisualProvider.ZoomBox.MinLatitude, -75);
                            VisualProvider.ZoomBox.MaxLatitude = Math.Min(VisualProvider.ZoomBox.MaxLatitude, 80);

                            ExtentAnimation zoomAnimation = new ExtentAnimation()
                            {
                                From = this.TargetExtent.Clone(),
                                To = VisualProvider.ZoomBox.Clone(),
                                Duration = TimeSpan.FromMilliseconds(350),
                                FillBehavior = FillBehavior.Stop,
                                EasingFunction = new CubicEase() { EasingMode = EasingMode.EaseOut }
                            };

                            zoomAnimation.Completed += this.HandleAnimationCompleted;
                            this.IsAnimating = true;
                            this.BeginAnimation(TargetExtentProperty, zoomAnimation, HandoffBehavior.Compose);
                            // The base value becomes the ZoomBox object itself, not a clone,
                            // before the provider's ZoomBox is cleared below.
                            TargetExtent = VisualProvider.ZoomBox;
                        }
                        VisualProvider.ZoomBox = null;
                        break;
                    case PlotterMouseMode.RegionSelect:
                        if (this.selectionStart.HasValue && position.HasValue)
                        {
                            VisualProvider.SelectionComplete(new GeographicExtent(
                                Math.Min(this.selectionStart.Value.X, position.Value.X),
                                Math.Min(this.selectionStart.Value.Y, position.Value.Y),
                                Math.Max(this.selectionStart.Value.X, position.Value.X),
                                Math.Max(this.selectionStart.Value.Y, position.Value.Y)));
                            this.selectionStart = null;
                        }
                        break;
                }
                // A double click that the provider did not consume runs the provider's FitWindow
                // command.
                if (this.doubleClickPending)
                {
                    this.VisualProvider?.FitWindow.Execute(this);
                    doubleClickPending = false;
                }
                if (this.draggedItem != null)
                {
                    this.draggedItem.DragEnd();
                    this.draggedItem = null;
                }
                // The provider is told of every release that maps to a coordinate, after the
                // mode-specific work.
                if(position.HasValue)
                    this.VisualProvider.MouseUp(position.Value.X, position.Value.Y);
            }
        }

        /// <summary>
        /// Animates from the current TargetExtent to extent over 400 ms, and sets the base value to
        /// the destination so it persists after the animation stops.
        /// </summary>
        private void AnimateToExtent(GeographicExtent extent)
        {
            ExtentAnimation animation = new ExtentAnimation
            {
                From = this.TargetExtent.Clone(),
                To = extent,
                Duration = TimeSpan.FromMilliseconds(400),
                FillBehavior = FillBehavior.Stop,
                EasingFunction = new CubicEase { EasingMode = EasingMode.EaseOut }
            };
            animation.Completed += this.HandleAnimationCompleted;
            this.IsAnimating = true;

            this.BeginAnimation(TargetExtentProperty, animation, HandoffBehavior.SnapshotAndReplace);

            this.TargetExtent = extent;
        }

        /// <summary>
        /// Applies an extent with no animation and resets the zoom accumulator so the next step
        /// starts from this extent.
        /// </summary>
        private void SetExtentImmediately(GeographicExtent extent)
        {
            TargetExtent = extent;
            pendingZoomExtent = null;
        }

        /// <summary>
        /// Runs for every extent animation. Clearing pendingZoomExtent here makes the next wheel
        /// step start from TargetExtent.
        /// </summary>
        private void HandleAnimationCompleted(object sender, EventArgs e)
        {
            this.IsAnimating = false;
            this.pendingZoomExtent = null;
            this.panAnimation = null;
        }

        /// <summary>
        /// Clears the provider's selection box when one is shown.
        /// </summary>
        private void ClearSelectionBox()
        {
            if (VisualProvider != null && VisualProvider.SelectionBox != null)
            {
                VisualProvider.SelectionBox = null;
            }
        }

        /// <summary>
        /// Ends a middle-button pan; it also runs for releases marked handled elsewhere.
        /// </summary>
        private void HandleMouseUp(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Middle)
            {
                this.ReleaseMouseCapture();
                Mouse.OverrideCursor = null;
                this.panStartPoint = null;
                this.panStartExtent = null;
            }
        }

        /// <summary>
        /// Any press takes keyboard focus so the arrow and zoom keys reach HandleKeyDown. A middle
        /// press starts a pan in every mode and shares the pan fields with Move mode.
        /// </summary>
        private void HandleMouseDown(object sender, MouseButtonEventArgs e)
        {
            Keyboard.Focus(this);

            if (e.ChangedButton == MouseButton.Middle && this.TargetExtent != null)
            {
                Mouse.Capture(this);
                Mouse.OverrideCursor = ((FrameworkElement)Application.Current.Resources[StringResources.cfa(997672076)]).Cursor;
                this.panStartPoint = e.GetPosition(this);
                this.panStartExtent = this.TargetExtent.Clone();
            }
        }

        /// <summary>
        /// Hit tests every visual under the pointer without filtering and reports whether target is
        /// among them. It decides whether the remembered hovered item is still under the click.
        /// </summary>
        private bool IsUnderMouse(object sender, MouseButtonEventArgs e, object target)
        {
            List<object> hits = new List<object>();

            VisualTreeHelper.HitTest(this,
               filterCallback: (candidate) =>
               {
                   return HitTestFilterBehavior.Continue;
               },
                resultCallback: (result) =>
                {
                    hits.Add(result.VisualHit);
                    return HitTestResultBehavior.Continue;
                },
                hitTestParameters: new PointHitTestParameters(e.GetPosition((UIElement)sender)));
            return hits.Contains(target);
        }

        /// <summary>
        /// Stops a running fling where it is, starts the gesture for the current mode, and finally
        /// reports the press to the provider.
        /// </summary>
        private void HandleMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (this.panAnimation != null)
            {
                // Copying the current animated value into the local value before removing the
                // animation keeps the map where the fling was, instead of jumping to the fling's
                // destination.
                if (DependencyPropertyHelper.GetValueSource(this, TargetExtentProperty).IsAnimated)
                {
                    this.SetValue(TargetExtentProperty, this.GetValue(TargetExtentProperty));
                }
                this.BeginAnimation(TargetExtentProperty, null);
                this.panAnimation = null;
            }

            if (this.TargetExtent != null)
            {
                Point screenPosition = e.GetPosition(this);
                Point? location = this.ScreenToLatLon(screenPosition);
                switch (MapViewModel.Instance.VisualPlotterMouseMode)
                {
                    case PlotterMouseMode.Move:
                        // Move mode captures the mouse so HandleMouseMove keeps panning outside
                        // the control, and PanManipulator records movement for the fling on
                        // release.
                        Mouse.Capture(this);
                        Mouse.OverrideCursor = ((FrameworkElement)Application.Current.Resources[StringResources.cfa(997672076)]).Cursor;
                        this.panStartPoint = screenPosition;
                        this.panStartExtent = this.TargetExtent.Clone();
                        this.panManipulator = new PanManipulator(this);
                        break;
                    case PlotterMouseMode.Ruler:
                        Mouse.Capture(this);
                        Mouse.OverrideCursor = Cursors.Cross;
                        // The ruler start is recorded in longitude/latitude, and captured moves
                        // then update the end point.
                        this.rulerStart = this.ScreenToLatLon(screenPosition);
                        this.VisualProvider.VisualLayerRuler.Update(location, null);
                        break;
                    case PlotterMouseMode.Select:
                    case PlotterMouseMode.Draw:
                        Mouse.Capture(this);
                        // Selection uses the item hovered at the last mouse move, before that item
                        // is checked against the click point. A rubber band starts only in Select
                        // mode and only when nothing is left hovered.
                        if (e.ClickCount == 1)
                        {
                            ClearSelectionBox();
                            VisualProvider.VisualSelected((this.hoveredItem?.VisualAsset()), (Keyboard.Modifiers & ModifierKeys.Control) > 0 ? true : false);
                            if (!IsUnderMouse(sender, e, this.hoveredItem))
                            {
                                this.hoveredItem = null;
                            }
                            if (this.hoveredItem == null && MapViewModel.Instance.VisualPlotterMouseMode == PlotterMouseMode.Select)
                            {
                                this.VisualProvider.SelectionBox = null;
                                this.selectionStart = location;
                            }
                        }
                        else if(e.ClickCount == 2)
                        {
                            // The second click only flags a double click; HandleMouseLeftButtonUp
                            // decides between the provider's DoubleClick and FitWindow.
                            this.doubleClickPending = true;
                        }
                        break;
                    case PlotterMouseMode.Zoom:
                        Mouse.Capture(this);
                        // No new zoom box starts while an extent animation is running.
                        if (!this.IsAnimating)
                        {
                            Mouse.OverrideCursor = Cursors.Cross;
                            this.VisualProvider.ZoomBox = null;
                            this.zoomBoxStart = location;
                        }
                        break;
                    case PlotterMouseMode.DropPin:
                        ClearSelectionBox();
                        Point? pinLocation = this.ScreenToLatLon(screenPosition);
                        // A pin is dropped only where the click maps to coordinates that
                        // CoordinatesWithinRange accepts, and they are passed longitude first,
                        // then latitude.
                        if (pinLocation.HasValue && LorroZo.Core.Geo.Geometry.Point.CoordinatesWithinRange(pinLocation.Value.Y, pinLocation.Value.X))
                        {
                            this.VisualProvider.PinDropped(pinLocation.Value.X, pinLocation.Value.Y);
                        }
                        break;
                }
                if (location.HasValue)
                    this.VisualProvider.MouseDown(location.Value.X, location.Value.Y, (this.hoveredItem?.VisualAsset()));
            }
        }

        /// <summary>
        /// Updates the status bar and the provider with the pointer's coordinate. With the mouse
        /// captured, it continues the current gesture in priority order: pan, rubber band, zoom
        /// box, ruler, then item drag. When the mouse is not captured and no animation runs, it hit
        /// tests for hover. Positions that map to no coordinate are ignored.
        /// </summary>
        private void HandleMouseMove(object sender, MouseEventArgs e)
        {
            if (this.TargetExtent != null)
            {
                Point? location = this.ScreenToLatLon(e.GetPosition(this));
                if (!location.HasValue)
                    return;

                MouseTracker.StatusBarStatics.SetMousePosition(new LorroZo.Core.Geo.Geometry.Point(location.Value.Y, location.Value.X));

                this.VisualProvider.MousePosition = location;

                if (this == Mouse.Captured)
                {
                    if (this.panStartPoint.HasValue)
                    {
                        // The offsets are the total drag since the press, applied to the extent
                        // saved at the press. Example: 100 pixels right at 0.1 degrees per pixel
                        // lowers both longitudes by 10 degrees.
                        Double hb = e.GetPosition(this).X - this.panStartPoint.Value.X, vb = e.GetPosition(this).Y - this.panStartPoint.Value.Y;
                        if (this.panStartExtent.MinLatitude + vb * this.latitudePerPixel < -75)
                            vb = (-75 - this.panStartExtent.MinLatitude) / this.latitudePerPixel;
                        else if (this.panStartExtent.MaxLatitude + vb * this.latitudePerPixel > 80)
                            vb = (80 - this.panStartExtent.MaxLatitude) / this.latitudePerPixel;

                        if (this.panStartExtent.MinLongitude - hb * this.longitudePerPixel < -180)
                            hb = (this.panStartExtent.MinLongitude + 180) / this.longitudePerPixel;
                        else if (this.panStartExtent.MaxLongitude - hb * this.longitudePerPixel > 180)
                            hb = (this.panStartExtent.MaxLongitude - 180) / this.longitudePerPixel;

                        this.TargetExtent = new GeographicExtent
                        {
                            MinLongitude = this.panStartExtent.MinLongitude - hb * this.longitudePerPixel,
                            MaxLongitude = this.panStartExtent.MaxLongitude - hb * this.longitudePerPixel,
                            MinLatitude = this.panStartExtent.MinLatitude + vb * this.latitudePerPixel,
                            MaxLatitude = this.panStartExtent.MaxLatitude + vb * this.latitudePerPixel
                        };
                    }
                    else if (this.selectionStart.HasValue)
                    {
                        Mouse.OverrideCursor = Cursors.Cross;
                        if (location.HasValue)
                        {
                            // The rubber band is reported as it grows; HandleMouseLeftButtonUp
                            // sends the final extent with SelectionComplete.
                            this.VisualProvider.SelectionChanged(new GeographicExtent(
                                Math.Min(this.selectionStart.Value.X, location.Value.X),
                                Math.Min(this.selectionStart.Value.Y, location.Value.Y),
                                Math.Max(this.selectionStart.Value.X, location.Value.X),
                                Math.Max(this.selectionStart.Value.Y, location.Value.Y)));
                        }
                    }
                    else if (this.zoomBoxStart.HasValue)
                    {
                        if (location.HasValue)
                        {
                            // The zoom box is rebuilt on each move; on release it is clipped and
                            // animated to.
                            this.VisualProvider.ZoomBox = new GeographicExtent(
                                Math.Min(this.zoomBoxStart.Value.X, location.Value.X),
                                Math.Min(this.zoomBoxStart.Value.Y, location.Value.Y),
                                Math.Max(this.zoomBoxStart.Value.X, location.Value.X),
                                Math.Max(this.zoomBoxStart.Value.Y, location.Value.Y));
                        }
                    }
                    else if (this.rulerStart.HasValue)
                    {
                        this.VisualProvider.VisualLayerRuler.Update(this.rulerStart, this.ScreenToLatLon(e.GetPosition(this)));
                    }
                    else
                    {
                        // The first captured move over a draggable hovered item starts the drag.
                        // Later moves report the offset in degrees from the drag start and return
                        // before MouseMoved is sent.
                        if (this.draggedItem == null && this.hoveredItem != null && hoveredItem.VisualAsset().CanDrag)
                        {
                            this.draggedItem = this.hoveredItem;
                            this.dragStartPosition = location.Value;
                            this.draggedItem.DragStart();
                        }
                        if (this.draggedItem != null)
                        {
                            Point current = location.Value;
                            this.draggedItem.Dragging(new Point(current.X - this.dragStartPosition.X, current.Y - this.dragStartPosition.Y));
                            return;
                        }
                    }
                }
                else if (!this.IsAnimating)
                {
                    // Hover stays as it is while a context menu is open.
                    if (this.ContextMenu != null && this.ContextMenu.IsOpen)
                        return;

                    this.hitItems.Clear();
                    // Only MapItems that accept mouse events are reported, through FilterHitTest
                    // and CollectHitResult.
                    VisualTreeHelper.HitTest(this,
                        filterCallback: this.FilterHitTest,
                        resultCallback: this.CollectHitResult,
                        hitTestParameters: new PointHitTestParameters(e.GetPosition((UIElement)sender)));

                    if (this.hitItems.Count > 0)
                    {
                        foreach (MapItem item in this.hitItems)
                        {
                            // When another item is hit, the previously hovered item has
                            // MouseLeave called on it before the new hit is
                            // checked.
                            if (this.hoveredItem != null && this.hoveredItem != item)
                                this.hoveredItem.MouseLeave();
                            if (item != null && VisualProvider.SelectionManager.IsAssetSelectable(item.VisualAsset()))
                            {
                                // MouseOver returns the asset actually hit, and the hovered item
                                // becomes that asset's component, which may differ from the hit
                                // visual.
                                AssetItem hit = item != null ? item.MouseOver(this.ScreenToLatLon(e.GetPosition(this)).Value) : null;
                                if (hit != null)
                                {
                                    this.hoveredItem = VisualProvider.GetVisualComponentForAsset(hit);
                                    this.UpdateCursor();
                                    VisualProvider?.MouseMoved(e.GetPosition(this), location.Value.X, location.Value.Y, false, (this.hoveredItem?.VisualAsset()));
                                    return;
                                }
                            }
                        }
                    }
                    // Nothing selectable was hit, so the previous hover ends and the cursor
                    // reverts to the one for the mode.
                    this.hoveredItem?.MouseLeave();
                    this.hoveredItem = null;
                    UpdateCursor();
                }
                // Reached by every move that did not return earlier, so the provider hears each
                // pointer position once.
                if (location.HasValue)
                    VisualProvider?.MouseMoved(e.GetPosition(this), location.Value.X, location.Value.Y, false, this.hoveredItem?.VisualAsset());
            }
        }
        /// <summary>
        /// Adds each hit visual cast to MapItem. A hit that is not a MapItem becomes null, which
        /// the hover loop's null check skips for selection.
        /// </summary>
        public HitTestResultBehavior CollectHitResult(HitTestResult target)
        {
            this.hitItems.Add(((target.VisualHit) as MapItem));
            return HitTestResultBehavior.Continue;
        }
        /// <summary>
        /// Filter for the hover hit test in HandleMouseMove.
        /// </summary>
        public HitTestFilterBehavior FilterHitTest(DependencyObject target)
        {
            // ContinueSkipSelf leaves out visuals that are not MapItems, or for which AcceptsMouseEvents() is
            // false, but still tests their children.
            if (target is MapItem && (target as MapItem).AcceptsMouseEvents())
                return HitTestFilterBehavior.Continue;
            return HitTestFilterBehavior.ContinueSkipSelf;
        }
    }
}
