using System.Windows;

namespace GalteZo.Controls
{
    /// <summary>
    /// Shown at start while the licence is not activated; DataContext is a TrialWindowViewModel.
    /// </summary>
    public partial class TrialWindow : Window
    {
        public TrialWindow()
        {
            InitializeComponent();
        }
    }
}
