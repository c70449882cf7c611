using System.Windows.Controls;

namespace GalteZo.Controls.ToolTips
{
    /// <summary>
    /// Map hover tip of a route; DataContext is its RouteViewModel.
    /// </summary>
    public partial class RouteToolTip : UserControl
    {
        public RouteToolTip()
        {
            InitializeComponent();
        }
    }
}
