/*
 * Keeps the depth range slider and the channel display view model in step in both directions. When
 * the DataContext becomes a view model, the panel moves its weak property listener from the old
 * view model to the new one. It then loads the slider's bounds and selection from the new view
 * model. Slider changes are written to the view model, and view model notifications are written
 * back to the slider. Each side is written only when the values differ, so an update does not
 * bounce back and forth.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using GalteZo.Controls;
using GalteZo.WeakEventListeners;
using DevComponents.WPF.Controls;
using AC.AvalonControlsLibrary.Controls;

namespace GalteZo.SonarViewer
{
    /// <summary>
    /// Interaction logic for SonarVisualSSControlPanel.xaml
    /// </summary>
    public partial class SonarVisualSSControlPanel : UserControl
    {
        private PanelCloser _panel_closer;
        private SonarViewerChannelDisplayViewModel _sonarViewerChannelDisplayViewModel;
        /// <summary>
        /// Kept in a field because the weak event manager holds the listener only weakly; without
        /// this reference the listener could be collected and notifications would stop.
        /// </summary>
        private readonly WeakEventListener<PropertyChangedEventArgs> _viewModelPropertyListener;

        public SonarVisualSSControlPanel()
        {
            InitializeComponent();
            _panel_closer = new PanelCloser(border, control_panel_slider, SlidingContentControlState.Right);
            DepthRangeSlider.RangeSelectionChanged += RangeSliderRangeSelectionChanged;
            DataContextChanged += This_DataContextChanged;
            _viewModelPropertyListener = new WeakEventListener<PropertyChangedEventArgs>(on_segment_changed);
        }

		private void This_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
            // Any other DataContext leaves the previous view model and its listener in place.
            if (e.NewValue is SonarViewerChannelDisplayViewModel)
			{
				if (_sonarViewerChannelDisplayViewModel != null)
				{
					PropertyChangedEventManager.RemoveListener(_sonarViewerChannelDisplayViewModel, _viewModelPropertyListener, string.Empty);
				}
				_sonarViewerChannelDisplayViewModel = e.NewValue as SonarViewerChannelDisplayViewModel;
                // Bounds are set before the selection so the selected range is applied against the
                // new limits.
                DepthRangeSlider.RangeStart = _sonarViewerChannelDisplayViewModel.RangeSliderMinUpperLimit;
                DepthRangeSlider.RangeStop = _sonarViewerChannelDisplayViewModel.RangeSliderMaxLowerLimit;
                DepthRangeSlider.SetSelectedRange(_sonarViewerChannelDisplayViewModel.RangeSliderUpperLimit, _sonarViewerChannelDisplayViewModel.RangeSliderLowerLimit);
                // An empty property name subscribes to every property change of the view model.
                PropertyChangedEventManager.AddListener(_sonarViewerChannelDisplayViewModel, _viewModelPropertyListener, string.Empty);
            }
        }

        private void RangeSliderRangeSelectionChanged(object sender, RangeSelectionChangedEventArgs e)
		{
            if (_sonarViewerChannelDisplayViewModel != null)
            {
                if (_sonarViewerChannelDisplayViewModel.RangeSliderUpperLimit != e.NewRangeStart)
                {
                    _sonarViewerChannelDisplayViewModel.RangeSliderUpperLimit = e.NewRangeStart;
                }
                if (_sonarViewerChannelDisplayViewModel.RangeSliderLowerLimit != e.NewRangeStop)
                {
                    _sonarViewerChannelDisplayViewModel.RangeSliderLowerLimit = e.NewRangeStop;
                }
            }
        }

		private void on_segment_changed(object sender, PropertyChangedEventArgs args)
		{
            // Reacts only to the notifications named SliderUpperLimit and SliderLowerLimit, and
            // only if the slider's selection no longer matches. This keeps the slider's own writes
            // to the view model from being pushed back to it.
            if ((args.PropertyName == "SliderUpperLimit" && _sonarViewerChannelDisplayViewModel.RangeSliderUpperLimit != DepthRangeSlider.RangeStartSelected) ||
                args.PropertyName == "SliderLowerLimit" && _sonarViewerChannelDisplayViewModel.RangeSliderLowerLimit != DepthRangeSlider.RangeStopSelected)
            {
                DepthRangeSlider.SetSelectedRange(_sonarViewerChannelDisplayViewModel.RangeSliderUpperLimit, _sonarViewerChannelDisplayViewModel.RangeSliderLowerLimit);
            }
        }
    }
}
