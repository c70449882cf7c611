using System.Windows.Controls;

namespace GalteZo.Controls.ToolTips
{
    /// <summary>
    /// Map hover tip of a waypoint; DataContext is its WaypointViewModel.
    /// </summary>
    public partial class WaypointToolTip : UserControl
    {
        public WaypointToolTip()
        {
            InitializeComponent();
        }
    }
}
