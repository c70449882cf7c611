using System.Windows;
using System.Windows.Controls;

namespace GalteZo.Controls
{
    /// <summary>
    /// Adds a WMTS server by name and capabilities URL; DataContext is an AddWMTSServerViewModel.
    /// </summary>
    public partial class AddWMTSServerWindow : Window
    {
        public AddWMTSServerWindow()
        {
            InitializeComponent();
        }
    }
}
