/*
 * Code-behind for a chromeless window; the constructor only loads the XAML-defined content.
 */
using System.Windows;
using System.Windows.Interop;
using DevComponents.WPF.Controls;

namespace GalteZo.Controls
{
	public partial class LanguageChangeInfoWindow : ChromelessWindow
	{
		public LanguageChangeInfoWindow()
		{
			InitializeComponent();
		}
	}
}
