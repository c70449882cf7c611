/*
 * Builds a WPF context menu at a given point from whatever items the supplied provider returns for
 * that position. Subclasses can override GenerateMenu.
 */
using System.Windows.Controls;
using LorroZo.Core.Geo.Geometry;

namespace GalteZo.ViewModels
{ 
    public class ContextMenuGenerator
    {
        protected IContextMenuItemProvider MenuItemsProvider;

        public ContextMenuGenerator(IContextMenuItemProvider provider)
        {
            MenuItemsProvider = provider;
        }

        public virtual ContextMenu GenerateMenu(Point mousePosition)
        {
            var theMenu = new ContextMenu();
            // A null provider or a null item list still produces a menu; it just has no entries.
            var items = MenuItemsProvider?.ProvideMenuItems(mousePosition);

            if (items != null)
            {
                foreach (var item in items)
                {
                    theMenu.Items.Add(item);
                }
            }
            return theMenu;
        }
    }
}
