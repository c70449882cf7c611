/*
 * Code-behind for a user control whose constructor only loads its XAML-defined content and nothing
 * else.
 */
using System.Windows; 
using System.Windows.Controls; 
using System.Windows.Controls.Primitives; 
using Microsoft.Win32;


namespace GalteZo.Controls
{
    public partial class LicenseManagement : UserControl
    {
        public LicenseManagement()
        {
            InitializeComponent();
        }
    }
}
