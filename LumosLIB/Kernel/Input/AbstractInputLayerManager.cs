/*
 * Keeps the input layers registered in this process, the registered listeners, the links from
 * listeners to layer channels, callbacks per channel and feedback channels per listener, all
 * behind one lock. When a registered layer reports a channel value, it goes to the learn record
 * while a learn callback is set, and otherwise to that channel's callbacks. Links are written to
 * and read from a managed tree. Loaded links whose listener or channel is not known yet wait in a
 * pending list until refreshPreloadedListeners finds both. Subclasses supply the session name,
 * graph manager, feedback entry points and how listener IDs are saved.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using org.symefen.lumos.Kernel.Exceptions;
using org.symefen.lumos.Kernel.Input.Graph;
using org.symefen.lumos.Kernel.Resource;
using org.symefen.lumos.Kernel.Run;

namespace org.symefen.lumos.Kernel.Input
{
    /// <summary>
    /// Keeps the input layers of this process, the listeners, which listener is linked to which
    /// channel and the callbacks that receive channel values. One learn callback at a time receives
    /// the values of all channels instead.
    /// </summary>
    public abstract class AbstractInputLayerManager : AbstractManagerAndService
    {
        /// <summary>
        /// One callback on a channel; Listener identifies the entry, so registering again for the
        /// same listener replaces it.
        /// </summary>
        private class CallbackEntry
        {
            public InputLayerChangedCallback Callback;
            public InputListenerMetadata Listener;
            public bool InternalManaged;
        }

        /// <summary>
        /// Guards every collection below and LearnCallback; collections are copied under it before
        /// callbacks run or callers get them.
        /// </summary>
        private readonly object _lock = new object();
        private readonly Dictionary<InputID, IInputLayer> _layers = new Dictionary<InputID, IInputLayer>();
        private readonly List<InputListenerMetadata> _listeners = new List<InputListenerMetadata>();
        /// <summary>
        /// A channel key stays only while its list has an entry: register always adds one, and
        /// deregister drops the key once the list is empty.
        /// </summary>
        private readonly Dictionary<InputChannelID, List<CallbackEntry>> _callbacks = new Dictionary<InputChannelID, List<CallbackEntry>>();
        /// <summary>
        /// Each listener's channels, without duplicates; a listener whose last link goes is removed
        /// from the map.
        /// </summary>
        private readonly Dictionary<InputListenerMetadata, List<InputChannelMetadata>> _links = new Dictionary<InputListenerMetadata, List<InputChannelMetadata>>();
        private readonly Dictionary<InputListenerMetadata, HashSet<InputChannelMetadata>> _feedback = new Dictionary<InputListenerMetadata, HashSet<InputChannelMetadata>>();
        /// <summary>
        /// One record per channel seen while learning, emptied whenever a learn callback is put or
        /// released.
        /// </summary>
        private readonly Dictionary<InputChannelID, ChannelLearnBag> _learn = new Dictionary<InputChannelID, ChannelLearnBag>();

        public abstract string SessionName { get; }

        protected abstract IGraphManager GraphManager { get; }

        protected InputLayerLearnCallback LearnCallback { get; private set; }

        /// <summary>The channels seen since the learn callback was put.</summary>
        protected IEnumerable<ChannelLearnBag> LearnMetadatas
        {
            get { lock (_lock) return _learn.Values.ToList(); }
        }

        public virtual ReadOnlyCollection<InputLayerMetadata> InputLayers
        {
            get { lock (_lock) return _layers.Values.Select(l => l.Metadata).ToList().AsReadOnly(); }
        }

        public virtual ReadOnlyCollection<InputListenerMetadata> InputListeners
        {
            get { lock (_lock) return _listeners.ToList().AsReadOnly(); }
        }

        public virtual Dictionary<InputListenerMetadata, ReadOnlyCollection<InputChannelMetadata>> LinkedChannels
        {
            // The map and each list are new copies, but the metadata objects in them are the same
            // instances.
            get { lock (_lock) return _links.ToDictionary(k => k.Key, v => v.Value.ToList().AsReadOnly()); }
        }

        public virtual InputLayerMetadata getInputLayerByID(InputID id)
        {
            IInputLayer l;
            // A null id gives null instead of reaching TryGetValue.
            lock (_lock) return id != null && _layers.TryGetValue(id, out l) ? l.Metadata : null;
        }

        public virtual InputChannelMetadata getInputChannelByID(InputChannelID id)
        {
            // Finds the parent layer by ParentLayer, then searches its whole channel tree,
            // children included, for the first matching ID.
            var layer = id == null ? null : getInputLayerByID(id.ParentLayer);
            return layer == null ? null : Flatten(layer.Channels).FirstOrDefault(c => Equals(c.ID, id));
        }

        /// <summary>
        /// Pre-order walk: each channel, then its whole Childs subtree, before the next sibling.
        /// </summary>
        private static IEnumerable<InputChannelMetadata> Flatten(IEnumerable<InputChannelMetadata> channels)
        {
            foreach (var c in channels)
            {
                yield return c;
                foreach (var s in Flatten(c.Childs)) yield return s;
            }
        }

        public virtual bool hasInputLayerRegistered(InputID id)
        {
            lock (_lock) return id != null && _layers.ContainsKey(id);
        }

        public virtual bool registerInputLayer(IInputLayer layer)
        {
            if (layer == null) return false;
            // The key is read from Metadata now and again when deregistering, so a layer's
            // metadata ID must stay the same while registered.
            var id = layer.Metadata.ID;
            lock (_lock)
            {
                // A second registration of the same ID returns false and does not subscribe again.
                if (_layers.ContainsKey(id)) return false;
                _layers[id] = layer;
            }
            layer.Changed += OnLayerChannelChanged;
            return true;
        }

        public virtual bool deregisterInputLayer(IInputLayer layer)
        {
            if (layer == null) return false;
            lock (_lock)
            {
                // A layer that is not registered is not unsubscribed.
                if (!_layers.Remove(layer.Metadata.ID)) return false;
            }
            layer.Changed -= OnLayerChannelChanged;
            return true;
        }

        private void OnLayerChannelChanged(IInputChannel sender, object newValue)
        {
            // A value goes to the learn record or to the callbacks, never to both.
            if (!sendInfoToLearnDelegate(sender.ID, newValue))
                sendInfoToCallback(sender.ID, newValue);
        }

        public bool registerInputListener(InputListenerMetadata listener)
        {
            lock (_lock)
            {
                // Null or duplicate listeners, by the metadata's own equality, return false.
                if (listener == null || _listeners.Contains(listener)) return false;
                _listeners.Add(listener);
                return true;
            }
        }

        public bool deregisterInputListener(InputListenerMetadata listener)
        {
            lock (_lock)
            {
                // The listener's links are dropped even when the listener itself was not in the
                // list.
                _links.Remove(listener);
                return _listeners.Remove(listener);
            }
        }

        protected bool hasInputListenerRegistered(InputID listenerID)
        {
            // Matches only the ListenerID part of each entry's ID, so one listener may own several
            // entries.
            lock (_lock) return _listeners.Any(l => l.ID != null && Equals(l.ID.ListenerID, listenerID));
        }

        /// <summary>The top-level listener entries (of <see cref="InputListeners"/>) that belong to the listener <paramref name="listenerID"/>.</summary>
        public virtual IEnumerable<InputListenerMetadata> getRootInputListenersByID(InputID listenerID)
        {
            // Filters the copy from InputListeners, so the lock is not held while filtering.
            return InputListeners.Where(l => l.ID != null && Equals(l.ID.ListenerID, listenerID)).ToList();
        }

        /// <summary>The registered listener entry (or child entry) with the given metadata ID, or null.</summary>
        protected InputListenerMetadata getInputListenerByID(string metadataID)
        {
            // Searches child entries too and returns the first match by MetadataID string.
            lock (_lock) return FlattenListeners(_listeners).FirstOrDefault(l => l.ID != null && l.ID.MetadataID == metadataID);
        }

        private static IEnumerable<InputListenerMetadata> FlattenListeners(IEnumerable<InputListenerMetadata> listeners)
        {
            foreach (var l in listeners)
            {
                yield return l;
                foreach (var c in FlattenListeners(l.Children)) yield return c;
            }
        }

        public virtual bool hasChannelCallbackRegistered(InputChannelID layerChannelID)
        {
            lock (_lock) return layerChannelID != null && _callbacks.ContainsKey(layerChannelID);
        }

        /// <summary>BIND_KERNEL when this is the first callback of the channel.</summary>
        protected virtual CallbackRegisterState registerChannelCallback(InputChannelID layerChannelID, InputLayerChangedCallback cb, InputListenerMetadata listener, bool internalManaged)
        {
            lock (_lock)
            {
                List<CallbackEntry> list;
                var first = !_callbacks.TryGetValue(layerChannelID, out list);
                if (first) _callbacks[layerChannelID] = list = new List<CallbackEntry>();
                // Keeps one entry per listener: for a channel, a first listener gets BIND_KERNEL,
                // a second gets NONE, and the first registering again replaces its entry and gets
                // NONE.
                list.RemoveAll(e => Equals(e.Listener, listener));
                list.Add(new CallbackEntry { Callback = cb, Listener = listener, InternalManaged = internalManaged });
                return first ? CallbackRegisterState.BIND_KERNEL : CallbackRegisterState.NONE;
            }
        }

        /// <summary>UNBIND_KERNEL when the last callback of the channel was removed.</summary>
        protected virtual CallbackRegisterState deregisterChannelCallback(InputChannelID layerChannelID, InputListenerMetadata listener)
        {
            lock (_lock)
            {
                List<CallbackEntry> list;
                // An unknown channel returns NONE.
                if (!_callbacks.TryGetValue(layerChannelID, out list)) return CallbackRegisterState.NONE;
                list.RemoveAll(e => Equals(e.Listener, listener));
                // With two listeners, the first deregistration returns NONE here; the second
                // empties the list, removes the key and returns UNBIND_KERNEL.
                if (list.Count > 0) return CallbackRegisterState.NONE;
                _callbacks.Remove(layerChannelID);
                return CallbackRegisterState.UNBIND_KERNEL;
            }
        }

        /// <summary>Hands a channel value to the callbacks of the channel; true if one took it.</summary>
        protected bool sendInfoToCallback(InputChannelID id, object newValue)
        {
            List<CallbackEntry> list;
            lock (_lock)
            {
                if (id == null || !_callbacks.TryGetValue(id, out list)) return false;
                // Copied so the callbacks run outside the lock and may register or deregister
                // callbacks themselves.
                list = list.ToList();
            }
            bool any = false;
            foreach (var e in list)
            {
                try
                {
                    // The |= operator calls every callback, even after one has returned true.
                    any |= e.Callback(id, newValue);
                }
                catch (Exception ex)
                {
                    // A throwing callback is logged and counts as not taking the value; the rest
                    // still run.
                    log.Warn("Input callback for {0} failed", ex, id);
                }
            }
            return any;
        }

        /// <summary>A layer channel of this process is wanted by someone: true if it is known here.</summary>
        public virtual bool requestChannel(InputChannelMetadata data)
        {
            // True only for a channel found in a layer registered in this process.
            return data != null && getInputChannelByID(data.ID) != null;
        }

        public virtual bool putLearnCallback(InputLayerLearnCallback cb)
        {
            lock (_lock)
            {
                // Only one learn callback at a time: another put fails until releaseLearnCallback,
                // and each new one starts with an empty record.
                if (cb == null || LearnCallback != null) return false;
                _learn.Clear();
                LearnCallback = cb;
                return true;
            }
        }

        protected virtual bool releaseLearnCallback()
        {
            lock (_lock)
            {
                if (LearnCallback == null) return false;
                LearnCallback = null;
                _learn.Clear();
                return true;
            }
        }

        /// <summary>While learning, records the channel's movement; true if a learn callback took the value.</summary>
        protected virtual bool sendInfoToLearnDelegate(InputChannelID id, object newValue)
        {
            lock (_lock)
            {
                // Without a learn callback this returns false, so OnLayerChannelChanged passes the
                // value to the callbacks instead.
                if (LearnCallback == null || id == null) return false;
                ChannelLearnBag bag;
                if (!_learn.TryGetValue(id, out bag))
                {
                    // A channel not found in a registered layer gets metadata built from its ID
                    // alone, and CanLink comes from that metadata.
                    var meta = getInputChannelByID(id) ?? new InputChannelMetadata(id, id.ChannelID, true, null);
                    _learn[id] = bag = new ChannelLearnBag(meta) { FirstValue = newValue, CanLink = meta.IsInputChannel };
                }
                bag.LastValue = newValue;
                double a, b;
                // Change is the largest distance from the first value, not from the previous one:
                // first 0.2, then 0.9 gives 0.7, and a later 0.5 keeps 0.7. Non-numeric values
                // count 1 once they differ from the first.
                if (TryDouble(bag.FirstValue, out a) && TryDouble(newValue, out b))
                    bag.Change = Math.Max(bag.Change, Math.Abs(b - a));
                else if (!Equals(bag.FirstValue, newValue))
                    bag.Change = Math.Max(bag.Change, 1);
                // Always true while learning, so no channel callback sees the value.
                return true;
            }
        }

        /// <summary>
        /// Null and strings never count as numbers, so "3" takes the equality branch; bools
        /// convert, so false then true gives a change of 1.
        /// </summary>
        private static bool TryDouble(object o, out double d)
        {
            d = 0;
            if (o == null || o is string) return false;
            try { d = Convert.ToDouble(o); return true; }
            catch (Exception) { return false; }
        }

        public virtual ReadOnlyCollection<InputListenerMetadata> linkedListeners(InputChannelMetadata data)
        {
            // Scans every listener's list and compares channels by equality.
            lock (_lock) return _links.Where(l => l.Value.Contains(data)).Select(l => l.Key).ToList().AsReadOnly();
        }

        public virtual ReadOnlyCollection<InputChannelMetadata> linkedChannels(InputListenerMetadata data)
        {
            List<InputChannelMetadata> l;
            // Null or unlinked listeners get an empty list, never null.
            lock (_lock) return (data != null && _links.TryGetValue(data, out l) ? l.ToList() : new List<InputChannelMetadata>()).AsReadOnly();
        }

        public virtual bool canLinkInputToListener(InputListenerMetadata listener, InputChannelMetadata data)
        {
            // Requires a listener that can listen and is registered, an input channel, and the
            // channel's layer registered here; hasInputLayerRegistered takes the same lock again,
            // which Monitor allows on one thread.
            lock (_lock)
                return listener != null && data != null && listener.CanListen && data.IsInputChannel
                       && _listeners.Contains(listener) && hasInputLayerRegistered(data.ID.ParentLayer);
        }

        public virtual bool linkInputToListener(InputListenerMetadata listener, InputChannelMetadata data)
        {
            lock (_lock)
            {
                // Checking and inserting under one lock means nothing can change between them.
                if (!canLinkInputToListener(listener, data)) return false;
                List<InputChannelMetadata> l;
                if (!_links.TryGetValue(listener, out l)) _links[listener] = l = new List<InputChannelMetadata>();
                // A link that already exists returns false.
                if (l.Contains(data)) return false;
                l.Add(data);
                return true;
            }
        }

        public virtual bool removeInputFromListener(InputListenerMetadata listener, InputChannelMetadata data)
        {
            lock (_lock)
            {
                List<InputChannelMetadata> l;
                if (listener == null || !_links.TryGetValue(listener, out l) || !l.Remove(data)) return false;
                // Removing the empty list keeps only listeners that have links in the map.
                if (l.Count == 0) _links.Remove(listener);
                return true;
            }
        }

        // ---------- saved links ----------

        /// <summary>A loaded link whose listener or channel is not known yet.</summary>
        private class PendingLink
        {
            public InputListenerMetadataID Listener;
            public InputChannelID Channel;
            /// <summary>
            /// The loaded tree item, kept for loadFakeID and to be written back unchanged while
            /// pending.
            /// </summary>
            public ManagedTreeItem Item;
            public int FileVersion;
        }

        private readonly List<PendingLink> _pending = new List<PendingLink>();
        /// <summary>
        /// Layers read by loadSpecialLayersFromManagedTree.
        /// </summary>
        private readonly List<InputLayerMetadata> _specialLayers = new List<InputLayerMetadata>();

        /// <summary>Writes every link (one child "Link" per listener and channel) and the loaded links still waiting.</summary>
        protected void saveToManagedTree(ManagedTreeItem item)
        {
            List<KeyValuePair<InputListenerMetadata, InputChannelMetadata>> links;
            List<PendingLink> pending;
            lock (_lock)
            {
                // Pairs each listener with each of its channels under the lock; the tree is
                // written outside it.
                links = _links.SelectMany(l => l.Value.Select(c => new KeyValuePair<InputListenerMetadata, InputChannelMetadata>(l.Key, c))).ToList();
                pending = _pending.ToList();
            }
            foreach (var link in links)
            {
                var li = item.AddChild("Link");
                li.setValue("ListenerID", link.Key.ID.ListenerID.ID);
                li.setValue("ListenerSession", link.Key.ID.ListenerID.SessionName);
                li.setValue("MetadataID", link.Key.ID.MetadataID);
                li.setValue("LayerID", link.Value.ID.ParentLayer.ID);
                li.setValue("LayerSession", link.Value.ID.ParentLayer.SessionName);
                li.setValue("ChannelID", link.Value.ID.ChannelID);
                // The subclass adds its own listener data to the same Link child.
                saveFakeID(link.Key, li);
            }
            foreach (var p in pending)
                item.AddChild(p.Item.Clone());
        }

        /// <summary>
        /// Reads the links written by <see cref="saveToManagedTree"/> and makes those whose listener and channel are
        /// known; the others wait for <see cref="refreshPreloadedListeners"/>.
        /// </summary>
        /// <exception cref="ItemLoadException">if a link lacks a value</exception>
        protected void loadFromManagedTree(ManagedTreeItem item, int fileVersion)
        {
            foreach (var li in item.GetChildren("Link").ToList())
            {
                PendingLink p;
                try
                {
                    // ListenerID, MetadataID, LayerID and ChannelID are required; the two session
                    // values default to null.
                    p = new PendingLink
                    {
                        Listener = new InputListenerMetadataID(new InputID(li.getValue<string>("ListenerID"), li.getValueOrDefault<string>("ListenerSession", null)), li.getValue<string>("MetadataID")),
                        Channel = new InputChannelID(new InputID(li.getValue<string>("LayerID"), li.getValueOrDefault<string>("LayerSession", null)), li.getValue<string>("ChannelID")),
                        Item = li,
                        FileVersion = fileVersion
                    };
                }
                catch (Exception e) when (e is KeyNotFoundException || e is InvalidCastException)
                {
                    // Links read before the bad one are already pending and stay there.
                    throw new ItemLoadException("Corrupt input link " + li, e);
                }
                lock (_lock) _pending.Add(p);
            }
            // Links whose listener and channel are already known are made at once.
            refreshPreloadedListeners();
        }

        /// <summary>Makes the loaded links whose listener and channel are known by now.</summary>
        protected void refreshPreloadedListeners()
        {
            List<PendingLink> todo;
            lock (_lock) todo = _pending.ToList();
            if (todo.Count == 0)
                return;
            // Child listener entries are included, since a saved link may name one; a null
            // InputListeners counts as empty.
            var listeners = FlattenListeners(InputListeners ?? new List<InputListenerMetadata>().AsReadOnly()).ToList();
            foreach (var p in todo)
            {
                // Matches the full ID, listener and metadata ID together.
                var listener = listeners.FirstOrDefault(l => Equals(l.ID, p.Listener));
                var channel = listener == null ? null : getInputChannelByID(p.Channel);
                // The link stays pending while its listener is missing or its channel is not in a
                // registered layer.
                if (channel == null)
                    continue;
                // Removed before linking, so if linkInputToListener then refuses, for example
                // because the listener cannot listen, the link is dropped rather than kept.
                lock (_lock) _pending.Remove(p);
                // The subclass reads its data with the file version the link was loaded with,
                // before the link is made.
                loadFakeID(listener, p.Item, p.FileVersion);
                linkInputToListener(listener, channel);
            }
        }

        /// <summary>Forgets the links of the closed project, made or still waiting.</summary>
        protected void CloseProject()
        {
            lock (_lock)
            {
                // Only links are cleared; layers, listeners, callbacks, feedback and special
                // layers stay.
                _links.Clear();
                _pending.Clear();
            }
        }

        /// <summary>The layers of this process as known from the last run (see <see cref="saveSpecialLayersToManagedTree"/>) and since.</summary>
        protected ReadOnlyCollection<InputLayerMetadata> SpecialLayers
        {
            get
            {
                // Saved layers not registered now come first, then the registered ones; a
                // registered layer with a saved ID replaces the saved entry.
                lock (_lock)
                    return _specialLayers.Where(c => !_layers.ContainsKey(c.ID)).Concat(_layers.Values.Select(l => l.Metadata)).ToList().AsReadOnly();
            }
        }

        /// <summary>Writes the layers of this process (ID, session and name; one child "Layer" each).</summary>
        protected void saveSpecialLayersToManagedTree(ManagedTreeItem item)
        {
            // Saved layers that were not registered this run are written again, so they are not
            // lost.
            foreach (var layer in SpecialLayers)
            {
                var li = item.AddChild("Layer");
                li.setValue("ID", layer.ID.ID);
                li.setValue("Session", layer.ID.SessionName);
                li.setValue("Name", layer.Name);
            }
        }

        /// <exception cref="ItemLoadException">if a layer lacks its ID</exception>
        protected void loadSpecialLayersFromManagedTree(ManagedTreeItem item)
        {
            var read = new List<InputLayerMetadata>();
            foreach (var li in item.GetChildren("Layer"))
            {
                var id = li.getValueOrDefault<string>("ID", null);
                // One bad entry throws before _specialLayers is touched, so the previous list
                // stays as it was.
                if (id == null)
                    throw new ItemLoadException("Input layer without ID in " + item.Name);
                // The name defaults to the ID, and saved layers carry no channels.
                read.Add(new InputLayerMetadata(new InputID(id, li.getValueOrDefault<string>("Session", null)), li.getValueOrDefault<string>("Name", id), new InputChannelMetadata[0]));
            }
            lock (_lock)
            {
                _specialLayers.Clear();
                _specialLayers.AddRange(read);
            }
        }

        /// <summary>
        /// Reads the subclass's data for a listener from the link item that saveFakeID wrote.
        /// </summary>
        protected abstract void loadFakeID(InputListenerMetadata meta, ManagedTreeItem item, int fileVersion);

        protected abstract void saveFakeID(InputListenerMetadata meta, ManagedTreeItem item);

        public abstract void registerListenerFeedback(InputListenerMetadata meta, InputChannelMetadata c);

        public abstract void deregisterListenerFeedback(InputListenerMetadata meta, InputChannelMetadata c);

        public abstract void sendFeedback(InputListenerMetadata meta, object newValue);

        /// <summary>Feedback of a listener goes to the given channel, if the channel is local; false otherwise.</summary>
        protected bool registerListenerFeedbackInternal(InputListenerMetadata meta, InputChannelMetadata c)
        {
            lock (_lock)
            {
                // Feedback is kept only for channels of layers registered here; adding an existing
                // channel still returns true.
                if (meta == null || c == null || !hasInputLayerRegistered(c.ID.ParentLayer)) return false;
                HashSet<InputChannelMetadata> set;
                if (!_feedback.TryGetValue(meta, out set)) _feedback[meta] = set = new HashSet<InputChannelMetadata>();
                set.Add(c);
                return true;
            }
        }

        protected bool deregisterListenerFeedbackInternal(InputListenerMetadata meta, InputChannelMetadata c)
        {
            lock (_lock)
            {
                HashSet<InputChannelMetadata> set;
                if (meta == null || !_feedback.TryGetValue(meta, out set) || !set.Remove(c)) return false;
                // A listener's last feedback channel removes its set, as with _links.
                if (set.Count == 0) _feedback.Remove(meta);
                return true;
            }
        }

        /// <summary>
        /// Feedback of a listener with local feedback channels. The layers of this process have no way
        /// to show a value, so this reports false and the caller passes the value on.
        /// </summary>
        protected bool sendFeedbackInternal(InputListenerMetadata meta, object newValue)
        {
            // Always false, so the caller always passes the value on.
            return false;
        }
    }
}
