// Stand-in for the kernel server (Lumos.exe): one GUI session. It answers the GUI's commands and lookups and
// calls the GUI's connection manager back with the messages the GUI registered for (listener null = the GUI
// itself, as Connection/ConnectionManager.cs registers them).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.Remoting;
using System.Threading;
using LumosLIB.Kernel.Scene.Fanning;
using org.symefen.lumos.Kernel.Command;
using org.symefen.lumos.Kernel.Exceptions;
using org.symefen.lumos.Kernel.GUISession;
using org.symefen.lumos.Kernel.Messaging;
using org.symefen.lumos.Kernel.Messaging.Listener;
using org.symefen.lumos.Kernel.Messaging.Message;
using org.symefen.lumos.Kernel.PropertyValue;
using org.symefen.lumos.Kernel.PropertyValue.Attachable;

namespace Lumos.Kernel.StandIn
{
    public sealed class KernelSession : MarshalByRefObject, IGUISession, IDisposable
    {
        /// <summary>Stands for the GUI's own connection manager among the listeners (it registers with null).</summary>
        private static readonly object GuiListener = new object();

        private readonly KernelServer server;
        private readonly Dictionary<string, List<object>> listeners = new Dictionary<string, List<object>>();
        private readonly Dictionary<string, Dictionary<object, MessageFilter>> filters = new Dictionary<string, Dictionary<object, MessageFilter>>();
        private readonly BlockingCollection<IMessage> outbox = new BlockingCollection<IMessage>();
        private readonly Thread dispatcher;

        internal KernelSession(KernelServer server, string name)
        {
            this.server = server;
            Name = name;
            dispatcher = new Thread(DispatchMessages) { IsBackground = true, Name = "KernelSession-" + name };
            dispatcher.Start();
        }

        public string Name { get; private set; }

        public EConnectionType ConnectionType { get; private set; }
        public string[] HostsAndIPs { get; private set; }

        /// <summary>The GUI's callback object (null once the session is closed).</summary>
        public IGUIConnectionManager ConnectionManager { get; private set; }

        /// <summary>The lines the GUI wrote to the kernel console.</summary>
        public List<string> ConsoleLines { get; } = new List<string>();

        internal void Connect(IGUIConnectionManager callback, string[] hostsAndIPs, EConnectionType type)
        {
            lock (listeners)
            {
                listeners.Clear();
                filters.Clear();
            }
            ConnectionManager = callback;
            HostsAndIPs = hostsAndIPs ?? new string[0];
            ConnectionType = type;
        }

        /// <summary>Called by an embedded GUI (ConnectionManager.getMainSession) with its connection manager.</summary>
        public void setEmbededConnectionManager(object connectionManager)
        {
            ConnectionManager = (IGUIConnectionManager)connectionManager;
        }

        public string sendPing(string ping)
        {
            return ping;
        }

        /// <summary>Ends the session (command closeSession); the kernel stops calling its GUI back.</summary>
        internal void Close()
        {
            ConnectionManager = null;
            lock (listeners)
            {
                listeners.Clear();
                filters.Clear();
            }
            Dispose();
        }

        public bool Highlight { get; set; }

        public string HighlightedFQN { set; private get; }

        /// <summary>A playing cue holds a value of this session's programmer (see KernelSceneLists.cs).</summary>
        public bool ProgrammerSourceUpdatePossible
        {
            get { return server.Commands.ProgrammerSourceUpdatePossible(Name); }
        }

        public void WriteMessageToConsole(string message)
        {
            lock (ConsoleLines)
                ConsoleLines.Add(message);
            server.Log("[{0}] {1}", Name, message);
        }

        #region Programmer (its values are kept by KernelProgrammer, see KernelProgrammer.cs)

        private KernelProgrammerScene programmerScene;

        /// <summary>The session's programmer (lookup "/Session/&lt;name&gt;/Programmer/Scene").</summary>
        public KernelProgrammerScene ProgrammerScene
        {
            get
            {
                lock (listeners)
                    return programmerScene ?? (programmerScene = new KernelProgrammerScene(server, Name));
            }
        }

