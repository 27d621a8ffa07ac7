/*
 * Gives every DMX interface query and command a fixed default answer, so a subclass overrides only
 * the calls it can serve. A subclass must supply the resource, GUI input and settings managers, a
 * full output universe and the number of input universes. The single-port state getters call the
 * array getters, so overriding GetOutputStates or GetInputStates alone also changes GetOutputState
 * or GetInputState.
 */
using System.Collections.ObjectModel;
using System.Linq;
using DMXLIB;
using org.symefen.lumos.Kernel.Devices;
using org.symefen.lumos.Kernel.Input.v2;
using org.symefen.lumos.Kernel.Resource;
using org.symefen.lumos.Kernel.Run;
using org.symefen.lumos.Kernel.Settings;

namespace org.symefen.lumos.Kernel.Plugin
{
    /// <summary>
    /// Base of a plug-in manager. It hosts no DMX interface itself, so every interface call gives the
    /// "not hosted here" answer (empty lists, null, false, <see cref="EEnableResult.FAILED"/>); a
    /// subclass answers for the interfaces it knows and passes the rest on (the GUI to the kernel).
    /// </summary>
    public abstract class AbstractPluginManager : AbstractManagerAndService
    {
        protected abstract IResourceManager ResourceManager { get; }

        protected abstract IGUIInputManager InputManager { get; }

        protected abstract ISettingsManager SettingsManager { get; }

        /// <summary>A full universe of output levels.</summary>
        protected abstract byte[] FullOutUniverse { get; }

        protected abstract int InputUniversesAvailable { get; }

        /// <summary>
        /// One shared empty read-only list, handed out by all three interface list properties, so
        /// no call allocates a new one.
        /// </summary>
        private static readonly ReadOnlyCollection<DMXInterfaceMetadataContainer> NONE =
            new ReadOnlyCollection<DMXInterfaceMetadataContainer>(new DMXInterfaceMetadataContainer[0]);

        public virtual ReadOnlyCollection<DMXInterfaceMetadataContainer> AvailableInterfaces { get { return NONE; } }

        public virtual ReadOnlyCollection<DMXInterfaceMetadataContainer> AvailableInterfacesInGUI { get { return NONE; } }

        public virtual ReadOnlyCollection<DMXInterfaceMetadataContainer> UsedInterfaces { get { return NONE; } }

        /// <summary>
        /// Null, neither true nor false, is the answer for an interface not hosted here.
        /// </summary>
        public virtual bool? IsInterfaceAvailable(string interfaceId) { return null; }

        public virtual void RefreshAllInterfaceAvailability() { }

        /// <summary>
        /// No interface is created, so callers must check the result for null before using it.
        /// </summary>
        public virtual DMXInterfaceMetadataContainer AddNewInterface(DMXInterfaceMetadata meta) { return null; }

        public virtual bool DeleteInterface(string interfaceId) { return false; }

        /// <summary>
        /// Null rather than an empty list, unlike the interface list properties above, so callers
        /// must check for null.
        /// </summary>
        public virtual ReadOnlyCollection<DMXInterfaceParameter> GetInterfaceParameters(string interfaceId) { return null; }

        public virtual object GetInterfaceParameter(string interfaceId, string parameter) { return null; }

        public virtual bool SetInterfaceParameter(string interfaceId, string parameter, object value) { return false; }

        public virtual bool TestInterfaceParameter(string interfaceId, string parameter, object value) { return false; }

        /// <summary>
        /// No address is known here, so the nullable address comes back without a value.
        /// </summary>
        public virtual DMXAddress? GetDMXOutAddress(string interfaceId, int port) { return null; }

        public virtual DMXAddress? GetDMXInAddress(string interfaceId, int port) { return null; }

        public virtual bool SetDMXOutAddress(string interfaceId, int port, DMXAddress? address) { return false; }

        public virtual bool SetDMXInAddress(string interfaceId, int port, DMXAddress? address) { return false; }

        /// <summary>
        /// FAILED is the default; SUCCESS, ERROR and OPEN_SETTINGS can only come from overrides.
        /// </summary>
        public virtual EEnableResult SetEnabled(string interfaceId, bool state) { return EEnableResult.FAILED; }

        public virtual bool GetEnabled(string interfaceId) { return false; }

        public virtual EEnableResult SetOutputState(string interfaceId, int port, bool state) { return EEnableResult.FAILED; }

        public virtual EEnableResult SetInputState(string interfaceId, int port, bool state) { return EEnableResult.FAILED; }

        /// <summary>The port's state as <see cref="GetOutputStates"/> answers it (the GUI asks the kernel there).</summary>
        public virtual bool GetOutputState(string interfaceId, int port) { return GetOutputStates(interfaceId, port).FirstOrDefault(); }

        /// <summary>The port's state as <see cref="GetInputStates"/> answers it.</summary>
        public virtual bool GetInputState(string interfaceId, int port) { return GetInputStates(interfaceId, port).FirstOrDefault(); }

        /// <summary>
        /// One false per requested port, in the same order: asking for ports 1 and 4 gives {false,
        /// false}, and no ports gives an empty array; ports.Length needs a non-null array.
        /// </summary>
        public virtual bool[] GetOutputStates(string interfaceId, params int[] ports) { return new bool[ports.Length]; }

        /// <summary>
        /// Same shape as the output variant: one false entry per requested port.
        /// </summary>
        public virtual bool[] GetInputStates(string interfaceId, params int[] ports) { return new bool[ports.Length]; }

        /// <summary>
        /// No special data by default; this call is keyed by metadata, not by interface ID.
        /// </summary>
        public virtual DMXInterfaceSpecialData GetSpecialData(DMXInterfaceMetadata meta) { return null; }

        /// <summary>
        /// No comments are stored here: reads give null and SetComment reports false.
        /// </summary>
        public virtual string GetComment(string interfaceId, int port) { return null; }

        public virtual bool SetComment(string interfaceId, int port, string comment) { return false; }
    }
}
