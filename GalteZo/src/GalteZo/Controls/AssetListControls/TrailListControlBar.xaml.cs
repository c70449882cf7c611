using System.Windows.Controls;

namespace GalteZo.Controls.AssetListControls
{
    /// <summary>
    /// Edit bar for the selected trails; DataContext is the TrailCollectionViewModel.
    /// </summary>
    public partial class TrailListControlBar : UserControl
    {
        public TrailListControlBar()
        {
            InitializeComponent();
        }
    }
}
