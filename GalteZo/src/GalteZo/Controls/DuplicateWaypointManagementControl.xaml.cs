/*
 * Code-behind for a WPF user control whose constructor only loads its XAML-defined content through
 * InitializeComponent and adds no logic.
 */
using DevComponents.WPF.Controls;
using System.Windows.Controls;

namespace GalteZo.Controls
{
    /// <summary>
    /// Interaction logic for DuplicateWaypointManagementControl.xaml
    /// </summary>
    public partial class DuplicateWaypointManagementControl : UserControl
    {
        public DuplicateWaypointManagementControl()
        {
            InitializeComponent();
        }
    }
}
