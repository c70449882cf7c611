// Stand-in for DevComponents.WpfRibbon (RibbonWindow, Ribbon, RibbonTab): a window and a tab strip of ribbon tabs with the application menu in front.
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace DevComponents.WpfRibbon
{
    public class RibbonWindow : Window
    {
    }

    /// <summary>A tab of the ribbon; its content is shown under the tab strip while it is selected.</summary>
    public class RibbonTab : TabItem
    {
    }

    /// <summary>
    /// Shows its RibbonTabs like a TabControl. The application menu, given as an item, sits in the
    /// tab strip and is never selected.
    /// </summary>
    public class Ribbon : TabControl
    {
        protected override bool IsItemItsOwnContainerOverride(object item) => item is TabItem || item is ApplicationMenu;

        protected override DependencyObject GetContainerForItemOverride() => new RibbonTab();

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            if (SelectedItem is ApplicationMenu)
            {
                SelectedItem = Items.OfType<RibbonTab>().FirstOrDefault();
                return;
            }
            base.OnSelectionChanged(e);
        }
    }
}
