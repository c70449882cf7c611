/*
 * Routes VisualComponentItemChangedEvent from INotifyVisualComponents sources to listeners through
 * the WPF weak event pattern, so registering here does not keep a listener alive through the
 * source's event. One manager per type is created lazily and registered with the base class, which
 * calls StartListening when a source gets its first listener and StopListening when its last one
 * is removed.
 */
using System;
using System.Windows;
using GalteZo.GeoPlotter;

namespace GalteZo.WeakEventListeners
{
    internal class VisualComponentItemChangedEventManager : WeakEventManager
    {
        private static VisualComponentItemChangedEventManager CurrentManager
        {
            get
            {
                Type managerType = typeof(VisualComponentItemChangedEventManager);
                var manager = (VisualComponentItemChangedEventManager)GetCurrentManager(managerType);

                // at first use, create and register a new manager
                if (manager == null)
                {
                    manager = new VisualComponentItemChangedEventManager();
                    // Registering the new manager makes every later call return this same
                    // instance.
                    SetCurrentManager(managerType, manager);
                }

                return manager;
            }
        }

        public static void AddListener(INotifyVisualComponents source,
          IWeakEventListener listener)
        {
            CurrentManager.ProtectedAddListener(source, listener);
        }

        public static void RemoveListener(INotifyVisualComponents source,
          IWeakEventListener listener)
        {
            CurrentManager.ProtectedRemoveListener(source, listener);
        }

        protected override void StartListening(object source)
        {
            INotifyVisualComponents typedSource = (INotifyVisualComponents)source;
            // Only the manager subscribes to the source; listeners are reached through
            // DeliverEvent.
            typedSource.VisualComponentItemChangedEvent += VisualComponentsChanged;
        }

        protected override void StopListening(object source)
        {
            INotifyVisualComponents typedSource = (INotifyVisualComponents)source;
            typedSource.VisualComponentItemChangedEvent -= VisualComponentsChanged;
        }

        private void VisualComponentsChanged(object sender, EventArgs args)
        {
            // Hands the event to each listener of this sender that is still alive.
            DeliverEvent(sender, args);
        }
    }
}
