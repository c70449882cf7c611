/*
 * WPF window code-behind whose constructor only loads its XAML-defined content.
 */
using System.Windows;
using System.Windows.Interop;

namespace Views
{
    public sealed partial class MainWindow3 : Window
    {
        public MainWindow3()
        {
            InitializeComponent();
        }
    }
}
