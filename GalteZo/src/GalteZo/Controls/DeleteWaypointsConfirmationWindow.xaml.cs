/*
 * Code-behind for a chromeless dialog window; its constructor only builds the window from its XAML
 * markup via InitializeComponent.
 */
using DevComponents.WPF.Controls;

namespace GalteZo.Controls
{
    /// <summary>
    /// Interaction logic for DeleteWaypointsConfirmationWindow.xaml
    /// </summary>
    public partial class DeleteWaypointsConfirmationWindow : ChromelessWindow
    {
        public DeleteWaypointsConfirmationWindow()
        {
            InitializeComponent();
        }
    }
}
