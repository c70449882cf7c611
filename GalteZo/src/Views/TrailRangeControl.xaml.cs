/*
 * Ties a range slider to a RouteFromTrailViewModel so the user picks which stretch of trail points
 * the route covers. Setting such a data context resets the slider bounds to the whole trail,
 * copies the route's start and stop into the selection and listens weakly for its property
 * changes. Slider moves push the new range into the view model; start or stop changes from the
 * view model move the slider only when they differ from its current selection.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using GalteZo.ViewModels;
using GalteZo.WeakEventListeners;

namespace Views
{
    public sealed partial class TrailRangeControl : System.Windows.Controls.UserControl
    {
        private readonly WeakEventListener<PropertyChangedEventArgs> propertyChangedHandler;
        private RouteFromTrailViewModel? trailRoute;
        public TrailRangeControl()
        {
            InitializeComponent();
            propertyChangedHandler = new WeakEventListener<PropertyChangedEventArgs>(OnTrailRoutePropertyChanged);
            RangeSlider.RangeSelectionChanged += OnRangeSelectionChanged;
            DataContextChanged += OnDataContextChanged;
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue is RouteFromTrailViewModel)
            {
                // Detaches from the previous route before switching, so it no longer drives this
                // slider.
                if (trailRoute != null) PropertyChangedEventManager.RemoveListener(trailRoute, propertyChangedHandler, string.Empty);
                trailRoute = e.NewValue as RouteFromTrailViewModel;
                // The slider bounds are set to the whole trail, and the selection to the route's
                // current start and stop.
                RangeSlider.RangeStart = 0;
                RangeSlider.RangeStop = trailRoute!.MaxTrailPointIndex;
                RangeSlider.SetSelectedRange(trailRoute.StartTrailPoint, trailRoute.StopTrailPoint);
                PropertyChangedEventManager.AddListener((INotifyPropertyChanged)trailRoute, propertyChangedHandler, string.Empty);
            }
        }

        private void OnRangeSelectionChanged(object sender, AC.AvalonControlsLibrary.Controls.RangeSelectionChangedEventArgs e)
        {
            // Slider values are doubles and are truncated to whole trail point indexes, so 12.7
            // becomes 12.
            if (trailRoute != null) trailRoute.UpdateTrailRange((int)e.NewRangeStart, (int)e.NewRangeStop);
        }

        private void OnTrailRoutePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if ((e.PropertyName == nameof(trailRoute.StartTrailPoint) && trailRoute.StartTrailPoint != RangeSlider.RangeStartSelected) ||
                (e.PropertyName == nameof(trailRoute.StopTrailPoint) && trailRoute.StopTrailPoint != RangeSlider.RangeStopSelected))
            {
                RangeSlider.SetSelectedRange(trailRoute.StartTrailPoint, trailRoute.StopTrailPoint);
            }
        }

        private void OnRangeSliderDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Only a double-click on a slider thumb resets the route to the full trail, from 0 to
            // MaxTrailPointIndex.
            if (e.Device.Target.GetType() == typeof(System.Windows.Controls.Primitives.Thumb))
                trailRoute?.UpdateTrailRange(0, trailRoute.MaxTrailPointIndex);
        }
    }
}
