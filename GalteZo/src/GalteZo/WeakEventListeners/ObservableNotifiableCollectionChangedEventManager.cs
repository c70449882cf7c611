/*
 * Weak event manager that passes the CollectionChanged event of an
 * ObservableNotifiableCollection<T> on to IWeakEventListener objects, so the collection does not
 * hold them strongly. AddListener and RemoveListener register with the per-thread manager from
 * CurrentManager. WPF hooks the collection's event in StartListening when its first listener is
 * added and unhooks it in StopListening after the last one is removed.
 */
using GalteZo.Core;
using System;
using System.ComponentModel;
using System.Windows;

namespace GalteZo.WeakEventListeners
{
    public sealed class ObservableNotifiableCollectionChangedEventManager<T> : WeakEventManager
    where T : INotifyPropertyChanged
    {
        /// <summary>
        /// Each type argument T yields a distinct manager type, so collections of different item
        /// types have separate managers and listener tables.
        /// </summary>
        static ObservableNotifiableCollectionChangedEventManager<T> CurrentManager
        {
            get
            {
                Type manager_type = typeof(ObservableNotifiableCollectionChangedEventManager<T>);
                ObservableNotifiableCollectionChangedEventManager<T> manager = (ObservableNotifiableCollectionChangedEventManager<T>)GetCurrentManager(manager_type);
                if (manager == null)
                {
                    manager = new ObservableNotifiableCollectionChangedEventManager<T>();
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
            (source as ObservableNotifiableCollection<T>).CollectionChanged += CollectionChanged;
        }

        protected override void StopListening(object source)
        {
            (source as ObservableNotifiableCollection<T>).CollectionChanged -= CollectionChanged;
        }

        /// <summary>
        /// The handler takes plain EventArgs, so it attaches to the event whatever type derived
        /// from EventArgs it carries; listeners receive the original argument object through
        /// DeliverEvent.
        /// </summary>
        void CollectionChanged(object sender, EventArgs args)
        {
            DeliverEvent(sender, args);
        }
    }
}
