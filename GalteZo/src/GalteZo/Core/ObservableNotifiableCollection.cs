/*
 * Hooks each item's PropertyChanged as it enters the collection and unhooks it as it leaves,
 * through the four ObservableCollection overrides. A listener on ItemPropertyChanged therefore
 * hears every non-null member without subscribing to each one. Items added through the constructor
 * or AddItemsWithIndices also pass through InsertItem. Null items are stored but never hooked.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;

namespace GalteZo.Core
{
    /// <summary>
    /// ObservableCollection that also forwards its items' PropertyChanged (sender = the collection)
    /// and tells listeners before it is cleared.
    /// </summary>
    public class ObservableNotifiableCollection<T> : ObservableCollection<T> where T : INotifyPropertyChanged
    {
        public event ItemPropertyChangedEventHandler ItemPropertyChanged;

        public event EventHandler CollectionCleared;

        public ObservableNotifiableCollection()
        {
        }

        public ObservableNotifiableCollection(IEnumerable<T> items)
        {
            foreach (var item in items)
                Add(item);
        }

        /// <summary>
        /// Inserts each value at its key, lowest key first.
        /// </summary>
        public void AddItemsWithIndices(SortedDictionary<int, T> indicesToItems)
        {
            // Each key is a final position, and inserting the lower ones first shifts later items
            // into place. Example: {0:A, 2:B} into [X, Y] gives [A, X, B, Y]. A key greater than
            // the current count throws.
            foreach (var pair in indicesToItems)
                Insert(pair.Key, pair.Value);
        }

        protected override void InsertItem(int index, T item)
        {
            base.InsertItem(index, item);
            if (item != null)
                item.PropertyChanged += OnItemPropertyChanged;
        }

        protected override void SetItem(int index, T item)
        {
            // Unhooking the replaced item first stops its later changes from still reaching
            // ItemPropertyChanged.
            if (this[index] != null)
                this[index].PropertyChanged -= OnItemPropertyChanged;
            base.SetItem(index, item);
            if (item != null)
                item.PropertyChanged += OnItemPropertyChanged;
        }

        protected override void RemoveItem(int index)
        {
            if (this[index] != null)
                this[index].PropertyChanged -= OnItemPropertyChanged;
            base.RemoveItem(index);
        }

        protected override void ClearItems()
        {
            // Raised before any item is removed, so handlers can still read the full contents.
            CollectionCleared?.Invoke(this, EventArgs.Empty);
            foreach (var item in this)
            {
                if (item != null)
                    item.PropertyChanged -= OnItemPropertyChanged;
            }
            base.ClearItems();
        }

        private void OnItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            ItemPropertyChanged?.Invoke(this, new ItemPropertyChangedEventArgs(sender, e.PropertyName));
        }
    }
}
