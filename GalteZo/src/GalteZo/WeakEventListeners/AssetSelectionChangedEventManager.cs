/*
 * Weak event manager that passes the AssetSelectionChanged event of an ISelectableItemsHolder on
 * to IWeakEventListener objects, so a holder does not keep its listeners alive. Callers use the
 * static AddListener and RemoveListener. WPF calls StartListening when a source gets its first
 * listener and StopListening after its last one is removed. The handler forwards each event
 * through DeliverEvent to the ReceiveWeakEvent of every listener still alive.
 */
using System;
using System.Windows;
using GalteZo.GeoPlotter;
using GalteZo.ViewModels;

namespace GalteZo.WeakEventListeners
{
    class AssetSelectionChangedEventManager : WeakEventManager
    {
        /// <summary>
        /// Returns the manager registered for this type on the current thread and creates and
        /// registers one on first use, so all calls on that thread share one listener table.
        /// </summary>
        static AssetSelectionChangedEventManager CurrentManager
        {
            get
            {
                Type manager_type = typeof(AssetSelectionChangedEventManager);
                AssetSelectionChangedEventManager manager = (AssetSelectionChangedEventManager)GetCurrentManager(manager_type);
                if (manager == null)
                {
                    manager = new AssetSelectionChangedEventManager();
                    SetCurrentManager(manager_type, manager);
                }
                return manager;
            }
        }

        public static void AddListener(ISelectableItemsHolder source, IWeakEventListener listener)
        {
            CurrentManager.ProtectedAddListener(source, listener);
        }
        public static void RemoveListener(ISelectableItemsHolder source, IWeakEventListener listener)
        {
            CurrentManager.ProtectedRemoveListener(source, listener);
        }

        /// <summary>
        /// The manager holds one strong handler on the source; only the listeners are held weakly.
        /// </summary>
        protected override void StartListening(object source)
        {
            (source as ISelectableItemsHolder).AssetSelectionChanged += AssetSelectionChanged;
        }

        protected override void StopListening(object source)
        {
            (source as ISelectableItemsHolder).AssetSelectionChanged -= AssetSelectionChanged;
        }

        void AssetSelectionChanged(object sender, AssetSelectionChangedEventArgs args)
        {
            DeliverEvent(sender, args);
        }
    }
}
