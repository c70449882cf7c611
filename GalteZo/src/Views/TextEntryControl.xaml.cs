using System.Windows.Controls;

namespace Views
{
	/// <summary>
	/// Interaction logic for TextEntryControl.xaml
	/// </summary>
	public sealed partial class TextEntryControl : UserControl
	{
		public TextEntryControl()
		{
			// InitializeComponent creates entryTextBox, the only control this one hosts.
			InitializeComponent();
		}
	}
}
