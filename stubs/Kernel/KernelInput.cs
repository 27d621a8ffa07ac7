// Stand-in for the kernel server (Lumos.exe): its input managers. The kernel stand-in has no input hardware,
// input layers, listeners or banks of its own (its one graph node type is in KernelInputBanks.cs): it holds what the GUI sessions register (their
// input layers, lookup "/InputLayerManager"; their input sources and sinks, lookup "/InputManager" and
// "/Source/<id>", "/Sink/<id>") and passes channel values and sink values between the sessions.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using LumosLIB.Kernel;
using org.symefen.lumos.Kernel.Input;
using org.symefen.lumos.Kernel.Input.v2;
using org.symefen.lumos.Kernel.Input.v2.Bank;
using org.symefen.lumos.Kernel.Messaging.Message;
using org.symefen.lumos.Kernel.Naming;

namespace Lumos.Kernel.StandIn
{
    public sealed class KernelInputLayerManager : MarshalByRefObject, IInputLayerManager
    {
        public const string PRODUCER = "KernelInputLayerManager";
        public const string CHANNEL_CHANGED = "LayerChannelChanged";
        public const string INFORM_REQUIRED = "InformRequired";

        private readonly KernelServer server;
        private readonly object sync = new object();
        private readonly Dictionary<InputID, InputLayerMetadata> layers = new Dictionary<InputID, InputLayerMetadata>();
        /// <summary>The sessions that want the values of a channel.</summary>
        private readonly Dictionary<InputChannelID, HashSet<string>> callbacks = new Dictionary<InputChannelID, HashSet<string>>();
        /// <summary>The channels whose owner sessions were asked to send their values.</summary>
        private readonly HashSet<InputChannelID> informed = new HashSet<InputChannelID>();
        private readonly Dictionary<InputListenerMetadataID, HashSet<InputChannelID>> feedback = new Dictionary<InputListenerMetadataID, HashSet<InputChannelID>>();
        private string learnSession;

        internal KernelInputLayerManager(KernelServer server)
        {
            this.server = server;
        }

        #region Layers of the GUI sessions

        public ReadOnlyCollection<InputLayerMetadata> InputLayers
        {
            get { lock (sync) return layers.Values.ToList().AsReadOnly(); }
        }

        public void registerGuiLayers(InputLayerMetadata[] guiLayers)
        {
            lock (sync)
            {
                foreach (InputLayerMetadata layer in guiLayers ?? new InputLayerMetadata[0])
                    layers[layer.ID] = layer;
                UpdateInforms();
            }
        }

        public void refreshGuiLayers(InputLayerMetadata[] guiLayers)
        {
            registerGuiLayers(guiLayers);
        }

        public void deregisterGuiLayers(InputLayerMetadata[] guiLayers)
        {
            lock (sync)
            {
                foreach (InputLayerMetadata layer in guiLayers ?? new InputLayerMetadata[0])
                    layers.Remove(layer.ID);
                UpdateInforms();
            }
        }

        /// <summary>Forgets the layers, channel callbacks and learning of the session.</summary>
        public void deregisterAllGuiLayers(string sessionName)
        {
            lock (sync)
            {
                foreach (InputID id in layers.Keys.Where(c => c.SessionName == sessionName).ToList())
                    layers.Remove(id);
                foreach (HashSet<string> sessions in callbacks.Values)
                    sessions.Remove(sessionName);
                if (learnSession == sessionName)
                    learnSession = null;
                UpdateInforms();
            }
        }

        public InputLayerMetadata getInputLayerByID(InputID id)
        {
            lock (sync)
            {
                InputLayerMetadata layer;
                return id != null && layers.TryGetValue(id, out layer) ? layer : null;
            }
        }

        public InputChannelMetadata getInputChannelByID(InputChannelID id)
        {
            InputLayerMetadata layer = id == null ? null : getInputLayerByID(id.ParentLayer);
            return layer == null ? null : Flatten(layer.Channels).FirstOrDefault(c => Equals(c.ID, id));
        }

        private static IEnumerable<InputChannelMetadata> Flatten(IEnumerable<InputChannelMetadata> channels)
        {
            return (channels ?? Enumerable.Empty<InputChannelMetadata>()).SelectMany(c => new[] { c }.Concat(Flatten(c.Childs)));
        }

