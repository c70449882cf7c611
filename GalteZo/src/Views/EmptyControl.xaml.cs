using System.Windows.Controls;

namespace Views
{
	/// <summary>
	/// Interaction logic for EmptyControl.xaml
	/// </summary>
	public sealed partial class EmptyControl : UserControl
	{
		public EmptyControl()
		{
			// InitializeComponent loads the XAML, which declares no content for this control.
			InitializeComponent();
		}
	}
}
