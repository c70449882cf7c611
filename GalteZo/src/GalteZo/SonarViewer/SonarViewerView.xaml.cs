using System.Windows;
using System.Windows.Controls;

namespace GalteZo.SonarViewer
{
    /// <summary>
    /// The sonar viewer: playback bar, channel thumbnails and the channel grid, laid out in rows
    /// (two channels side by side per row) or in columns. The grid in use gets the channel list;
    /// the other one is dropped so each channel has a single display.
    /// </summary>
    public partial class SonarViewerView : UserControl
    {
        public SonarViewerView()
        {
            InitializeComponent();
            DataContextChanged += (s, e) => show_grid();
        }

        private void columns_toggle_changed(object sender, RoutedEventArgs e)
        {
            show_grid();
        }

        private void show_grid()
        {
            if (grid_host.Content is FrameworkElement old_grid)
                old_grid.DataContext = null;
            var view_model = DataContext as SonarViewerViewModel;
            if (view_model == null)
            {
                grid_host.Content = null;
                return;
            }
            FrameworkElement grid = columns_toggle.IsChecked == true ? (FrameworkElement)new SonarViewerChannelGrid() : new SonarViewerChannelGridRows();
            grid_host.Content = grid;
            grid.DataContext = view_model.SonarChannelList;
            view_model.SetChannelGrid(snapshot_area);
        }
    }
}