        private KernelProgrammer Programmer
        {
            get { return KernelProgrammer.Get(server, Name); }
        }

        public IGUIPropertyValue getProgrammerValue(string deviceGroupID, string propertyID) { return Programmer.Value(deviceGroupID, propertyID, false); }
        public IGUIPropertyValue getRelativeProgrammerValue(string deviceGroupID, string propertyID) { return Programmer.Value(deviceGroupID, propertyID, true); }
        public void setProgrammerValue(string deviceGroupID, string propertyID, object value, bool relative)
        {
            value = Programmer.Fanned(deviceGroupID, propertyID, value);
            Programmer.Set(deviceGroupID, propertyID, SceneEntryChangedMessage.EChangeType.VALUE, e =>
            {
                if (relative)
                    e.RelativeValue = value;
                else
                    e.Value = value;
                e.FromPreset = null;
            });
        }
        public void setProgrammerGroupHandling(string deviceGroupID, string propertyID, EPropertyValueGroupHandling value) { Programmer.Set(deviceGroupID, propertyID, SceneEntryChangedMessage.EChangeType.DETAILS, e => e.GroupHandling = value); }
        public void setProgrammerGroupSize(string deviceGroupID, string propertyID, int value) { Programmer.Set(deviceGroupID, propertyID, SceneEntryChangedMessage.EChangeType.DETAILS, e => e.GroupSize = value); }
        public NumericFannedValue getProgrammerFade(string deviceGroupID, string propertyID) { return Programmer.Get(deviceGroupID, propertyID, e => e.Fade); }
        public void setProgrammerFade(string deviceGroupID, string propertyID, NumericFannedValue fade) { Programmer.Set(deviceGroupID, propertyID, SceneEntryChangedMessage.EChangeType.FADE, e => e.Fade = fade); }
        public NumericFannedValue getProgrammerDelay(string deviceGroupID, string propertyID) { return Programmer.Get(deviceGroupID, propertyID, e => e.Delay); }
        public void setProgrammerDelay(string deviceGroupID, string propertyID, NumericFannedValue delay) { Programmer.Set(deviceGroupID, propertyID, SceneEntryChangedMessage.EChangeType.DELAY, e => e.Delay = delay); }

        public object getAttachableParameter(AttachableParameter parameter)
        {
            // the rows of an effect taken out of the programmer read nothing until their grid drops them
            KernelEffect effect = KernelEffects.OwnerOf(server, Name, parameter, false);
            return effect == null ? null : effect.getParameter(parameter);
        }

        public bool setAttachableParameter(AttachableParameter parameter, object value) { return KernelEffects.SetParameter(server, Name, parameter, value); }

        #endregion

        #region Commands and lookups

        public ICommand getCommandInstance(string providerID, string commandName)
        {
            return server.Commands.GetCommand(this, providerID, commandName);
        }

        public ICommand getLookupCommand(string path)
        {
            return server.Commands.GetLookup(this, path);
        }

        /// <summary>A lookup command whose first parameter is the path.</summary>
        public ICommand getLookupCommand()
        {
            return server.Commands.GetLookup(this, null);
        }

        #endregion

        #region Messages

        public ReadOnlyCollection<string> MessageProducers
        {
            get { return KernelCommands.MessagesByProducer.Keys.ToList().AsReadOnly(); }
        }

        public ReadOnlyCollection<string> getProducersMessages(string producerID)
        {
            string[] ids;
            return (KernelCommands.MessagesByProducer.TryGetValue(producerID ?? string.Empty, out ids) ? ids : new string[0]).ToList().AsReadOnly();
        }

        public void registerMessageListener(IMessageListener listener, string producerID, string messageID)
        {
            string key = AbstractMessage.CreateMessageKey(messageID, producerID);
            lock (listeners)
            {
                List<object> list;
                if (!listeners.TryGetValue(key, out list))
                    listeners[key] = list = new List<object>();
                object l = (object)listener ?? GuiListener;
                if (!list.Contains(l))
                    list.Add(l);
            }
        }

