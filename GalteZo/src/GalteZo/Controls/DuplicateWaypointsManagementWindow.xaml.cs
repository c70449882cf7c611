/*
 * Code-behind for a WPF window whose constructor only builds it from XAML markup via
 * InitializeComponent.
 */
using System.Windows;

namespace GalteZo.Controls
{
    /// <summary>
    /// Interaction logic for DuplicateWaypointsManagementWindow.xaml
    /// </summary>
    public partial class DuplicateWaypointsManagementWindow : Window
    {
        public DuplicateWaypointsManagementWindow()
        {
            InitializeComponent();
        }
    }
}
