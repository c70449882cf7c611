/*
 * Code-behind for a user control whose layout is defined in XAML.
 */
using System.Windows.Controls;

#nullable disable
namespace Views;

public sealed partial class PlaceholderView : UserControl
{
    public PlaceholderView()
    {
        InitializeComponent();
    }
}
