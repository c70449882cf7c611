/*
 * Weak event manager that passes GeoPlotterVisualMouseUp from a GeoPlotterVisualProvider on to
 * IWeakEventListener objects without keeping them alive. Registration goes through the static
 * AddListener and RemoveListener on the manager from CurrentManager. WPF subscribes to the
 * provider in StartListening on its first listener and unsubscribes in StopListening after its
 * last one is removed.
 */
using System;
using System.Windows;
using GalteZo.GeoPlotter;

namespace GalteZo.WeakEventListeners
{
    class GeoPlotterMouseUpEventManager : WeakEventManager
    {
        /// <summary>
        /// Returns the manager for this type on the current thread and creates and registers it the
        /// first time it is asked for.
        /// </summary>
        static GeoPlotterMouseUpEventManager CurrentManager
        {
            get
            {
                Type manager_type = typeof(GeoPlotterMouseUpEventManager);
                GeoPlotterMouseUpEventManager manager = (GeoPlotterMouseUpEventManager)GetCurrentManager(manager_type);
                if (manager == null)
                {
                    manager = new GeoPlotterMouseUpEventManager();
                    SetCurrentManager(manager_type, manager);
                }
                return manager;
            }
        }

        public static void AddListener(GeoPlotterVisualProvider source, IWeakEventListener listener)
        {
            CurrentManager.ProtectedAddListener(source, listener);
        }

        public static void RemoveListener(GeoPlotterVisualProvider source, IWeakEventListener listener)
        {
            CurrentManager.ProtectedRemoveListener(source, listener);
        }

        protected override void StartListening(object source)
        {
            (source as GeoPlotterVisualProvider).GeoPlotterVisualMouseUp += MouseMoved;
        }

        protected override void StopListening(object source)
        {
            (source as GeoPlotterVisualProvider).GeoPlotterVisualMouseUp -= MouseMoved;
        }

        /// <summary>
        /// Forwards each mouse-up sender and argument object unchanged to the listeners still
        /// alive, through DeliverEvent.
        /// </summary>
        void MouseMoved(object sender, GeoPlotterMouseEventArgs args)
        {
            DeliverEvent(sender, args);
        }
    }
}
