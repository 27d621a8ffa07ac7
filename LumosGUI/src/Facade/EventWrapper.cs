/*
 * Wraps a .NET event so that subscribers are added and removed with the + and - operators, and
 * each change calls ObserverCountChanged. raise calls each handler separately and logs any
 * exception, so one failing handler does not stop the others. KernelEventWrapper uses the count
 * change to register itself as a kernel message listener for one producer and message while it has
 * at least one observer, and to deregister when it has none. Incoming messages go to the handler
 * passed in, together with the wrapper.
 */
using System;
using log4net;
using LumosLIB.Kernel.Log;
using org.symefen.lumos.Kernel.Messaging.Listener;

namespace Lumos.GUI.Facade
{
    /// <summary>
    /// EventWrapper sitting between Kernel-Events and Event-Observers in the GUI.
    /// </summary>
    /// <typeparam name="TEventArgs"></typeparam>
    public class EventWrapper<TEventArgs> : IDisposable where TEventArgs : EventArgs
    {
        private readonly static ILumosLog log = LumosLogger.getInstance("Lumos.GUI.Facade.EventWrapper");

        /*-------------------------------------------*/
        /*      Event Wrapper Implementation         */
        /*-------------------------------------------*/

        private EventHandler<TEventArgs> _event;
        /// <summary>
        /// Optional callback told of every subscribe or unsubscribe; the kernel subclass passes
        /// null and overrides ObserverCountChanged instead.
        /// </summary>
        private EventHandler _observerChanged;

        internal EventWrapper(EventHandler OnObserverChange)
        {
            _observerChanged = OnObserverChange;
        }

        /// <summary>
        /// Count the current number of observers. Can be used to register / de-register kernel-event observers.
        /// </summary>
        internal int ObserverCount
        {
            get
            {
                if (_event != null)
                {
                    // Counts entries in the invocation list, so a handler added twice counts
                    // twice.
                    return _event.GetInvocationList().Length;
                }
                return 0;
            }
        }

        // Operators

        public static EventWrapper<TEventArgs> operator +(EventWrapper<TEventArgs> w, EventHandler<TEventArgs> e)
        {
            // The operators change the wrapper and return the same instance, so `w += h` keeps w
            // pointing at the same wrapper.
            w._event += e;
            w.ObserverCountChanged();
            return w;
        }

        public static EventWrapper<TEventArgs> operator -(EventWrapper<TEventArgs> w, EventHandler<TEventArgs> e)
        {
            // Removing a handler that was never added still triggers the count callback.
            w._event -= e;
            w.ObserverCountChanged();
            return w;
        }

        /// <summary>
        /// The callback gets the wrapper as sender and null event args.
        /// </summary>
        protected virtual void ObserverCountChanged()
        {
            if(_observerChanged != null)
                _observerChanged(this, null);
        }

        public void raise(object o, TEventArgs args)
        {
            if (_event != null)
            {
                // Each handler is invoked on its own so one exception does not skip the rest;
                // errors are logged, not rethrown.
                foreach (var handler in _event.GetInvocationList())
                {
                    try
                    {
                        ((EventHandler<TEventArgs>)handler)(o, args);
                    }
                    catch (Exception e)
                    {
                        log.Error("Exception in Event: {0}", e, e.Message);
                    }
                }
            }
        }

        public virtual void Dispose()
        {
            // After Dispose, raise does nothing and count changes notify no one.
            _event = null;
            _observerChanged = null;
        }
    }

    /// <summary>
    /// Event Wrapper With Message Listener for the Kernel. It will only listen to kernel-events, when there are listeners in the GUI.
    /// </summary>
    /// <typeparam name="TEventArgs"></typeparam>
    public class KernelEventWrapper<TEventArgs> : EventWrapper<TEventArgs>, IMessageListener where TEventArgs : EventArgs
    {
        public delegate void onMessageHandler(KernelEventWrapper<TEventArgs> wrapper, org.symefen.lumos.Kernel.Messaging.Message.IMessage message);

        private String _ProducerID;
        private String _MessageID;
        private onMessageHandler _Handler;

        /// <summary>
        /// The base callback is null because the override below handles count changes.
        /// </summary>
        public KernelEventWrapper(String ProducerFQN, String MessageName, onMessageHandler MessageHandler)
            : base(null)
        {
            _ProducerID = ProducerFQN;
            _MessageID = MessageName;
            _Handler = MessageHandler;
        }

        /// <summary>
        /// Runs after every + and -: with one or more observers it registers, and with none it
        /// deregisters.
        /// </summary>
        protected override void ObserverCountChanged()
        {
            if (ObserverCount > 0)
                Lumos.GUI.Connection.ConnectionManager.getInstance().registerMessageListener(this, _ProducerID, _MessageID);
            else
                Lumos.GUI.Connection.ConnectionManager.getInstance().deregisterMessageListener(this, _ProducerID, _MessageID);
        }

        public override void Dispose()
        {
            // The base call clears handlers first; deregistration is then tried anyway and its
            // failure ignored.
            base.Dispose();
            try
            {
                Lumos.GUI.Connection.ConnectionManager.getInstance().deregisterMessageListener(this, _ProducerID, _MessageID);
            }
            catch { }
        }

        public void onMessage(org.symefen.lumos.Kernel.Messaging.Message.IMessage message)
        {
            // Passes itself so the handler can call raise on this wrapper.
            _Handler(this, message);
        }
    }
}
