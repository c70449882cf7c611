using System.Windows;
using System.Windows.Controls;

namespace GalteZo.Controls
{
    /// <summary>
    /// Edits the selected trails; DataContext is a TrailEditDialogViewModel.
    /// </summary>
    public partial class TrailEditDlg : Window
    {
        public TrailEditDlg()
        {
            InitializeComponent();
        }
    }
}
