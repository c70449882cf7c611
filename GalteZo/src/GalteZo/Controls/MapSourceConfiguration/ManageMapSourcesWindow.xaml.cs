/*
 * Code-behind for the window that manages map sources; it only builds its XAML-declared content
 * through InitializeComponent.
 */
using System.Windows;
using GalteZo.ViewModels;

namespace GalteZo.Controls.MapSourceConfiguration
{
    /// <summary>
    /// Interaction logic for ManageMapSourcesWindow.xaml
    /// </summary>
    public partial class ManageMapSourcesWindow : Window
    {
        public ManageMapSourcesWindow()
        {
            InitializeComponent();
        }
    }
}
