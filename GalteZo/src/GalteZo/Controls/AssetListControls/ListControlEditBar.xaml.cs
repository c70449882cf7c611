/*
 * Code-behind for an edit-bar user control; its only work is building the visual tree declared in
 * its XAML through InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;
using GalteZo.ViewModels;

namespace GalteZo.Controls.AssetListControls
{
    /// <summary>
    /// Interaction logic for ListControlEditBar.xaml
    /// </summary>
    public partial class ListControlEditBar : UserControl
    {
        
        public ListControlEditBar()
        {
            InitializeComponent();
        }
    }
}
