using System.Windows;
using System.Windows.Controls;

namespace GalteZo.Controls
{
    /// <summary>
    /// Adds or edits a user map source; DataContext is an AddHTTPMapSourceViewModel or an AddWMTSMapSourceViewModel.
    /// </summary>
    public partial class AddMapSource : Window
    {
        public AddMapSource()
        {
            InitializeComponent();
        }
    }
}
