/*
 * Keeps an input-sink proxy in step with its sink. Values flow from this bridge into the sink
 * through UpdateValue, not out of it. The constructor checks the IDs match, subscribes to
 * PropertyChanged, and copies the IO types, Min and Max onto the proxy, but no current value.
 * Later DisplayName and Category changes are copied to the proxy until Dispose, also called by the
 * finalizer, removes the handler.
 */
using System;
using LumosLIB.Kernel.Log;
using org.symefen.lumos.Kernel.Input.v2;
using org.symefen.lumos.Kernel.Naming;

namespace Lumos.GUI.Input.v2
{
    /// <summary>
    /// Responsibility: Bridge one <see cref="IInputSinkProxy"/> instance to one <see cref="IInputSink"/> instance and register for the
    /// events to forward events and changes to the proxy.
    /// </summary>
    internal class Proxy2InputSinkBridge : IDisposable
    {
        private static readonly ILumosLog log =
            LumosLogger.getInstance(typeof (Proxy2InputSinkBridge));

        private readonly IInputSinkProxy _proxy;
        private readonly IInputSink _sink;

        public Proxy2InputSinkBridge(IInputSinkProxy proxy, IInputSink sink)
        {
            if (proxy == null) throw new ArgumentNullException("proxy");
            if (sink == null) throw new ArgumentNullException("sink");
            if (proxy.ID != sink.ID) throw new ArgumentException("IDs don't match");

            _sink = sink;
            _proxy = proxy;

            _sink.PropertyChanged += _sink_PropertyChanged;

            _proxy.SetAutoGraphIOType(sink.AutoGraphIOType);
            _proxy.SetAdditionallySupportedIOTypes(sink.AdditionallySupportedIOTypes);

            // As with Min, each bound is tried separately, so a proxy rejecting one value only
            // logs a warning.
            try
            {
                _proxy.SetMin(sink.Min);
            }
            catch (Exception ex)
            {
                log.Warn("Unable to set Min Value of Type {0}, {1}", ex, sink.Min?.GetType(), sink.Min);
            }

            try
            {
                _proxy.SetMax(sink.Max);
            }
            catch (Exception ex)
            {
                log.Warn("Unable to set Max Value of Type {0}, {1}", ex, sink.Max?.GetType(), sink.Max);
            }
        }

        ~Proxy2InputSinkBridge()
        {
            Dispose();
        }

        public string ID
        {
            get { return _sink.ID; }
        }

        /// <summary>
        /// Call this when you want to transmit a data to the sink.
        /// </summary>
        public void UpdateValue(object value)
        {
            // There is no catch here, so any exception from the sink reaches the caller.
            _sink.UpdateValue(value);
        }

        private void _sink_PropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            // A null or wrongly typed NewValue falls back to the sink's current DisplayName or
            // Category; other property names are ignored.
            if (args.PropertyName == "DisplayName")
                _proxy.SetDisplayName((args.NewValue as string) ?? _sink.DisplayName);
            else if (args.PropertyName == "Category")
                _proxy.SetCategory((args.NewValue as LumosLIB.Kernel.ParameterCategory) ?? _sink.Category);
        }

        public void Dispose()
        {
            // Needed because the finalizer may run after the constructor threw before _sink was
            // set.
            if (_sink != null)
            {
                _sink.PropertyChanged -= _sink_PropertyChanged;
            }
        }
    }
}
