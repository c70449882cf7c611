using DevComponents.WPF.Controls;

namespace Views
{
	/// <summary>
	/// Interaction logic for ChromelessDialog.xaml
	/// </summary>
	public sealed partial class ChromelessDialog : ChromelessWindow
	{
		public ChromelessDialog()
		{
			// InitializeComponent applies the XAML; behaviour otherwise comes from
			// ChromelessWindow.
			InitializeComponent();
		}
	}
}
