/*
 * Code-behind for a user control whose constructor only loads its XAML content.
 */
using System.Windows; 
using System.Windows.Controls; 

namespace GalteZo.Controls
{
    public partial class MouseModeControlPanel : UserControl
    {
        public MouseModeControlPanel()
        {
            InitializeComponent();
        }
    }
}
