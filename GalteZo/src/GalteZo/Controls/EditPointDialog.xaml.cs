/*
 * Code-behind for a WPF window whose constructor does nothing beyond building it from XAML through
 * InitializeComponent.
 */
using DevComponents.WPF.Controls;
using System.Windows;
using System.Windows.Controls;

namespace GalteZo.Controls
{
    /// <summary>
    /// Interaction logic for EditPointDialog.xaml
    /// </summary>
    public partial class EditPointDialog : Window
    {
        public EditPointDialog()
        {
            InitializeComponent();
        }
    }
}
