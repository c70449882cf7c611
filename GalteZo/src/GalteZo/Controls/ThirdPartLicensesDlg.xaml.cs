using System.Windows;

namespace GalteZo.Controls
{
    /// <summary>
    /// Lists the outside libraries the program uses; needs no DataContext.
    /// </summary>
    public partial class ThirdPartLicensesDlg : Window
    {
        public ThirdPartLicensesDlg()
        {
            InitializeComponent();
        }
    }
}
