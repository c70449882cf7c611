/*
 * Hosts content that slides inside a border, starts it in the open state, and hides the border's
 * glass edge once the view has loaded.
 */
using System.Windows;
using System.Windows.Controls;
using DevComponents.WPF.Controls;

#nullable disable
namespace Views;

public sealed partial class SlidingPanelView : UserControl
{
    private DockingContext _dockingContext;

    public SlidingPanelView()
    {
        InitializeComponent();
        _dockingContext = new DockingContext(ContentBorder, SlidingContent, SlidingContentControlState.Open);
        Loaded += SlidingPanelView_Loaded;
    }

    private void SlidingPanelView_Loaded(object sender, RoutedEventArgs e)
    {
        // Done on Loaded rather than in the constructor, once the border is part of the loaded
        // tree.
        ElementHelper.GetInstance().HideGlassBorder(ContentBorder);
    }
}
