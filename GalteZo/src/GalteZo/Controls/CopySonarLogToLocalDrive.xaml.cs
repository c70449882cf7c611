using System.Windows;
using System.Windows.Controls;

namespace GalteZo.Controls
{
    /// <summary>
    /// Offers to copy a sonar log from a removable drive to a local folder; DataContext is a CopySonarLogFileToLocalDriveViewModel.
    /// </summary>
    public partial class CopySonarLogToLocalDrive : Window
    {
        public CopySonarLogToLocalDrive()
        {
            InitializeComponent();
        }
    }
}