        public bool hasInputLayerRegistered(InputID id)
        {
            return getInputLayerByID(id) != null;
        }

        public bool requestChannel(InputChannelMetadata data)
        {
            return data != null && getInputChannelByID(data.ID) != null;
        }

        #endregion

        #region Channel values between the sessions

        public bool hasChannelCallbackRegistered(InputChannelID id)
        {
            lock (sync)
            {
                HashSet<string> sessions;
                return id != null && callbacks.TryGetValue(id, out sessions) && sessions.Count > 0;
            }
        }

        public void registerGuiCallback(string sessionName, InputChannelID id)
        {
            lock (sync)
            {
                HashSet<string> sessions;
                if (!callbacks.TryGetValue(id, out sessions))
                    callbacks[id] = sessions = new HashSet<string>();
                sessions.Add(sessionName);
                UpdateInforms();
            }
        }

        public void deregisterGuiCallback(string sessionName, InputChannelID id)
        {
            lock (sync)
            {
                HashSet<string> sessions;
                if (callbacks.TryGetValue(id, out sessions) && sessions.Remove(sessionName) && sessions.Count == 0)
                    callbacks.Remove(id);
                UpdateInforms();
            }
        }

        /// <summary>Only one session learns at a time.</summary>
        public bool registerLearnCallback(string sessionName)
        {
            lock (sync)
            {
                if (learnSession != null && learnSession != sessionName)
                    return false;
                learnSession = sessionName;
                UpdateInforms();
                return true;
            }
        }

        public void deregisterLearnCallback(string sessionName)
        {
            lock (sync)
            {
                if (learnSession == sessionName)
                    learnSession = null;
                UpdateInforms();
            }
        }

        /// <summary>A session sends a value of one of its channels: the sessions that want it get it, and so does a learning session.</summary>
        public void channelChangedEvent(InputChannelID id, object newValue)
        {
            string[] targets;
            string learner;
            lock (sync)
            {
                HashSet<string> sessions;
                targets = callbacks.TryGetValue(id, out sessions) ? sessions.ToArray() : new string[0];
                learner = learnSession;
            }
            foreach (string session in targets)
                SendTo(session, new InputChannelChangedMessage(PRODUCER, CHANNEL_CHANGED) { ID = id, NewValue = newValue });
            if (learner != null)
                SendTo(learner, new InputChannelChangedMessage(PRODUCER, CHANNEL_CHANGED) { ID = id, NewValue = newValue, Learn = true });
        }

        /// <summary>
        /// Asks the owner session of each channel that another session wants (a callback, or learning) to send its
        /// values, and tells it when no one wants them any more.
        /// </summary>
        private void UpdateInforms()
        {
            var wanted = new HashSet<InputChannelID>(callbacks.Where(c => c.Value.Count > 0).Select(c => c.Key));
            if (learnSession != null)
                foreach (InputLayerMetadata layer in layers.Values.Where(c => c.ID.SessionName != learnSession))
                    wanted.UnionWith(Flatten(layer.Channels).Where(c => c.IsInputChannel).Select(c => c.ID));
            foreach (InputChannelID id in wanted.Except(informed).ToList())
                Inform(id, true);
            foreach (InputChannelID id in informed.Except(wanted).ToList())
                Inform(id, false);
        }

        private void Inform(InputChannelID id, bool register)
        {
            if (register)
                informed.Add(id);
            else
                informed.Remove(id);
            if (id.ParentLayer != null)
                SendTo(id.ParentLayer.SessionName, new InputChannelInformMessage(PRODUCER, INFORM_REQUIRED) { ID = id, Register = register });
        }

        #endregion

        #region Listeners (the kernel stand-in has none of its own) and feedback

        public ReadOnlyCollection<InputListenerMetadata> InputListeners
        {
            get { return new List<InputListenerMetadata>().AsReadOnly(); }
        }

        public Dictionary<InputListenerMetadata, ReadOnlyCollection<InputChannelMetadata>> LinkedChannels
        {
            get { return new Dictionary<InputListenerMetadata, ReadOnlyCollection<InputChannelMetadata>>(); }
        }

