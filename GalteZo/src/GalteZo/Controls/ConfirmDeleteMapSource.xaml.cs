using System.Windows;
using System.Windows.Controls;

namespace GalteZo.Controls
{
    /// <summary>
    /// Asks before a map source is removed; DataContext is a DialogPopupViewModel.
    /// </summary>
    public partial class ConfirmDeleteMapSource : Window
    {
        public ConfirmDeleteMapSource()
        {
            InitializeComponent();
        }
    }
}
