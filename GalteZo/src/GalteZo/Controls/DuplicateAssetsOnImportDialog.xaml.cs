/*
 * Code-behind of a window whose constructor only loads the layout defined in its XAML.
 */
using System.Windows;

namespace GalteZo.Controls
{
    /// <summary>
    /// Interaction logic for DuplicateAssetsOnImportDialog.xaml
    /// </summary>
    public partial class DuplicateAssetsOnImportDialog : Window
    {
        public DuplicateAssetsOnImportDialog()
        {
            InitializeComponent();
        }
    }
}
