/*
 * Code-behind for a window that only loads its XAML content.
 */
using System.Windows;

namespace Views
{
    public sealed partial class AboutWindow : Window
    {
        public AboutWindow()
        {
            InitializeComponent();
        }
    }
}
