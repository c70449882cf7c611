using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace GalteZo.Core
{
    /// <summary>
    /// Handler signature for notifications that carry an ItemPropertyChangedEventArgs.
    /// </summary>
    public delegate void ItemPropertyChangedEventHandler(object sender, ItemPropertyChangedEventArgs args);

    /// <summary>
    /// A property of an item in an ObservableNotifiableCollection changed.
    /// </summary>
    public class ItemPropertyChangedEventArgs : PropertyChangedEventArgs
    {
        public ItemPropertyChangedEventArgs(object item, string propertyName) : base(propertyName)
        {
            Item = item;
        }

        public object Item { get; }
    }
}
