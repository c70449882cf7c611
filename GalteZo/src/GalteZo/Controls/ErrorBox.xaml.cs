using System.Windows;
using System.Windows.Controls;

namespace GalteZo.Controls
{
    /// <summary>
    /// Interaction logic for ErrorBox.xaml
    /// </summary>
    public partial class ErrorBox : Window
    {
        public ErrorBox()
        {
            // Loads the XAML layout. The window has no code-behind logic.
            InitializeComponent();
        }
    }
}
