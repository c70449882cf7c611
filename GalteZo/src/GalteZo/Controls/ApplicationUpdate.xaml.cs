using System.Windows;
using System.Windows.Controls;

namespace GalteZo.Controls
{
    /// <summary>
    /// Tells that an update is available; DataContext is a DialogPopupViewModel (OK = update).
    /// </summary>
    public partial class ApplicationUpdate : Window
    {
        public ApplicationUpdate()
        {
            InitializeComponent();
        }
    }
}
