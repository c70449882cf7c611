using System.Windows.Controls;

namespace Views
{
	/// <summary>
	/// Interaction logic for ResourceBoundControl.xaml
	/// </summary>
	public sealed partial class ResourceBoundControl : UserControl
	{
		public ResourceBoundControl()
		{
			// InitializeComponent creates the hosted SlidingPanelView named hostedView from the
			// XAML.
			InitializeComponent();
		}
	}
}
