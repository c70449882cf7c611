/*
 * Code-behind for a user control that only loads its XAML layout.
 */
using System.Windows.Controls;

namespace Views
{
    public sealed partial class FooterPanel : UserControl
    {
        public FooterPanel()
        {
            InitializeComponent();
        }
    }
}