        public ReadOnlyCollection<InputListenerMetadata> linkedListeners(InputChannelMetadata data)
        {
            return new List<InputListenerMetadata>().AsReadOnly();
        }

        public ReadOnlyCollection<InputChannelMetadata> linkedChannels(InputListenerMetadata data)
        {
            return new List<InputChannelMetadata>().AsReadOnly();
        }

        public bool canLinkInputToListener(InputListenerMetadata listener, InputChannelMetadata data)
        {
            return false;
        }

        public bool linkInputToListener(InputListenerMetadata listener, InputChannelMetadata data)
        {
            return false;
        }

        public bool removeInputFromListener(InputListenerMetadata listener, InputChannelMetadata data)
        {
            return false;
        }

        /// <summary>A listener of one session wants to give feedback to a channel of another: the channel's owner is told.</summary>
        public void registerListenerFeedback(InputListenerMetadata meta, InputChannelMetadata channel)
        {
            if (meta == null || channel == null)
                return;
            lock (sync)
            {
                HashSet<InputChannelID> channels;
                if (!feedback.TryGetValue(meta.ID, out channels))
                    feedback[meta.ID] = channels = new HashSet<InputChannelID>();
                channels.Add(channel.ID);
            }
            SendFeedbackInform(meta.ID, channel.ID, AbstractChangedMessage.EChangeType.ADDED);
        }

        public void deregisterListenerFeedback(InputListenerMetadata meta, InputChannelMetadata channel)
        {
            if (meta == null || channel == null)
                return;
            lock (sync)
            {
                HashSet<InputChannelID> channels;
                if (feedback.TryGetValue(meta.ID, out channels) && channels.Remove(channel.ID) && channels.Count == 0)
                    feedback.Remove(meta.ID);
            }
            SendFeedbackInform(meta.ID, channel.ID, AbstractChangedMessage.EChangeType.REMOVED);
        }

        /// <summary>Passes the listener's feedback value to the owners of the channels it gives feedback to.</summary>
        public void sendFeedback(InputListenerMetadata meta, object newValue)
        {
            if (meta == null)
                return;
            string[] owners;
            lock (sync)
            {
                HashSet<InputChannelID> channels;
                owners = feedback.TryGetValue(meta.ID, out channels)
                    ? channels.Where(c => c.ParentLayer != null).Select(c => c.ParentLayer.SessionName).Distinct().ToArray()
                    : new string[0];
            }
            foreach (string owner in owners)
                SendTo(owner, new InputListenerFeedbackChangedMessage(PRODUCER, CHANNEL_CHANGED) { ListenerMetadataID = meta.ID, NewValue = newValue });
        }

        private void SendFeedbackInform(InputListenerMetadataID listener, InputChannelID channel, AbstractChangedMessage.EChangeType type)
        {
            if (channel.ParentLayer != null)
                SendTo(channel.ParentLayer.SessionName, new InputListenerFeedbackInformMessage(PRODUCER, INFORM_REQUIRED) { ListenerMetadataID = listener, InputChannelID = channel, Type = type });
        }

        #endregion

        private void SendTo(string sessionName, IMessage message)
        {
            KernelSession session = server.Sessions.FirstOrDefault(c => c.Name == sessionName);
            if (session != null)
                session.Deliver(message);
        }

        public override object InitializeLifetimeService()
        {
            return null;
        }
    }

    /// <summary>The kernel's input manager: it holds the proxies of the sources and sinks the GUI sessions register.</summary>
    public sealed class KernelInputManager : MarshalByRefObject, IKernelInputManager
    {
        public const string PRODUCER = "KernelInputManager";
        public const string SINK_CHANGED = "InputSinkChanged";

        private readonly KernelServer server;
        private readonly Dictionary<string, GuiSourceProxy> sources = new Dictionary<string, GuiSourceProxy>();
        private readonly Dictionary<string, GuiSinkProxy> sinks = new Dictionary<string, GuiSinkProxy>();

        internal KernelInputManager(KernelServer server)
        {
            this.server = server;
        }

        // The kernel stand-in has no input classes of its own.
        public IEnumerable<IInputClassProvider> RegisteredInputClassProviders
        {
            get { return new IInputClassProvider[0]; }
        }

