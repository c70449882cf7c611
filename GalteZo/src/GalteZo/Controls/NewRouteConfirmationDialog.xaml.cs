/*
 * Code-behind for a dialog window that only loads its XAML.
 */
using System.Windows;


namespace GalteZo.Controls
{
    public partial class NewRouteConfirmationDialog : Window
    {
        public NewRouteConfirmationDialog()
        {
            InitializeComponent();
        }
    }
}
