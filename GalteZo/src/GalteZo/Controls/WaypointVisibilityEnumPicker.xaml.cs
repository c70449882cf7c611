using System.Windows;
using System.Windows.Controls;

namespace GalteZo.Controls
{
    /// <summary>
    /// Display-status picker for the waypoint context menu; DataContext is a WaypointToolbarEditControlViewModel.
    /// </summary>
    public partial class WaypointVisibilityEnumPicker : UserControl
    {
        public WaypointVisibilityEnumPicker()
        {
            InitializeComponent();
        }
    }
}