        public void deregisterMessageListener(IMessageListener listener, string producerID, string messageID)
        {
            string key = AbstractMessage.CreateMessageKey(messageID, producerID);
            object l = (object)listener ?? GuiListener;
            lock (listeners)
            {
                List<object> list;
                if (listeners.TryGetValue(key, out list))
                {
                    list.Remove(l);
                    if (list.Count == 0)
                        listeners.Remove(key);
                }
                Dictionary<object, MessageFilter> f;
                if (filters.TryGetValue(key, out f))
                    f.Remove(l);
            }
        }

        public void setMessageFilter(MessageFilter filter, IMessageListener listener, string producerID, string messageID)
        {
            if (filter == null)
            {
                removeMessageFilter(listener, producerID, messageID);
                return;
            }
            string key = AbstractMessage.CreateMessageKey(messageID, producerID);
            lock (listeners)
            {
                Dictionary<object, MessageFilter> f;
                if (!filters.TryGetValue(key, out f))
                    filters[key] = f = new Dictionary<object, MessageFilter>();
                f[(object)listener ?? GuiListener] = filter;
            }
        }

        public void removeMessageFilter(IMessageListener listener, string producerID, string messageID)
        {
            string key = AbstractMessage.CreateMessageKey(messageID, producerID);
            lock (listeners)
            {
                Dictionary<object, MessageFilter> f;
                if (filters.TryGetValue(key, out f))
                    f.Remove((object)listener ?? GuiListener);
            }
        }

        /// <summary>True if the GUI of this session registered for messages with this key.</summary>
        public bool IsRegistered(string producerID, string messageID)
        {
            lock (listeners)
                return listeners.ContainsKey(AbstractMessage.CreateMessageKey(messageID, producerID));
        }

        /// <summary>Passes the message to the listeners registered for it whose filter lets it pass.</summary>
        internal void Deliver(IMessage message)
        {
            string key = AbstractMessage.CreateMessageKey(message);
            object[] targets;
            lock (listeners)
            {
                List<object> list;
                if (!listeners.TryGetValue(key, out list))
                    return;
                Dictionary<object, MessageFilter> f;
                filters.TryGetValue(key, out f);
                MessageFilter filter = null;
                targets = list.Where(l => f == null || !f.TryGetValue(l, out filter) || filter.CanPass(message)).ToArray();
            }
            foreach (object target in targets)
            {
                if (target == GuiListener)
                {
                    if (!outbox.IsAddingCompleted)
                        outbox.Add(message);
                }
                else
                {
                    var listener = (IMessageListener)target;
                    ThreadPool.QueueUserWorkItem(_ =>
                    {
                        try
                        {
                            listener.onMessage(message);
                        }
                        catch (Exception e)
                        {
                            server.Log("Listener of session {0} failed on {1}: {2}", Name, message, e.Message);
                        }
                    });
                }
            }
        }

        /// <summary>Sends the queued messages to the GUI in order, as many as are waiting at once.</summary>
        private void DispatchMessages()
        {
            try
            {
                foreach (IMessage first in outbox.GetConsumingEnumerable())
                {
                    var batch = new List<IMessage> { first };
                    IMessage next;
                    while (outbox.TryTake(out next))
                        batch.Add(next);
                    IGUIConnectionManager callback = ConnectionManager;
                    if (callback == null)
                        continue;
                    try
                    {
                        callback.onMessage(batch.ToArray());
                    }
                    catch (Exception e)
                    {
                        server.Log("Could not send {0} message(s) to session {1}: {2}", batch.Count, Name, e.Message);
                    }
                }
            }
            catch (ObjectDisposedException)
            {
            }
        }

        #endregion

        public void Dispose()
        {
            if (!outbox.IsAddingCompleted)
                outbox.CompleteAdding();
            try
            {
                RemotingServices.Disconnect(this);
            }
            catch (Exception)
            {
            }
        }

        public override object InitializeLifetimeService()
        {
            return null;
        }
    }
}
