/*
 * Code-behind for a window whose layout is defined in XAML.
 */
using System.Windows;

#nullable disable
namespace Views;

public sealed partial class HostWindow : Window
{
    public HostWindow()
    {
        InitializeComponent();
    }
}
