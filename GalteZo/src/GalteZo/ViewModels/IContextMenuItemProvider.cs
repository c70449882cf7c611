using System.Collections.Generic;
using LorroZo.Core.Geo.Geometry;

namespace GalteZo.ViewModels
{
    /// <summary>
    /// Gives the items of a context menu; mousePosition is null when the menu opens from a list.
    /// </summary>
    public interface IContextMenuItemProvider
    {
        IEnumerable<object> ProvideMenuItems(Point mousePosition);
    }
}