        /// <summary>The node types the stand-in offers (KernelInputBanks.cs).</summary>
        public IEnumerable<NodeMetadata> AvailableNodes
        {
            get { return KernelNode.Types; }
        }

        /// <summary>The banks of the loaded project (KernelInputBanks.cs).</summary>
        public IEnumerable<IGUIBank> RegisteredBanks
        {
            get
            {
                InputBanks banks = InputBanks.Of(server);
                if (banks == null)
                    return new IGUIBank[0];
                lock (banks.Banks)
                    return banks.Banks.Cast<IGUIBank>().ToList();
            }
        }

        /// <summary>Gets the values the sources produce (source ID, value).</summary>
        internal Action<string, object> SourceValue;

        public IEnumerable<string> RegisteredSourceIDs
        {
            get { lock (sources) return sources.Keys.ToArray(); }
        }

        public IEnumerable<string> RegisteredSinkIDs
        {
            get { lock (sinks) return sinks.Keys.ToArray(); }
        }

        /// <summary>The source of this ID (lookup "/Source/&lt;id&gt;"), or null.</summary>
        public IInputSource GetSource(string id)
        {
            GuiSourceProxy source;
            lock (sources)
                return sources.TryGetValue(id, out source) ? source : null;
        }

        /// <summary>The sink of this ID (lookup "/Sink/&lt;id&gt;"), or null.</summary>
        public IInputSink GetSink(string id)
        {
            GuiSinkProxy sink;
            lock (sinks)
                return sinks.TryGetValue(id, out sink) ? sink : null;
        }

        /// <summary>A session registers one of its sources; a source of the same ID registered before is replaced.</summary>
        public IInputSourceProxy RegisterSourceProxy(string id, string displayName, ParameterCategory category, string sessionName)
        {
            var proxy = new GuiSourceProxy(id, displayName, category, sessionName);
            proxy.ValueProduced += (s, e) => SourceValue?.Invoke(id, e.NewValue);
            lock (sources)
            {
                GuiSourceProxy old;
                if (sources.TryGetValue(id, out old))
                    old.Dispose();
                sources[id] = proxy;
            }
            return proxy;
        }

        public IInputSinkProxy RegisterSinkProxy(string id, string displayName, ParameterCategory category, string sessionName)
        {
            var proxy = new GuiSinkProxy(this, id, displayName, category, sessionName);
            lock (sinks)
            {
                GuiSinkProxy old;
                if (sinks.TryGetValue(id, out old))
                    old.Dispose();
                sinks[id] = proxy;
            }
            return proxy;
        }

        /// <summary>Removes the source if the session registered it.</summary>
        public void UnRegisterSourceProxy(string id, string sessionName)
        {
            lock (sources)
            {
                GuiSourceProxy source;
                if (sources.TryGetValue(id, out source) && source.SessionName == sessionName)
                {
                    sources.Remove(id);
                    source.Dispose();
                }
            }
        }

        public void UnRegisterSinkProxy(string id, string sessionName)
        {
            lock (sinks)
            {
                GuiSinkProxy sink;
                if (sinks.TryGetValue(id, out sink) && sink.SessionName == sessionName)
                {
                    sinks.Remove(id);
                    sink.Dispose();
                }
            }
        }

        /// <summary>Removes the sources and sinks of a closed session.</summary>
        internal void RemoveSession(string sessionName)
        {
            foreach (string id in RegisteredSourceIDs.ToArray())
                UnRegisterSourceProxy(id, sessionName);
            foreach (string id in RegisteredSinkIDs.ToArray())
                UnRegisterSinkProxy(id, sessionName);
        }

        /// <summary>Hands a value to the GUI session that owns the sink (its InputManager passes it to the sink).</summary>
        internal bool SendToSink(GuiSinkProxy sink, object value)
        {
            KernelSession session = server.Sessions.FirstOrDefault(c => c.Name == sink.SessionName);
            if (session == null)
                return false;
            // The GUI's InputManager hands the value of a message of the type NameChanged to its sink.
            session.Deliver(new InputSinkChangedMessage(PRODUCER, SINK_CHANGED) { SinkID = sink.ID, Value = value, Type = AbstractChangedMessage.EChangeType.NameChanged });
            return true;
        }

