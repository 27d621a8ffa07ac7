/*
 * Wraps one kernel object for the GUI, keeps a local cache of its values, and keeps that cache
 * current through kernel messages. The constructor reads the object's FQN and registers the
 * instance as a listener for "CacheManager" messages under that FQN. onMessage then sends
 * property-change messages into the cache and on to PropertyChanged observers, and a
 * disposed-object message for the same FQN disposes the facade. A remote call that fails with a
 * remoting or socket error goes through reload, which fetches a fresh reference by FQN and lets
 * the caller retry; reloadSuccess in each caller's finally block resets the retry counter.
 * Subclasses use the string-keyed cache and RefreshFacadeList to keep lists of child facades in
 * step with collection messages.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Runtime.Remoting;
using log4net;
using LumosLIB.Kernel.Log;
using LumosLIB.Tools;
using org.symefen.lumos.Kernel.Messaging.Listener;
using LumosLIB.Kernel;
using org.symefen.lumos.Kernel.Messaging.Message;
using org.symefen.lumos.Kernel.Naming;
using Lumos.GUI.Connection;
using org.symefen.lumos.Kernel.Command;
using Lumos.GUI.Exceptions;
using System.Runtime.CompilerServices;
using LumosLIB.Tools.I18n;
using org.symefen.lumos.Kernel.Devices;

namespace Lumos.GUI.Facade {
    /// <summary>
    /// Abstract base class for all Facades, wrapping a single ILookupProviders.
    /// </summary>
    public abstract class AbstractFacade<T> : AbstractGUIFacade, IMessageListener, IDisposable where T : ILookupable
    {
        /// <summary>
        /// Each closed generic type gets its own copy of this static field, but every copy names
        /// the open generic type for the logger.
        /// </summary>
        private readonly static ILumosLog log = LumosLogger.getInstance(typeof(AbstractFacade<>));

        /*-------------------------------------------*/
        /*      Event Management                     */
        /*-------------------------------------------*/

        public event PropertyChangedEvent PropertyChanged;

        /*-------------------------------------------*/
        /*      Internals                            */
        /*-------------------------------------------*/

        private string fqn;
        /// <summary>
        /// The wrapped kernel object; reload replaces it with a fresh lookup result, so callers
        /// should read it through Value rather than hold on to it.
        /// </summary>
        private T value;

        /// <summary>
        /// The order of steps matters: value must be set before reloadFQN, because the FQN getter
        /// reads Value.FQN while fqn is null, and registration uses the fqn that reloadFQN stores.
        /// </summary>
        protected AbstractFacade(T value)
        {
            IsDisposed = false;
            // Throws before any listener is registered, so a rejected construction leaves nothing
            // subscribed.
            if (value == null) throw new ArgumentNullException("value", "Can't create a Facade with nothing to wrap ;-)");
            this.value = value;
            reloadFQN();
            //Subscribe to all messages of the CacheManager
            ConnectionManager.getInstance().registerMessageListener(this, "CacheManager", this.fqn);
        }

        /*-------------------------------------------*/
        /*      Disposable Logic                     */
        /*-------------------------------------------*/

        public event EventHandler Disposed;

        /// <summary>
        /// The finalizer goes through the same explicit Dispose; the IsDisposed check there makes a
        /// second run after an earlier manual dispose do nothing.
        /// </summary>
        ~AbstractFacade()
        {
            ((IDisposable)this).Dispose();
        }

        /// <summary>
        /// IsDisposed is set before anything else, so a re-entrant call (for example from a
        /// Disposed handler) returns at once. Failures in deregistration, observers and DisposeHook
        /// are all swallowed, so every later step still runs.
        /// </summary>
        void IDisposable.Dispose()
        {
            if (IsDisposed) return;

            //Deregister from Kernel-Events
            IsDisposed = true;
            try
            {
                ConnectionManager.getInstance().deregisterMessageListener(this, "CacheManager", this.fqn);
            }
            catch { }

            //Signal Observers of Disposed Event, after itself is disposed!
            if (Disposed != null)
            {
                // Each handler is called on its own so that one that throws does not stop the rest
                // from being notified.
                foreach (EventHandler oEvent in Disposed.GetInvocationList())
                {
                    try
                    {
                        oEvent(this, EventArgs.Empty);
                    }
                    catch { }
                    
                }
                // Dropping the subscribers lets them be collected and keeps them from being
                // notified again.
                Disposed = null;
            }

            //Disposable logic of the Systems
            try
            {
                // Runs after observers have been told of the disposal.
                DisposeHook();
            }
            catch { }

            // Both event sources are cleared last, so observers get no further change
            // notifications from a disposed facade.
            PropertyChanged = null;
            ClearFacadeParameterChangedEvent();
        }

        /// <summary>
        /// Override point for subclass cleanup; any exception thrown here is ignored by Dispose.
        /// </summary>
        protected virtual void DisposeHook() { }

        /// <summary>
        /// Indicates if this Facade was released and no longer usable.
        /// </summary>
        public bool IsDisposed { get; private set; }

        /// <summary>
        /// Delegate for Listener-Messages. After
        /// reregistering the listener the Facade was automaticly instanciated again, but core could eventual not update us .. deleted instance
        /// </summary>
        /// <param name="message"></param>
        public virtual void onMessage(IMessage message)
        {
            // Only messages whose FQN equals this facade's stored fqn are handled. The collection
            // message type is tested first so that it goes to its own virtual handler rather than
            // the plain property path.
            if (message is PropertyChangedMessage && ((PropertyChangedMessage)message).FQN.Equals(fqn))
            {
                if (message is CollectionPropertyChangedMessage) OnCollectionPropertyChangedMessage((CollectionPropertyChangedMessage)message);
                else OnPropertyChangedMessage((PropertyChangedMessage)message);
            }
            else if (message is PropertyObjectDisposedMessage &&
                ((PropertyObjectDisposedMessage)message).FQN.Equals(fqn))
            {
                ((IDisposable)this).Dispose();
            }
        }

        #region ILookupable Implementation

        /// <summary>
        /// Returns the stored fqn without a kernel call once it is known; only while it is null
        /// does it ask the wrapped object.
        /// </summary>
        public virtual string FQN
        {
            get
            {
                //this don't generate a access to kernel, if it didn't changed
                if (fqn != null) return fqn;
                try
                {
                    return Value.FQN;
                }
                catch (Exception e)
                {
                    //Not a reloadable Exception
                    if (!reload(e)) throw;
                    // Retries recursively against the value that reload has just replaced.
                    return FQN;
                }
                finally
                {
                    // Runs on every exit path, including after a rethrow, so the counter is back
                    // to 0 once the outermost call unwinds.
                    reloadSuccess();
                }
            }
        }

        /// <summary>
        /// Returns true after swapping in a fresh lookup of the same FQN, and false when the error
        /// is not a remoting/socket error or no FQN is known yet; callers rethrow on false. The
        /// counter limits reloads within one nested retry chain: failures 1 to 3 reload, and the
        /// fourth raises NotConnectedException.
        /// </summary>
        protected bool reload(Exception e)
        {
            if (fqn != null && (e is RemotingException || e is SocketException))
            {
                reloadCounter++;
                if (reloadCounter <= 3)
                {
                    //Neues Kernel Lookup anfordern
                    GUISession.ISessionFacade guiSession = ConnectionManager.getInstance().GuiSession;
                    // The lookup command comes from the current GUI session and is keyed by the
                    // stored fqn, so this cannot work before reloadFQN has stored one.
                    ICommand lookup = guiSession.getLookupCommand(fqn);
                    value = (T)lookup.execute();
                    return true;
                }
                throw new NotConnectedException("Unable to reload Object: " + fqn);
            }
            return false;
        }

        /// <summary>
        /// Called in the finally block of every wrapped remote call, success or not, to reset the
        /// retry budget.
        /// </summary>
        protected void reloadSuccess()
        {
            reloadCounter = 0;
        }

        private int reloadCounter = 0;

        /// <summary>
        /// This method have to called by all MessageListeners which are using the facades, so that we can update our FQN.
        /// </summary>
        protected void reloadFQN()
        {
            // Because the getter returns the stored fqn when it is set, this assignment only
            // queries the kernel while fqn is still null.
            fqn = FQN;
        }

        #endregion

        /// <summary>
        /// Read the wrapped object through this each time, since reload may have replaced it.
        /// </summary>
        protected T Value
        {
            get
            {
                return this.value;
            }
        }

        #region Cache Management

        /// <summary>
        /// String-keyed store of kernel values; every access locks on the dictionary itself, so it
        /// may be used from message threads and the GUI thread alike.
        /// </summary>
        private readonly Dictionary<string, object> cache = new Dictionary<string, object>();

        /// <summary>
        /// Assigning null does not store null; it removes the key through the virtual clearCache,
        /// so subclass overrides of clearCache also run.
        /// </summary>
        protected object this[string key]
        {
            get
            {
                lock (cache)
                {
                    return cache.TryGetWithDefault(key);
                }
            }
            set
            {
                lock (cache)
                {
                    if (value != null)
                        cache[key] = value;
                    else
                        clearCache(key);
                }
            }
        }

        /// <summary>
        /// Virtual so subclasses can remove related keys along with this one.
        /// </summary>
        protected virtual void clearCache(string key)
        {
            lock (cache)
            {
                cache.Remove(key);
            }
        }

        /// <summary>
        /// Drops every cached entry, so later reads go back to the kernel.
        /// </summary>
        protected void clearCache()
        {
            lock (cache)
            {
                cache.Clear();
            }
        }

        #endregion

        /*-------------------------------------------*/
        /*      Event Wrapping                       */
        /*-------------------------------------------*/

        protected virtual void OnPropertyChangedMessage(PropertyChangedMessage m)
        {
            //Update cache, before fireing observers!
            if (m.NewValue != null)
                this[m.Name] = m.NewValue;
            else
                clearCache(m.Name);

            // Process Message Sub-Type
            if (m is ItemParameterChangedMessage)
            {
                // Item Parameter Changed
                ItemParameterChangedMessage pcm = (ItemParameterChangedMessage)m;
                // The cache was updated just above, before any observer runs, so handlers that
                // read through the facade see the new value. ItemParameterChangedMessage is tested
                // before ParameterChangedMessage so it gets its own args type.
                OnPropertyChanged(new ItemParameterChangedEventArgs(pcm.Name, pcm.ItemID, pcm.ParameterName, pcm.NewValue));
            }
            else if (m is ParameterChangedMessage)
            {
                // Parameter Changed
                ParameterChangedMessage pcm = (ParameterChangedMessage)m;
                OnPropertyChanged(new ParameterChangedEventArgs(pcm.Name, pcm.ParameterName, pcm.NewValue));
            }
            else
            {
                // Property Changed
                OnPropertyChanged(new PropertyChangedEventArgs(m.Name, m.NewValue));
            }
        }

        /// <summary>
        /// Raises PropertyChanged synchronously on the calling thread; a throwing handler
        /// propagates to the message dispatcher.
        /// </summary>
        protected virtual void OnPropertyChanged(PropertyChangedEventArgs args)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, args);
        }

        /// <summary>
        /// Does nothing by default; subclasses that hold child-facade lists override it, for
        /// example with RefreshFacadeList.
        /// </summary>
        protected virtual void OnCollectionPropertyChangedMessage(CollectionPropertyChangedMessage m) { }

        /// <summary>
        /// Applies a collection change to a list of child facades, matching items by selectID, and
        /// returns true if the list changed. A null list or an unknown change type leaves
        /// everything as is and returns false. The list itself is locked, so other users of it
        /// should lock on it too.
        /// </summary>
        protected static bool RefreshFacadeList<K>(IList<K> list, CollectionPropertyChangedMessage m, Func<K, string> selectID, Func<string, K> getNew)
        {
            bool refresh = false;
            if (list != null)
            {
                lock (list)
                {
                    // The three arrays are parallel: entry i of each describes the same item.
                    string[] names = m.CollectionIDs;
                    int[] indexes = m.CollectionIndexes;
                    int?[] sourceIndexes = m.CollectionSourceIndexes;

                    switch (m.Type)
                    {
                        // Walks backwards so that RemoveAt does not shift items not yet visited;
                        // every item whose ID appears anywhere in names is removed.
                        case EListChangeType.REMOVE:
                            //Find the Item in the list
                            for (int i = list.Count - 1; i >= 0; i--)
                            {
                                if (names.Contains(selectID(list[i])))
                                {
                                    list.RemoveAt(i);
                                    refresh = true;
                                }
                            }
                            break;
                        case EListChangeType.ADD:
                            // Example, new item: with list [a,b] and ADD names [c], indexes [1], c
                            // is not found, so getNew("c") is inserted and the list becomes
                            // [a,c,b].
                            for (int i = 0; i < names.Length; i++)
                            {
                                string name = names[i];
                                int index = indexes[i];

                                //Find the Item in the list
                                bool exists = false;
                                // The scan stops at the first item with a matching ID.
                                for (int j = 0; j < list.Count && !exists; j++)
                                {
                                    if (selectID(list[j]).Equals(name))
                                    {
                                        // ADD Event for Item which already exists
                                        // This happens when we want to modify (reorder) an existing List. (see MOVE event)
                                        exists = true;
                                        // Example, existing item: with list [a,b,c] and ADD [c] at
                                        // index 0, c is found at j=2, removed and reinserted,
                                        // giving [c,a,b].
                                        if (j != index)
                                        {
                                            // There is a possible inconsistency, better way? force a refresh of the whole Message?! (when List is Reorganised there are a lot of these messages for nothing.)
                                            // Moving Content in ADD Message:
                                            log.Warn("Moving Content in ADD Message: {0}-->{1}", m.ProducerID, m.MessageID);
                                            K item = list[j];
                                            list.RemoveAt(j);
                                            list.Insert(index, item);
                                            refresh = true;
                                        }
                                    }
                                }

                                if (!exists)
                                {
                                    K facade = getNew(name);
                                    list.Insert(index, facade);
                                    refresh = true;
                                }
                            }
                            break;
                        // Example: with list [a,b,c] and MOVE name c, source 2, index 0, the
                        // result is [c,a,b]. An entry is skipped when its source index is null
                        // (mapped to -1) or the item at that source does not match the name.
                        case EListChangeType.MOVE:
                            for (int i = 0; i < names.Length; i++)
                            {
                                string name = names[i];
                                int index = indexes[i];
                                int sourceIndex = sourceIndexes[i] ?? -1;

                                if (sourceIndex > -1 && selectID(list[sourceIndex]).Equals(name))
                                {
                                    K item = list[sourceIndex];
                                    list.RemoveAt(sourceIndex);
                                    list.Insert(index, item);
                                    refresh = true;
                                }
                            }
                            break;
                    }
                }
            }
            // True if any remove, insert or move happened, so the caller knows whether to refresh
            // its view.
            return refresh;
        }

    }
}
