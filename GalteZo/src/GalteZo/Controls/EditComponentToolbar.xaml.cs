using System.Windows.Controls;

namespace GalteZo.Controls
{
    /// <summary>
    /// Interaction logic for EditComponentToolbar.xaml
    /// </summary>
    public partial class EditComponentToolbar : UserControl
    {
        public EditComponentToolbar()
        {
            // Loads the toolbar's XAML. Its buttons and bindings are all declared there.
            InitializeComponent();
        }
    }
}
