/*
 * Code-behind for a window that only loads its XAML content.
 */
using System.Windows;
using GalteZo.ViewModels;

namespace GalteZo.Controls
{
	public partial class LicenseActivationWindow : Window
	{
		public LicenseActivationWindow()
		{
			InitializeComponent();
		}
	}
}
