/*
 * Weak event manager that passes the CollectionCleared event of an
 * ObservableNotifiableCollection<T> on to IWeakEventListener objects, so the collection does not
 * keep them alive. Registration goes through the static AddListener and RemoveListener. WPF
 * subscribes to the collection in StartListening when its first listener arrives and unsubscribes
 * in StopListening once its last listener is removed.
 */
using GalteZo.Core;
using System;
using System.ComponentModel;
using System.Windows;

namespace GalteZo.WeakEventListeners
{
    public sealed class ObservableNotifiableCollectionClearedEventManager<T> : WeakEventManager
    where T : INotifyPropertyChanged
    {
        /// <summary>
        /// Gets or lazily creates the manager registered for this closed generic type on the
        /// current thread, so each T has its own manager.
        /// </summary>
        static ObservableNotifiableCollectionClearedEventManager<T> CurrentManager
        {
            get
            {
                Type manager_type = typeof(ObservableNotifiableCollectionClearedEventManager<T>);
                ObservableNotifiableCollectionClearedEventManager<T> manager = (ObservableNotifiableCollectionClearedEventManager<T>)GetCurrentManager(manager_type);
                if (manager == null)
                {
                    manager = new ObservableNotifiableCollectionClearedEventManager<T>();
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
            (source as ObservableNotifiableCollection<T>).CollectionCleared += CollectionCleared;
        }

        protected override void StopListening(object source)
        {
            (source as ObservableNotifiableCollection<T>).CollectionCleared -= CollectionCleared;
        }

        /// <summary>
        /// Forwards the clear notification, with its sender and arguments unchanged, through
        /// DeliverEvent to every listener still alive.
        /// </summary>
        void CollectionCleared(object sender, EventArgs args)
        {
            DeliverEvent(sender, args);
        }
    }
}
