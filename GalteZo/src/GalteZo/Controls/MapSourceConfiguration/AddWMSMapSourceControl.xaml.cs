/*
 * Code-behind for the control that adds a WMS map source; it only builds the visual tree declared
 * in XAML through InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;

namespace GalteZo.Controls.MapSourceConfiguration
{
    /// <summary>
    /// Interaction logic for AddWMSMapSourceControl.xaml
    /// </summary>
    public partial class AddWMSMapSourceControl : UserControl
    {

        public AddWMSMapSourceControl()
        {
            InitializeComponent();
        }
    }
}