        public override object InitializeLifetimeService()
        {
            return null;
        }
    }

    /// <summary>What the kernel keeps of a source or sink of a GUI session: what the session sets.</summary>
    internal static class ProxyState
    {
        public static void Changed(Action<PropertyChangedEventArgs> raise, string property, object value)
        {
            try
            {
                raise(new PropertyChangedEventArgs(property, value));
            }
            catch (Exception)
            {
                // A subscriber that is gone doesn't stop the change.
            }
        }
    }

    public sealed class GuiSourceProxy : AbstractInputSource, IInputSourceProxy
    {
        private string displayName;
        private ParameterCategory category;
        private EWellKnownInputType ioType;
        private EWellKnownInputType[] additionalTypes = new EWellKnownInputType[0];
        private object min, max;

        internal GuiSourceProxy(string id, string displayName, ParameterCategory category, string sessionName)
            : base(id, displayName, category)
        {
            this.displayName = displayName;
            this.category = category;
            SessionName = sessionName;
            AutofireChangedEvent = true;
        }

        public string SessionName { get; private set; }

        public override EWellKnownInputType AutoGraphIOType { get { return ioType; } }
        public override EWellKnownInputType[] AdditionallySupportedIOTypes { get { return additionalTypes; } }
        public override object Min { get { return min; } }
        public override object Max { get { return max; } }
        protected override string DisplayNameHook() { return displayName; }
        protected override ParameterCategory CategoryHook() { return category; }

        public void SetAutoGraphIOType(EWellKnownInputType type) { ioType = type; }
        public void SetAdditionallySupportedIOTypes(EWellKnownInputType[] types) { additionalTypes = types ?? new EWellKnownInputType[0]; }
        public void SetMin(object value) { min = value; }
        public void SetMax(object value) { max = value; }

        public void SetCurrentValue(object value, string sessionName)
        {
            CurrentValue = value;
        }

        public void SetDisplayName(string name)
        {
            displayName = name;
            ProxyState.Changed(OnPropertyChanged, "DisplayName", name);
        }

        public void SetCategory(ParameterCategory value)
        {
            category = value;
            ProxyState.Changed(OnPropertyChanged, "Category", value);
        }
    }

    public sealed class GuiSinkProxy : AbstractInputSink, IInputSinkProxy
    {
        private readonly KernelInputManager manager;
        private string displayName;
        private ParameterCategory category;
        private EWellKnownInputType ioType;
        private EWellKnownInputType[] additionalTypes = new EWellKnownInputType[0];
        private object min, max;

        internal GuiSinkProxy(KernelInputManager manager, string id, string displayName, ParameterCategory category, string sessionName)
            : base(id, displayName, category)
        {
            this.manager = manager;
            this.displayName = displayName;
            this.category = category;
            SessionName = sessionName;
        }

        public string SessionName { get; private set; }

        public override EWellKnownInputType AutoGraphIOType { get { return ioType; } }
        public override EWellKnownInputType[] AdditionallySupportedIOTypes { get { return additionalTypes; } }
        public override object Min { get { return min; } }
        public override object Max { get { return max; } }
        protected override string DisplayNameHook() { return displayName; }
        protected override ParameterCategory CategoryHook() { return category; }

        public void SetAutoGraphIOType(EWellKnownInputType type) { ioType = type; }
        public void SetAdditionallySupportedIOTypes(EWellKnownInputType[] types) { additionalTypes = types ?? new EWellKnownInputType[0]; }
        public void SetMin(object value) { min = value; }
        public void SetMax(object value) { max = value; }

        public void SetDisplayName(string name)
        {
            displayName = name;
            ProxyState.Changed(OnPropertyChanged, "DisplayName", name);
        }

        public void SetCategory(ParameterCategory value)
        {
            category = value;
            ProxyState.Changed(OnPropertyChanged, "Category", value);
        }

        /// <summary>The last value handed to the sink.</summary>
        public object LastValue { get; private set; }

        public override bool UpdateValue(object newValue)
        {
            LastValue = newValue;
            return !IsDisposed && manager.SendToSink(this, newValue);
        }
    }
}
