/*
 * Keeps registries of sources and sinks keyed by ID, each dictionary guarded by a lock on itself.
 * Register refuses an element whose ID is already present. Unregister removes an element only if
 * it is the very instance registered, and may dispose it afterwards outside the lock. The listing
 * properties hand out copied lists. The class-provider, bank and node lists stay empty unless a
 * subclass overrides them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using org.symefen.lumos.Kernel.Input.v2.Bank;
using org.symefen.lumos.Kernel.Run;

namespace org.symefen.lumos.Kernel.Input.v2
{
    /// <summary>Keeps the input sources and sinks of this process, each ID once.</summary>
    public abstract class AbstractInputManager : AbstractManagerAndService, IGUIInputManager
    {
        private readonly Dictionary<string, IInputSource> _sources = new Dictionary<string, IInputSource>();
        private readonly Dictionary<string, IInputSink> _sinks = new Dictionary<string, IInputSink>();

        public virtual IEnumerable<IInputSource> RegisteredSources
        {
            // The list is copied under the lock, so callers can enumerate it while other threads
            // register or unregister.
            get { lock (_sources) return _sources.Values.ToList(); }
        }

        public virtual IEnumerable<IInputSink> RegisteredSinks
        {
            get { lock (_sinks) return _sinks.Values.ToList(); }
        }

        public virtual IEnumerable<string> RegisteredSourceIDs
        {
            // Built from the copied list, so this sequence of IDs is a snapshot too.
            get { return RegisteredSources.Select(c => c.ID).ToList(); }
        }

        public virtual IEnumerable<string> RegisteredSinkIDs
        {
            get { return RegisteredSinks.Select(c => c.ID).ToList(); }
        }

        public virtual IEnumerable<IInputClassProvider> RegisteredInputClassProviders
        {
            get { return Enumerable.Empty<IInputClassProvider>(); }
        }

        public virtual IEnumerable<IGUIBank> RegisteredBanks
        {
            get { return Enumerable.Empty<IGUIBank>(); }
        }

        public virtual IEnumerable<NodeMetadata> AvailableNodes
        {
            get { return Enumerable.Empty<NodeMetadata>(); }
        }

        /// <summary>False when a source with the same ID is registered already.</summary>
        public virtual bool RegisterSource(IInputSource source)
        {
            if (source == null) throw new ArgumentNullException("source");
            lock (_sources)
            {
                // The first element with an ID stays; a later one with the same ID is refused
                // rather than swapped in.
                if (_sources.ContainsKey(source.ID)) return false;
                _sources[source.ID] = source;
                return true;
            }
        }

        public virtual bool UnregisterSource(IInputSource source, bool dispose = true)
        {
            // Unlike RegisterSource, a null argument here just gives false instead of an
            // exception.
            if (source == null) return false;
            lock (_sources)
            {
                IInputSource known;
                // A different object with the same ID counts as not registered and is left in
                // place.
                if (!_sources.TryGetValue(source.ID, out known) || !ReferenceEquals(known, source)) return false;
                _sources.Remove(source.ID);
            }
            // Dispose runs after the lock is released, and only for elements that implement
            // IDisposable.
            if (dispose) (source as IDisposable)?.Dispose();
            return true;
        }

        public virtual bool RegisterSink(IInputSink sink)
        {
            if (sink == null) throw new ArgumentNullException("sink");
            lock (_sinks)
            {
                if (_sinks.ContainsKey(sink.ID)) return false;
                _sinks[sink.ID] = sink;
                return true;
            }
        }

        public virtual bool UnregisterSink(IInputSink sink, bool dispose = true)
        {
            if (sink == null) return false;
            lock (_sinks)
            {
                IInputSink known;
                if (!_sinks.TryGetValue(sink.ID, out known) || !ReferenceEquals(known, sink)) return false;
                _sinks.Remove(sink.ID);
            }
            if (dispose) (sink as IDisposable)?.Dispose();
            return true;
        }

        /// <summary>Unregisters each of the sources (through <see cref="UnregisterSource"/>); true if all were registered.</summary>
        public bool UnregisterSources(IEnumerable<IInputSource> sources, bool dispose = true)
        {
            bool all = true;
            // The input is copied first and null counts as empty. &= does not short-circuit, so
            // every source is tried even after a failure: with three sources where the second is
            // unknown, all three are handled and the result is false.
            foreach (var source in (sources ?? Enumerable.Empty<IInputSource>()).ToList())
                all &= UnregisterSource(source, dispose);
            return all;
        }

        /// <summary>Unregisters each of the sinks (through <see cref="UnregisterSink"/>); true if all were registered.</summary>
        public bool UnregisterSinks(IEnumerable<IInputSink> sinks, bool dispose = true)
        {
            bool all = true;
            foreach (var sink in (sinks ?? Enumerable.Empty<IInputSink>()).ToList())
                all &= UnregisterSink(sink, dispose);
            return all;
        }
    }
}
