using DevComponents.WPF.Controls;

namespace GalteZo.Controls
{
    /// <summary>
    /// Interaction logic for ErrorWindow.xaml
    /// </summary>
    public partial class ErrorWindow : ChromelessWindow
    {
        public ErrorWindow()
        {
            // Loads the XAML into a DevComponents ChromelessWindow base.
            InitializeComponent();
        }
    }
}
