using System.Windows;
using System.Windows.Controls;

namespace GalteZo.Controls
{
    /// <summary>
    /// Symbol and colour picker for the waypoint context menu; DataContext is a WaypointSymbolSelectorViewModel.
    /// </summary>
    public partial class ContextMenuWaypointSymbolSelector : UserControl
    {
        public ContextMenuWaypointSymbolSelector()
        {
            InitializeComponent();
        }
    }
}
