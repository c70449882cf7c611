/*
 * Weak event manager that passes the VisualComponentsChangedEvent of an INotifyVisualComponents
 * source on to IWeakEventListener objects, so the source does not keep its listeners alive.
 * Callers use the static AddListener and RemoveListener. WPF calls StartListening to attach the
 * handler when a source gets its first listener and StopListening to detach it after the last one
 * is removed.
 */
using System;
using System.Windows;
using GalteZo.GeoPlotter;

namespace GalteZo.WeakEventListeners
{
    class VisualComponentsChangedEventManager : WeakEventManager
    {
        /// <summary>
        /// Returns the single manager of this type for the current thread and creates and registers
        /// it on first use.
        /// </summary>
        static VisualComponentsChangedEventManager CurrentManager
        {
            get
            {
                Type manager_type = typeof(VisualComponentsChangedEventManager);
                VisualComponentsChangedEventManager manager = (VisualComponentsChangedEventManager)GetCurrentManager(manager_type);
                if (manager == null)
                {
                    manager = new VisualComponentsChangedEventManager();
                    SetCurrentManager(manager_type, manager);
                }
                return manager;
            }
        }
        
        public static void AddListener(INotifyVisualComponents source, IWeakEventListener listener)
        {
            CurrentManager.ProtectedAddListener(source, listener);
        }

        public static void RemoveListener(INotifyVisualComponents source, IWeakEventListener listener)
        {
            CurrentManager.ProtectedRemoveListener(source, listener);
        }

        protected override void StartListening(object source)
        {
            // The source passed in here is the one given to AddListener, so it is cast back to
            // INotifyVisualComponents to reach the event.
            INotifyVisualComponents event_sender = (INotifyVisualComponents)source;
            event_sender.VisualComponentsChangedEvent += VisualComponentsChanged;
        }

        protected override void StopListening(object source)
        {
            INotifyVisualComponents event_sender = (INotifyVisualComponents)source;
            event_sender.VisualComponentsChangedEvent -= VisualComponentsChanged;
        }

        void VisualComponentsChanged(object sender, EventArgs args)
        {
            // Hands the sender and arguments unchanged to each listener still alive, through
            // DeliverEvent.
            DeliverEvent(sender, args);
        }
    }
}
