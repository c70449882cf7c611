/*
 * Code-behind for a user control whose constructor only loads its XAML-defined layout via
 * InitializeComponent.
 */
using System.Windows.Controls;

namespace GalteZo.Controls
{
    /// <summary>
    /// Interaction logic for EditingRouteMenuBarControl.xaml
    /// </summary>
    public partial class EditingRouteMenuBarControl : UserControl
    {
        public EditingRouteMenuBarControl()
        {
            InitializeComponent();
        }
    }
}
