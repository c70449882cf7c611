using System.Windows.Controls;

namespace GalteZo.Controls
{
    /// <summary>
    /// Interaction logic for Export.xaml
    /// </summary>
    public partial class Export : UserControl
    {
        public Export()
        {
            // Loads the export panel's XAML. Its behaviour is declared in markup.
            InitializeComponent();
        }
    }
}
