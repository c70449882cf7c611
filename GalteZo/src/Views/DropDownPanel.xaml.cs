using System.Windows.Controls;

namespace Views
{
	/// <summary>
	/// Interaction logic for DropDownPanel.xaml
	/// </summary>
	public sealed partial class DropDownPanel : UserControl
	{
		public DropDownPanel()
		{
			// InitializeComponent creates dropDownToggle and dropDownPopup from the XAML.
			InitializeComponent();
		}
	}
}
