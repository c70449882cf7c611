using System.Windows.Controls;

#nullable disable
namespace Views;

public sealed partial class ToolbarView : UserControl
{
    /// <summary>
    /// Toolbar holding only an empty grid, with no logic here.
    /// </summary>
    public ToolbarView()
    {
        InitializeComponent();
    }
}
