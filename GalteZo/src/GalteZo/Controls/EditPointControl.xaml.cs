/*
 * Code-behind for a WPF user control whose constructor only loads its XAML content through
 * InitializeComponent and adds nothing else.
 */
using DevComponents.WPF.Controls;
using LorroZo.Core;
using System.Windows;
using System.Windows.Controls;


namespace GalteZo.Controls
{
    /// <summary>
    /// Interaction logic for EditPointControl.xaml
    /// </summary>
    public partial class EditPointControl : UserControl
    {
        public EditPointControl()
        {
            InitializeComponent();
        }
    }
}
