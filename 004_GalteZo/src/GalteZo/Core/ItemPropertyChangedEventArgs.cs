using GalteZo.GeoPlotter;
using GalteZo.GeoPlotter.Annotations;
using System.Runtime.CompilerServices;

namespace GalteZo.Core
{
    /// <summary>
    /// Handler signature for notifications that carry an ItemPropertyChangedEventArgs.
    /// </summary>
    public delegate void ItemPropertyChangedEventHandler(object sender, ItemPropertyChangedEventArgs args);
}
