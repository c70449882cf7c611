// Stand-in for GongSolutions.Wpf.DragDrop.Utilities.ItemsControlExtensions (SetSelectedItem).
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace GongSolutions.Wpf.DragDrop.Utilities
{
    public static class ItemsControlExtensions
    {
        /// <summary>Selects the item in a Selector (ListBox, TabControl, ...) or a TreeView's top level.</summary>
        public static void SetSelectedItem(this ItemsControl itemsControl, object item)
        {
            if (itemsControl is Selector selector)
            {
                selector.SelectedItem = item;
            }
            else if (itemsControl is TreeView && itemsControl.ItemContainerGenerator.ContainerFromItem(item) is TreeViewItem treeViewItem)
            {
                treeViewItem.IsSelected = true;
            }
        }
    }
}
