/*
 * Code-behind for the route list's bar control; it only builds the visual tree declared in its
 * XAML through InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;
using GalteZo.ViewModels;

namespace GalteZo.Controls.AssetListControls
{
    /// <summary>
    /// Interaction logic for RouteListControlBar.xaml
    /// </summary>
    public partial class RouteListControlBar : UserControl
    {
       
        public RouteListControlBar()
        {
            InitializeComponent();
        }
    }
}
