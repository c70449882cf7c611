/*
 * Code-behind for a user control that only builds its XAML layout.
 */
using System.Windows.Controls;

namespace Views
{
    public sealed partial class HeaderPanel : UserControl
    {
        public HeaderPanel()
        {
            InitializeComponent();
        }
    }
}
