using System.Windows;

namespace GalteZo.Controls
{
    /// <summary>
    /// Warns about unsaved changes; DataContext is a ConfirmApplicationCloseViewModel
    /// (proceed = OK, save first = SaveWaypoints, Cancel).
    /// </summary>
    public partial class CloseApplicationWarningWindow : Window
    {
        public CloseApplicationWarningWindow()
        {
            InitializeComponent();
        }
    }
}
