/*
 * Code-behind for a window that only loads its XAML content.
 */
using System.Windows; 

namespace GalteZo.Controls
{
	public partial class NavigationWarningWindow : Window
	{
		public NavigationWarningWindow()
		{
			InitializeComponent();
		}
	}
}
