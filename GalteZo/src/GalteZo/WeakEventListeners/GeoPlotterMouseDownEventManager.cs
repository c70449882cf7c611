/*
 * Weak event manager that passes GeoPlotterVisualMouseDown from a GeoPlotterVisualProvider on to
 * IWeakEventListener objects, so the provider never holds them strongly. AddListener and
 * RemoveListener go through the per-thread manager from CurrentManager. WPF hooks the provider's
 * event in StartListening when its first listener arrives and unhooks it in StopListening after
 * the last one leaves.
 */
using System;
using System.Windows;
using GalteZo.GeoPlotter;

namespace GalteZo.WeakEventListeners
{
    class GeoPlotterMouseDownEventManager : WeakEventManager
    {
        /// <summary>
        /// Creates the single manager of this type for the current thread on first use and
        /// registers it; later calls on that thread get the same instance.
        /// </summary>
        static GeoPlotterMouseDownEventManager CurrentManager
        {
            get
            {
                Type manager_type = typeof(GeoPlotterMouseDownEventManager);
                GeoPlotterMouseDownEventManager manager = (GeoPlotterMouseDownEventManager)GetCurrentManager(manager_type);
                if (manager == null)
                {
                    manager = new GeoPlotterMouseDownEventManager();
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
            (source as GeoPlotterVisualProvider).GeoPlotterVisualMouseDown += MouseMoved;
        }

        protected override void StopListening(object source)
        {
            (source as GeoPlotterVisualProvider).GeoPlotterVisualMouseDown -= MouseMoved;
        }

        /// <summary>
        /// Passes the mouse-down sender and arguments unchanged to each listener still alive,
        /// through DeliverEvent.
        /// </summary>
        void MouseMoved(object sender, GeoPlotterMouseEventArgs args)
        {
            DeliverEvent(sender, args);
        }
    }
}
