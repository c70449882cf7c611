/*
 * Code-behind for a WPF window whose constructor only builds it from its XAML markup through
 * InitializeComponent.
 */
using DevComponents.WPF.Controls;
using System.Windows;

namespace GalteZo.Controls
{
    /// <summary>
    /// Interaction logic for CsvImportOptionsWindow.xaml
    /// </summary>
    public partial class CsvImportOptionsWindow : Window
    {
        public CsvImportOptionsWindow()
        {
            InitializeComponent();
        }
    }
}
