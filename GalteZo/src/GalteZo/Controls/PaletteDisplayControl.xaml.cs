/*
 * Code-behind for a user control whose constructor only loads its XAML-defined content.
 */
using System.Windows;
using System.Windows.Controls;
using GalteZo.ViewModels;

namespace GalteZo.Controls
{
    public partial class PaletteDisplayControl : UserControl
    {
        public PaletteDisplayControl()
        {
            InitializeComponent();
        }
    }
}
