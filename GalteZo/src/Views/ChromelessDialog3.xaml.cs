/*
 * Code-behind for a chromeless dialog window whose content is defined in XAML.
 */
using DevComponents.WPF.Controls;

#nullable disable
namespace Views;

public sealed partial class ChromelessDialog3 : ChromelessWindow
{
    public ChromelessDialog3()
    {
        InitializeComponent();
    }
}
