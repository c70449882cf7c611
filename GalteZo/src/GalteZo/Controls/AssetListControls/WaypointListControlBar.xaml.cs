using System.Windows.Controls;

namespace GalteZo.Controls.AssetListControls
{
    /// <summary>
    /// Edit bar for the selected waypoints; DataContext is the WaypointCollectionViewModel.
    /// </summary>
    public partial class WaypointListControlBar : UserControl
    {
        public WaypointListControlBar()
        {
            InitializeComponent();
        }
    }
}
