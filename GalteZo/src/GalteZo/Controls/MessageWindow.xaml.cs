/*
 * Code-behind for a window that only loads its XAML content.
 */
using System.Windows; 

namespace GalteZo.Controls
{
	public partial class MessageWindow : Window
	{
		public MessageWindow()
		{
			InitializeComponent();
		}
	}
}
