/*
 * Adapts an EventHandler<TEventArgs> to IWeakEventListener for use with a weak event manager. The
 * manager holds this object only weakly, so the caller must keep a reference to it for the
 * subscription to last.
 */
using System;
using System.Windows;

namespace GalteZo.WeakEventListeners
{
    public class WeakEventListener<TEventArgs> : IWeakEventListener where TEventArgs : EventArgs
    {
        private readonly EventHandler<TEventArgs> _handler;

        public WeakEventListener(EventHandler<TEventArgs> handler)
        {
            _handler = handler;
        }

        bool IWeakEventListener.ReceiveWeakEvent(Type managerType, object sender, EventArgs e)
        {
            var eArgs = e as TEventArgs;
            // Returning false tells the manager the event went unhandled, as when arguments of
            // another type arrive.
            if (eArgs == null)
            {
                return false;
            }

            _handler(sender, eArgs);
            return true;
        }
    }
}
