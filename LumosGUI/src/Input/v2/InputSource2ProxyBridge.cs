/*
 * Keeps an input-source proxy in step with the input source it mirrors. The constructor checks
 * that both share an ID and subscribes to the source's PropertyChanged and ValueProduced events.
 * It then copies the IO types, current value, Min and Max onto the proxy. After that, each
 * produced value is pushed to the proxy under the GUI session's name, and DisplayName or Category
 * changes are copied across. Dispose, which the finalizer also calls, removes both handlers.
 */
using System;
using Lumos.GUI.Connection;
using Lumos.GUI.Exceptions;
using LumosLIB.Kernel.Log;
using org.symefen.lumos.Kernel.Input.v2;
using org.symefen.lumos.Kernel.Naming;

namespace Lumos.GUI.Input.v2
{
    /// <summary>
    /// Responsibility: Bridge one <see cref="IInputSourceProxy"/> instance to one <see cref="IInputSource"/> instance and register for the
    /// events to forward events and changes to the proxy.
    /// </summary>
    internal class InputSource2ProxyBridge : IDisposable {
        private static readonly ILumosLog log =
            LumosLogger.getInstance(typeof(InputSource2ProxyBridge));

        private readonly IInputSourceProxy _proxy;
        private readonly IInputSource _source;

        public InputSource2ProxyBridge(IInputSourceProxy proxy, IInputSource source, string sessionName) {
            if (proxy == null) throw new ArgumentNullException("proxy");
            if (source == null) throw new ArgumentNullException("source");
            // A mismatch throws before any field is set or event subscribed, so the ID property,
            // which reads the source's ID, also matches the proxy's.
            if (proxy.ID != source.ID) throw new ArgumentException("IDs don't match");
            _source = source;
            _proxy = proxy;

            _source.PropertyChanged += _source_PropertyChanged;
            _source.ValueProduced += _source_ValueProduced;

            _proxy.SetAutoGraphIOType(source.AutoGraphIOType);
            _proxy.SetAdditionallySupportedIOTypes(source.AdditionallySupportedIOTypes);

            _proxy.SetCurrentValue(source.CurrentValue, sessionName);


            // Min and Max are copied in separate try blocks so that a failure on one is only
            // logged, with the value's type, and neither blocks the other nor aborts construction.
            try
            {
                _proxy.SetMin(source.Min);
            }
            catch (Exception ex)
            {
                log.Warn("Unable to set Min Value of Type {0}, {1}", ex, source.Min?.GetType(), source.Min);
            }

            try
            {
                _proxy.SetMax(source.Max);
            }
            catch (Exception ex)
            {
                log.Warn("Unable to set Max Value of Type {0}, {1}", ex, source.Max?.GetType(), source.Max);
            }
            
        }

        ~InputSource2ProxyBridge()
        {
            Dispose();
        }

        public string ID
        {
            get { return _source.ID; }
        }

        private void _source_ValueProduced(object sender, ValueProducedEventArgs e)
        {
            try
            {
                // The session name is looked up on every event; NotConnectedException is
                // swallowed, so a value produced while disconnected is dropped instead of being
                // thrown back into the source's event raiser.
                _proxy.SetCurrentValue(e.NewValue, ConnectionManager.getInstance().GuiSession.Name);
            }
            catch (NotConnectedException)
            {

            }
        }

        private void _source_PropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            // When NewValue is null or of another type, the source's current property is sent
            // instead; for example, a Category event whose NewValue is a string sends
            // _source.Category. Other property names are ignored.
            if (args.PropertyName == "DisplayName")
                _proxy.SetDisplayName((args.NewValue as string) ?? _source.DisplayName);
            else if (args.PropertyName == "Category")
                _proxy.SetCategory((args.NewValue as LumosLIB.Kernel.ParameterCategory) ?? _source.Category);
        }

        public void Dispose()
        {
            // The finalizer can run on an instance whose constructor threw before _source was
            // assigned, so the field may be null here.
            if (_source != null)
            {
                _source.PropertyChanged -= _source_PropertyChanged;
                _source.ValueProduced -= _source_ValueProduced;
            }
        }
    }
}
