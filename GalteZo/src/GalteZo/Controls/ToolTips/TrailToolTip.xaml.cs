using System.Windows.Controls;

namespace GalteZo.Controls.ToolTips
{
    /// <summary>
    /// Map hover tip of a trail; DataContext is its TrailViewModel.
    /// </summary>
    public partial class TrailToolTip : UserControl
    {
        public TrailToolTip()
        {
            InitializeComponent();
        }
    }
}
