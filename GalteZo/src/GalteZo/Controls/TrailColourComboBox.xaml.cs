using System.Windows;
using System.Windows.Controls;

namespace GalteZo.Controls
{
    /// <summary>
    /// Trail colour picker; DataContext is a TrailColourSelectorViewModel.
    /// </summary>
    public partial class TrailColourComboBox : UserControl
    {
        public TrailColourComboBox()
        {
            InitializeComponent();
        }
    }
}
