using System.Windows.Controls;

namespace Views
{
	/// <summary>
	/// Interaction logic for LoadableControl.xaml
	/// </summary>
	public sealed partial class LoadableControl : UserControl
	{
		/// <summary>
		/// InitializeComponent loads the XAML, which declares no content for this control.
		/// </summary>
		public LoadableControl()
		{
			InitializeComponent();
		}
	}
}
