/*
 * Code-behind for the control that manages map sources; the only step it takes is
 * InitializeComponent, which builds the visual tree declared in its XAML.
 */
using System.Windows;
using System.Windows.Controls;
using DevComponents.WpfDock;
using GalteZo.ViewModels;

namespace GalteZo.Controls.MapSourceConfiguration
{
    /// <summary>
    /// Interaction logic for ManageMapSourcesControl.xaml
    /// </summary>
    public partial class ManageMapSourcesControl : UserControl
    {


        public ManageMapSourcesControl()
        {
            InitializeComponent();
        }
    }
}
