/*
 * Keeps the GUI's view of input sources, sinks and banks in step with the kernel's input manager,
 * which it reaches through the GUI session whenever connected. Sources and sinks registered
 * locally are mirrored to the kernel as proxies, each tied to its local object by a bridge kept in
 * a bridge list. Sources, sinks and banks held by the kernel are wrapped in facades, and those
 * lists are re-synced each time they are read. When a connection opens, proxies are created for
 * every local source and sink and the facades are synced in the background. When it closes, the
 * proxies are unregistered and the bridges disposed, and kernel name-change messages are passed on
 * to the matching sink bridge.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using LumosLIB.Tools;
using Lumos.GUI.Connection;
using Lumos.GUI.Exceptions;
using Lumos.GUI.Facade.GUISession;
using Lumos.GUI.Facade.Input;
using Lumos.GUI.Resource;
using Lumos.GUI.Run;
using org.symefen.lumos.Kernel.Command;
using org.symefen.lumos.Kernel.GUISession;
using org.symefen.lumos.Kernel.Input.HID;
using org.symefen.lumos.Kernel.Input.v2;
using org.symefen.lumos.Kernel.Input.v2.Bank;
using org.symefen.lumos.Kernel.Messaging.Listener;
using org.symefen.lumos.Kernel.Messaging.Message;
using org.symefen.lumos.Kernel.Run;

namespace Lumos.GUI.Input.v2
{
    public class InputManager : AbstractInputManager, IGuiProjectManager, IMessageListener
    {
        /// <summary>
        /// Created when the type is initialized; the constructor is private, so getInstance is the
        /// only way to reach it.
        /// </summary>
        private static readonly InputManager instance = new InputManager();


        /// <summary>
        /// Facades for sources held by the kernel, rebuilt by SyncSourceFacades. Every read or
        /// write locks on the list itself; the other two facade lists follow the same rule.
        /// </summary>
        private readonly List<IInputSourceFacade> _sourceFacades = new List<IInputSourceFacade>();
        private readonly List<IInputSinkFacade> _sinkFacades = new List<IInputSinkFacade>();
        private readonly List<IBankFacade> _bankFacades = new List<IBankFacade>();
        /// <summary>
        /// One bridge for each local source that has a kernel proxy. Bridges are added on
        /// RegisterSource and connectionEstablished, removed on UnregisterSource and cleared on
        /// connectionClosing; the sink bridge list below follows the same pattern.
        /// </summary>
        private readonly List<InputSource2ProxyBridge> _sourceBridges = new List<InputSource2ProxyBridge>();
        private readonly List<Proxy2InputSinkBridge> _sinkBridges = new List<Proxy2InputSinkBridge>();
        /// <summary>
        /// Created in initialize and given the main window's BeginInvoke, so the main window must
        /// already exist at that point.
        /// </summary>
        private KeyboardInput _keyboardInput;

        private InputManager()
        {
        }

        public static InputManager getInstance()
        {
            return instance;
        }

        /// <summary>
        /// Looked up again on every access through the session's "/InputManager" command, never
        /// cached. It yields null when disconnected or when the lookup throws
        /// NotConnectedException; any other exception propagates. Callers must therefore handle
        /// null.
        /// </summary>
        private IGUIInputManager KernelInputManager
        {
            get
            {
                try
                {
                    if (!ConnectionManager.getInstance().Connected)
                        return null;
                    ISessionFacade session = ConnectionManager.getInstance().GuiSession;
                    ICommand cmdInputManager = session.getLookupCommand("/InputManager");
                    return (IGUIInputManager) cmdInputManager.execute();
                }
                catch (NotConnectedException)
                {
                    return null;
                }
            }
        }

        public override IEnumerable<IGUIBank> RegisteredBanks => BankFacades;

        public override IEnumerable<IInputClassProvider> RegisteredInputClassProviders
        {
            get
            {
                // Always copied into a new collection, so appending the kernel's providers never
                // changes the base class's own list.
                var providers = base.RegisteredInputClassProviders.ToListIfRequired(LumosTools.EToCollectionBehaviour.AlwaysNewCollection);
                var kernelProviders = KernelInputManager?.RegisteredInputClassProviders;
                if (kernelProviders.NotEmpty())
                    providers.AddRange(kernelProviders);
                return providers;
            }
        }

        /// <summary>
        /// Only the sources registered on the GUI side, without the kernel facades.
        /// </summary>
        public IEnumerable<IInputSource> RegisteredGuiSources => base.RegisteredSources;

        /// <summary>
        /// Kernel facades come first, then local sources, and a facade whose ID matches a local
        /// source is dropped so the local object wins. Example: facades A,B and local B,C give A,
        /// B(local), C.
        /// </summary>
        public override IEnumerable<IInputSource> RegisteredSources
        {
            get
            {
                var result = SourceFacades.Cast<IInputSource>().ToList();
                var additional = RegisteredGuiSources.ToListIfRequired(LumosTools.EToCollectionBehaviour
                    .AlwaysNewCollection);
                var ids = additional.Select(c => c.ID).ToHashSet();
                result.RemoveAll(c => ids.Contains(c.ID));
                result.AddRange(additional);
                return result;
            }
        }

        public IEnumerable<IInputSink> RegisteredGuiSinks => base.RegisteredSinks;

        /// <summary>
        /// Same merge as RegisteredSources: facades for kernel sinks, replaced by a local sink
        /// wherever the IDs match.
        /// </summary>
        public override IEnumerable<IInputSink> RegisteredSinks
        {
            get
            {
                var result = SinkFacades.Cast<IInputSink>().ToList();
                var additional = RegisteredGuiSinks.ToListIfRequired(LumosTools.EToCollectionBehaviour
                    .AlwaysNewCollection);
                var ids = additional.Select(c => c.ID).ToHashSet();
                result.RemoveAll(c => ids.Contains(c.ID));
                result.AddRange(additional);
                return result;
            }
        }

        public override IEnumerable<NodeMetadata> AvailableNodes
        {
            get
            {
                var im = KernelInputManager;
                // When not connected there are no nodes rather than null.
                return im == null ? Enumerable.Empty<NodeMetadata>() : im.AvailableNodes;
            }
        }

        /// <summary>
        /// Syncs with the kernel before each read; if the connection is gone, the last known list
        /// is returned unchanged. The copy is taken under the lock, so callers can enumerate it
        /// while a later sync changes the list.
        /// </summary>
        public ReadOnlyCollection<IBankFacade> BankFacades
        {
            get
            {
                try
                {
                    SyncBankFacades();
                }
                catch (NotConnectedException e)
                {
                }

                lock (_bankFacades)
                    return _bankFacades.ToList().AsReadOnly();
            }
        }

        private ReadOnlyCollection<IInputSourceFacade> SourceFacades
        {
            get
            {
                try
                {
                    SyncSourceFacades();
                }
                catch (NotConnectedException e)
                {
                }

                lock (_sourceFacades)
                    return _sourceFacades.ToList().AsReadOnly();
            }
        }

        private ReadOnlyCollection<IInputSinkFacade> SinkFacades
        {
            get
            {
                try
                {
                    SyncSinkFacades();
                }
                catch (NotConnectedException e)
                {
                }

                lock (_sinkFacades)
                    return _sinkFacades.ToList().AsReadOnly();
            }
        }

        /// <summary>
        /// These four events pass on facade change events; the sender is the facade that changed.
        /// </summary>
        public event EventHandler SinkDisplayNameChanged;
        public event EventHandler SourceDisplayNameChanged;
        public event EventHandler SinkCategoryChanged;
        public event EventHandler SourceCategoryChanged;

        /// <summary>
        /// The base registration runs first. A kernel proxy is only created if that succeeds and
        /// the kernel manager is reachable as IKernelInputManager. Otherwise the sink stays local
        /// until connectionEstablished registers it.
        /// </summary>
        public override bool RegisterSink(IInputSink sink)
        {
            var result = base.RegisterSink(sink);
            if (result)
            {
                if (KernelInputManager is IKernelInputManager kim)
                {
                    lock (_sinkBridges)
                    {
                        // The kernel call happens while holding the bridge lock, so other
                        // sink-bridge users wait for the round trip.
                        var proxy = kim.RegisterSinkProxy(sink.ID, sink.DisplayName, sink.Category, ConnectionManager.getInstance().GuiSession.Name);
                        var bridge = new Proxy2InputSinkBridge(proxy, sink);
                        _sinkBridges.Add(bridge);
                    }
                }
            }

            return result;
        }

        public override bool RegisterSource(IInputSource source)
        {
            var result = base.RegisterSource(source);
            if (result)
            {
                if (KernelInputManager is IKernelInputManager kim)
                {
                    var client = ConnectionManager.getInstance().GuiSession.Name;
                    var proxy = kim.RegisterSourceProxy(source.ID, source.DisplayName, source.Category, client);
                    // The session name is passed to the bridge as well as the proxy. Unlike the
                    // sink case, only the list add happens under the lock.
                    var bridge = new InputSource2ProxyBridge(proxy, source, client);
                    lock (_sourceBridges) _sourceBridges.Add(bridge);
                }
            }

            return result;
        }

        /// <summary>
        /// The kernel proxy is removed before the bridge with the same ID is disposed. Nothing
        /// kernel-side happens if the base unregistration returns false.
        /// </summary>
        public override bool UnregisterSink(IInputSink sink, bool dispose = true)
        {
            var result = base.UnregisterSink(sink, dispose);
            if (result)
            {
                if (KernelInputManager is IKernelInputManager kim)
                {
                    kim.UnRegisterSinkProxy(sink.ID, ConnectionManager.getInstance().GuiSession.Name);
                    lock (_sinkBridges)
                    {
                        var bridge = _sinkBridges.FirstOrDefault(c => c.ID == sink.ID);
                        if (bridge != null)
                        {
                            _sinkBridges.Remove(bridge);
                            bridge.Dispose();
                        }
                    }
                }
            }

            return result;
        }

        public override bool UnregisterSource(IInputSource source, bool dispose = true)
        {
            var result = base.UnregisterSource(source, dispose);
            if (result)
            {
                if (KernelInputManager is IKernelInputManager kim)
                {
                    kim.UnRegisterSourceProxy(source.ID, ConnectionManager.getInstance().GuiSession.Name);
                    lock (_sourceBridges)
                    {
                        var bridge = _sourceBridges.FirstOrDefault(c => c.ID == source.ID);
                        if (bridge != null)
                        {
                            _sourceBridges.Remove(bridge);
                            bridge.Dispose();
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Uses the base class lists, not the merged ones, so proxies are made only for local
        /// objects and never for kernel facades.
        /// </summary>
        void IGuiProjectManager.connectionEstablished(LumosGUIIOContext context)
        {
            if (!(KernelInputManager is IKernelInputManager kim))
                return;
            var client = ConnectionManager.getInstance().GuiSession.Name;
            lock (_sourceBridges)
            {
                foreach (var element in base.RegisteredSources)
                {
                    var proxy = kim.RegisterSourceProxy(element.ID, element.DisplayName, element.Category, client);
                    var bridge = new InputSource2ProxyBridge(proxy, element, client);
                    _sourceBridges.Add(bridge);
                }
            }

            lock (_sinkBridges)
            {
                foreach (var element in base.RegisteredSinks)
                {
                    var proxy = kim.RegisterSinkProxy(element.ID, element.DisplayName, element.Category, client);
                    var bridge = new Proxy2InputSinkBridge(proxy, element);
                    _sinkBridges.Add(bridge);
                }
            }

            // Syncs sources, then sinks, and logs the elapsed time. The continuations run even if
            // a sync throws.
            var sw = Stopwatch.StartNew();
            //Exceptions from inside SyncXXXFacades are ignored
            var t1 = Task.Factory.StartNew(SyncSourceFacades).IgnoreExceptions()
                .ContinueWith(t => SyncSinkFacades()).IgnoreExceptions()
                .ContinueWith(t =>
                    {
                        sw.Stop();
                        log.Debug("Sync Sink / Source Facades took {0}ms.", sw.ElapsedMilliseconds);
                    });
            // Waits at most 3000 ms while pumping WinForms messages to keep the UI responsive. On
            // timeout it carries on and leaves the sync running in the background.
            var ts = Task.WhenAny(t1, Task.Delay(3000));
            ts.SpinTillComplete(() => System.Windows.Forms.Application.DoEvents());
            if (ts.Result != t1)
                log.Debug("Sync Sink / Source Facades took to long. Let's continue anyway");
        }

        /// <summary>
        /// Walks each bridge list backwards and disposes every bridge. The first failed kernel
        /// unregister sets the manager to null, so the remaining bridges, including all sinks, skip
        /// the kernel call. Both lists end up empty either way.
        /// </summary>
        void IGuiProjectManager.connectionClosing(LumosGUIIOContext context)
        {
            var kernelInputManager = KernelInputManager as IKernelInputManager;
            var session = ConnectionManager.getInstance().GuiSession;
            lock (_sourceBridges)
            {
                for (var i = _sourceBridges.Count - 1; i >= 0; i--)
                {
                    var bridge = _sourceBridges[i];
                    if (kernelInputManager != null &&
                        session != null)
                        try
                        {
                            kernelInputManager.UnRegisterSourceProxy(bridge.ID, session.Name);
                        }
                        catch
                        {
                            kernelInputManager = null;
                        }

                    bridge.Dispose();
                }

                _sourceBridges.Clear();
            }

            lock (_sinkBridges)
            {
                for (var i = _sinkBridges.Count - 1; i >= 0; i--)
                {
                    var bridge = _sinkBridges[i];
                    if (kernelInputManager != null &&
                        session != null)
                        try
                        {
                            kernelInputManager.UnRegisterSinkProxy(bridge.ID, session.Name);
                        }
                        catch
                        {
                            kernelInputManager = null;
                        }

                    bridge.Dispose();
                }

                _sinkBridges.Clear();
            }
        }

        /// <summary>
        /// Always reports clean; loading and saving a project do nothing here.
        /// </summary>
        bool IGuiProjectManager.Dirty => false;

        void IGuiProjectManager.loadProject(LumosGUIIOContext context)
        {
        }

        /// <summary>
        /// Empties the kernel facade lists; the next read of a facade property syncs them again
        /// from the kernel.
        /// </summary>
        void IGuiProjectManager.closeProject(LumosGUIIOContext context)
        {
            lock (_bankFacades)
                _bankFacades.Clear();
            lock (_sourceFacades)
                _sourceFacades.Clear();
            lock (_sinkFacades)
                _sinkFacades.Clear();
        }

        void IGuiProjectManager.saveProject(LumosGUIIOContext context)
        {
        }

        bool IManager.IsInitialized => base.IsInitialized;

        /// <summary>
        /// Initializes the base manager, then subscribes to "InputSinkChanged" messages from
        /// "KernelInputManager" so onMessage receives them.
        /// </summary>
        void IManager.initialize()
        {
            this.initializeManager();
            ConnectionManager.getInstance().registerMessageListener(this, "KernelInputManager", "InputSinkChanged");
            _keyboardInput = new KeyboardInput(this, WindowManager.getInstance().MainFormWindow.BeginInvoke);
        }

        void IManager.shutdown()
        {
            this.shutdownManager();
        }

        /// <summary>
        /// Declares the managers this one depends on: ConnectionManager and ResourceManager.
        /// </summary>
        ReadOnlyCollection<Type> IManager.ManagerDependencies
            => Array.AsReadOnly(new[] {typeof(ConnectionManager), typeof(ResourceManager)});

        /// <summary>
        /// Starts from the set of IDs already wrapped. Each kernel bank whose ID is in the set is
        /// kept and its ID removed from the set; every other bank gets a new facade. IDs still left
        /// are gone from the kernel and their facades are removed. Example: existing {1,2} and
        /// kernel {2,3} keep 2, add 3 and drop 1.
        /// </summary>
        private void SyncBankFacades()
        {
            lock (_bankFacades)
            {
                // The kernel lookup happens inside the lock, so concurrent readers of BankFacades
                // wait for it.
                var km = KernelInputManager;
                if (km == null)
                    return;
                var bankIds = km.RegisteredBanks;
                var exist = _bankFacades.Select(c => c.ID).ToHashSet();
                foreach (var bank in bankIds)
                    if (exist.Remove(bank.ID))
                    {
                    }
                    else
                    {
                        _bankFacades.Add(new BankFacade(bank));
                    }

                if (exist.Count > 0)
                {
                    _bankFacades.RemoveAll(p => exist.Contains(p.ID));
                }
            }
        }

        /// <summary>
        /// Uses the same set-difference approach as SyncBankFacades. Each new ID is fetched with a
        /// "/Source/{id}" lookup command, and a null result is skipped, so it is tried again on the
        /// next sync.
        /// </summary>
        private void SyncSourceFacades()
        {
            lock (_sourceFacades)
            {
                var km = KernelInputManager;
                if (km == null)
                    return;
                var sourceIds = km.RegisteredSourceIDs;
                var exist = _sourceFacades.Select(c => c.ID).ToHashSet();
                foreach (var source in sourceIds)
                {
                    if (exist.Remove(source))
                        continue;
                    var session = ConnectionManager.getInstance().GuiSession;
                    var cmd = session.getLookupCommand($"/Source/{source}");
                    var sourceObj = (IInputSource) cmd.execute();
                    if (sourceObj != null)
                    {
                        var facade = new InputSourceFacade(sourceObj);
                        _sourceFacades.Add(facade);
                        AssignEvents(facade, true);
                    }
                }

                if (exist.Count > 0)
                {
                    // Goes backwards so RemoveAt does not shift entries not yet visited. Handlers
                    // are detached before a facade is dropped.
                    for (var i = _sourceFacades.Count - 1; i >= 0; i--)
                    {
                        var p = _sourceFacades[i];
                        if (!exist.Contains(p.ID))
                            continue;
                        AssignEvents(p, false);
                        _sourceFacades.RemoveAt(i);
                    }
                }
            }
        }

        /// <summary>
        /// Detaches first, so calling with assign true twice never subscribes twice; with false it
        /// only detaches.
        /// </summary>
        private void AssignEvents(IInputSourceFacade f, bool assign)
        {
            f.DisplayNameChanged -= InputSourceFacade_DisplayNameChanged;
            f.CategoryChanged -= InputSourceFacade_CategoryChanged;
            if (assign)
            {
                f.DisplayNameChanged += InputSourceFacade_DisplayNameChanged;
                f.CategoryChanged += InputSourceFacade_CategoryChanged;
            }
        }

        private void InputSourceFacade_CategoryChanged(object sender, EventArgs e)
        {
            SourceCategoryChanged?.Invoke(sender, e);
        }

        private void InputSourceFacade_DisplayNameChanged(object sender, EventArgs e)
        {
            SourceDisplayNameChanged?.Invoke(sender, e);
        }

        /// <summary>
        /// Mirrors SyncSourceFacades for sinks, fetching each new ID with a "/Sink/{id}" lookup
        /// command.
        /// </summary>
        private void SyncSinkFacades()
        {
            lock (_sinkFacades)
            {
                var km = KernelInputManager;
                if (km == null)
                    return;
                var sinkIds = km.RegisteredSinkIDs;
                var exist = _sinkFacades.Select(c => c.ID).ToHashSet();
                foreach (var source in sinkIds)
                {
                    if (exist.Remove(source))
                        continue;
                    var session = ConnectionManager.getInstance().GuiSession;
                    var cmd = session.getLookupCommand($"/Sink/{source}");
                    var sink = (IInputSink) cmd.execute();
                    if (sink != null)
                    {
                        var facade = new InputSinkFacade(sink);
                        _sinkFacades.Add(facade);
                        AssignEvents(facade, true);
                    }
                }

                if (exist.Count > 0)
                {
                    for (var i = _sinkFacades.Count - 1; i >= 0; i--)
                    {
                        var p = _sinkFacades[i];
                        if (!exist.Contains(p.ID))
                            continue;
                        AssignEvents(p, false);
                        _sinkFacades.RemoveAt(i);
                    }
                }
            }
        }

        /// <summary>
        /// Same detach-then-attach pattern as the source overload, so a sink facade is never
        /// subscribed twice.
        /// </summary>
        private void AssignEvents(IInputSinkFacade f, bool assign)
        {
            f.DisplayNameChanged -= InputSinkFacade_DisplayNameChanged;
            f.CategoryChanged -= InputSinkFacade_CategoryChanged;
            if (assign)
            {
                f.DisplayNameChanged += InputSinkFacade_DisplayNameChanged;
                f.CategoryChanged += InputSinkFacade_CategoryChanged;
            }
        }

        private void InputSinkFacade_CategoryChanged(object sender, EventArgs e)
        {
            SinkCategoryChanged?.Invoke(sender, e);
        }

        private void InputSinkFacade_DisplayNameChanged(object sender, EventArgs e)
        {
            SinkDisplayNameChanged?.Invoke(sender, e);
        }

        /// <summary>
        /// Only sink name changes are handled; messages for IDs with no bridge are ignored. The
        /// bridge is found under the lock, but UpdateValue runs after the lock is released.
        /// </summary>
        void IMessageListener.onMessage(IMessage message)
        {
            if (!(message is InputSinkChangedMessage iscm))
                return;
            if (iscm.Type != AbstractChangedMessage.EChangeType.NameChanged)
                return;
            Proxy2InputSinkBridge bridge;
            lock (_sinkBridges) bridge = _sinkBridges.FirstOrDefault(c => c.ID == iscm.SinkID);
            bridge?.UpdateValue(iscm.Value);
        }
    }
}
