using System;
using System.Windows;
using System.Windows.Controls;

namespace GalteZo.SonarViewer
{
    /// <summary>
    /// One channel of the sonar grid: the sonar visual (down view, or the rotated side view for
    /// side imaging), its depth range slider panel and the image settings, all bound to the
    /// channel view model given as DataContext.
    /// </summary>
    public partial class SonarViewerChannelDisplay : UserControl
    {
        public SonarViewerChannelDisplay()
        {
            InitializeComponent();
            noise_reduction_passes.ItemsSource = Enum.GetValues(typeof(eNoiseReduction));
        }

        public SonarViewerVisual Visual { get; private set; }

        private void UserControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            visual_host.Child = null;
            control_panel_host.Content = null;
            Visual = null;
            var view_model = e.NewValue as SonarViewerChannelDisplayViewModel;
            if (view_model == null)
                return;

            bool side_view = view_model is SISonarViewerVisualViewModel;
            Visual = side_view ? (SonarViewerVisual)new VerticalSonarViewerVisual() : new NormalDownSonarViewerVisual();
            Visual.Focusable = true;
            // The visual takes its view model from the inherited DataContext once it is in the tree.
            visual_host.Child = Visual;
            control_panel_host.Content = side_view ? (UIElement)new SonarVisualSSControlPanel() : new SonarVisualControlPanel();
            ag_panel.Visibility = side_view ? Visibility.Visible : Visibility.Collapsed;
        }
    }
}
