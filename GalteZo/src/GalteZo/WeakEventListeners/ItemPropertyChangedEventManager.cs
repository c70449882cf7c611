/*
 * Weak event manager that passes the ItemPropertyChanged event of an
 * ObservableNotifiableCollection<T> on to IWeakEventListener objects, so the collection does not
 * keep them alive. Callers register through the static AddListener and RemoveListener. WPF calls
 * StartListening when a collection gets its first listener and StopListening when its last one is
 * removed. Each event is handed to the listeners through DeliverEvent.
 */
using GalteZo.Core;
using System;
using System.ComponentModel;
using System.Windows;

namespace GalteZo.WeakEventListeners
{
    public sealed class ItemPropertyChangedEventManager<T> : WeakEventManager
    where T : INotifyPropertyChanged
    {
        /// <summary>
        /// Each T makes its own closed generic type, so typeof here gives a separate manager, and a
        /// separate listener table, for each item type on the current thread.
        /// </summary>
        static ItemPropertyChangedEventManager<T> CurrentManager
        {
            get
            {
                Type manager_type = typeof(ItemPropertyChangedEventManager<T>);
                ItemPropertyChangedEventManager<T> manager = (ItemPropertyChangedEventManager<T>)GetCurrentManager(manager_type);
                if (manager == null)
                {
                    manager = new ItemPropertyChangedEventManager<T>();
                    SetCurrentManager(manager_type, manager);
                }
                return manager;
            }
        }

        public static void AddListener(ObservableNotifiableCollection<T> source, IWeakEventListener listener)
        {
            CurrentManager.ProtectedAddListener(source, listener);
        }

        public static void RemoveListener(ObservableNotifiableCollection<T> source, IWeakEventListener listener)
        {
            CurrentManager.ProtectedRemoveListener(source, listener);
        }

        protected override void StartListening(object source)
        {
            (source as ObservableNotifiableCollection<T>).ItemPropertyChanged += ItemPropertyChanged;
        }

        protected override void StopListening(object source)
        {
            (source as ObservableNotifiableCollection<T>).ItemPropertyChanged -= ItemPropertyChanged;
        }

        /// <summary>
        /// Passes the sender and the ItemPropertyChangedEventArgs unchanged to each listener still
        /// alive.
        /// </summary>
        void ItemPropertyChanged(object sender, ItemPropertyChangedEventArgs args)
        {
            DeliverEvent(sender, args);
        }
    }
}
