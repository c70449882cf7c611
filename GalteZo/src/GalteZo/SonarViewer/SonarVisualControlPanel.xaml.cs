/*
 * Keeps the depth range slider and the current channel display view model in step both ways.
 * Slider drags write the view model's upper and lower range limits. View model change
 * notifications arrive through a weak listener and move the slider's selection back. Each side
 * compares values before writing, so a change is not echoed back and forth. When the data context
 * becomes a new channel view model, the old subscription is dropped and the slider's bounds and
 * selection are reloaded from the new one.
 */
using AC.AvalonControlsLibrary.Controls;
using LorroZo.Core;
using GalteZo.Controls;
using GalteZo.WeakEventListeners;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace GalteZo.SonarViewer
{
    public partial class SonarVisualControlPanel : UserControl
    {
        private readonly PanelCloser _panel_closer;
        private SonarViewerChannelDisplayViewModel _sonarViewerChannelDisplayViewModel;
        private readonly WeakEventListener<PropertyChangedEventArgs> _viewModelPropertyListener;

		public SonarVisualControlPanel()
		{
			this.InitializeComponent();
            _panel_closer = new PanelCloser(this.border, this.control_panel_slider, DevComponents.WPF.Controls.SlidingContentControlState.Expanded);
            this.DepthRangeSlider.RangeSelectionChanged += RangeSliderRangeSelectionChanged;
            this.DataContextChanged += This_DataContextChanged;
            // The weak listener lets the view model's PropertyChanged event reach this panel
            // without the subscription keeping the panel alive.
            _viewModelPropertyListener = new WeakEventListener<PropertyChangedEventArgs>(on_segment_changed);
        }

        private void This_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // A data context of any other type, including null, leaves the previous view model and
            // its subscription in place.
            if (e.NewValue is SonarViewerChannelDisplayViewModel)
            {
                if (_sonarViewerChannelDisplayViewModel != null)
                {
                    // An empty property name registers for every property, so it must be removed
                    // the same way before switching to a new view model.
                    PropertyChangedEventManager.RemoveListener(_sonarViewerChannelDisplayViewModel, _viewModelPropertyListener, string.Empty);
                }
                _sonarViewerChannelDisplayViewModel = e.NewValue as SonarViewerChannelDisplayViewModel;
                DepthRangeSlider.RangeStart = _sonarViewerChannelDisplayViewModel.RangeSliderMinUpperLimit;
                DepthRangeSlider.RangeStop = _sonarViewerChannelDisplayViewModel.RangeSliderMaxLowerLimit;
                DepthRangeSlider.SetSelectedRange(_sonarViewerChannelDisplayViewModel.RangeSliderUpperLimit, _sonarViewerChannelDisplayViewModel.RangeSliderLowerLimit);
                PropertyChangedEventManager.AddListener(_sonarViewerChannelDisplayViewModel, _viewModelPropertyListener, string.Empty);
            }
        }

        private void RangeSliderRangeSelectionChanged(object sender, RangeSelectionChangedEventArgs e)
        {
            if (_sonarViewerChannelDisplayViewModel != null)
            {
                // Writing only on a real difference avoids setter calls that would raise
                // notifications and run on_segment_changed again.
                if (_sonarViewerChannelDisplayViewModel.RangeSliderUpperLimit != e.NewRangeStart)
                {
                    _sonarViewerChannelDisplayViewModel.RangeSliderUpperLimit = e.NewRangeStart;
                }
                if (_sonarViewerChannelDisplayViewModel.RangeSliderLowerLimit != e.NewRangeStop)
                { _sonarViewerChannelDisplayViewModel.RangeSliderLowerLimit = e.NewRangeStop; }
            }
        }

        private void on_segment_changed(object sender, PropertyChangedEventArgs args)
        {
            // Reacts only to the names SliderUpperLimit and SliderLowerLimit, and only when the
            // view model's value differs from the slider's current selection. The && checks bind
            // before the ||.
            if (args.PropertyName == "SliderUpperLimit" && _sonarViewerChannelDisplayViewModel.RangeSliderUpperLimit != DepthRangeSlider.RangeStartSelected
                || args.PropertyName == "SliderLowerLimit" && _sonarViewerChannelDisplayViewModel.RangeSliderLowerLimit != DepthRangeSlider.RangeStopSelected)
            {
                DepthRangeSlider.SetSelectedRange(_sonarViewerChannelDisplayViewModel.RangeSliderUpperLimit, _sonarViewerChannelDisplayViewModel.RangeSliderLowerLimit);
            }
        }
	}
}
