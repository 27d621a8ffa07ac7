/*
 * Lists, enables and disables plug-ins, and adds, deletes, configures and switches DMX interfaces
 * and their ports, always naming them by string ID. Each interface member has the same name and
 * signature as a public virtual member of AbstractPluginManager, so a subclass of it can implement
 * this contract with those members. Unlike IPluginManager, it has no kernel assembly members, but
 * it adds an availability refresh and single-port state getters.
 */
using System.Collections.ObjectModel;
using DMXLIB;
using org.symefen.lumos.Kernel.Devices;

namespace org.symefen.lumos.Kernel.Plugin
{
    /// <summary>
    /// The GUI's plug-in manager as its windows use it: the plug-ins and DMX interfaces of GUI and
    /// kernel together.
    /// </summary>
    public interface IGUIPluginManager
    {
        ReadOnlyCollection<PluginMetadata> Plugins { get; }
        PluginMetadata GetPluginMetadata(string pluginId);
        bool IsPluginEnabled(string pluginId);
        void EnablePlugin(string pluginId);
        void DisablePlugin(string pluginId);

        ReadOnlyCollection<DMXInterfaceMetadataContainer> AvailableInterfaces { get; }
        ReadOnlyCollection<DMXInterfaceMetadataContainer> UsedInterfaces { get; }
        /// <summary>
        /// Nullable: an implementation may answer null besides true and false, as the base manager
        /// does.
        /// </summary>
        bool? IsInterfaceAvailable(string interfaceId);
        DMXInterfaceMetadataContainer AddNewInterface(DMXInterfaceMetadata meta);
        bool DeleteInterface(string interfaceId);
        /// <summary>
        /// The base manager answers null here, not an empty list, so callers must check for null.
        /// </summary>
        ReadOnlyCollection<DMXInterfaceParameter> GetInterfaceParameters(string interfaceId);
        object GetInterfaceParameter(string interfaceId, string parameter);
        bool SetInterfaceParameter(string interfaceId, string parameter, object value);
        bool TestInterfaceParameter(string interfaceId, string parameter, object value);
        DMXAddress? GetDMXOutAddress(string interfaceId, int port);
        DMXAddress? GetDMXInAddress(string interfaceId, int port);
        bool SetDMXOutAddress(string interfaceId, int port, DMXAddress? address);
        bool SetDMXInAddress(string interfaceId, int port, DMXAddress? address);
        EEnableResult SetEnabled(string interfaceId, bool state);
        bool GetEnabled(string interfaceId);
        EEnableResult SetOutputState(string interfaceId, int port, bool state);
        EEnableResult SetInputState(string interfaceId, int port, bool state);
        /// <summary>
        /// The base manager returns one entry per given port, in the order given.
        /// </summary>
        bool[] GetOutputStates(string interfaceId, params int[] ports);
        bool[] GetInputStates(string interfaceId, params int[] ports);
        DMXInterfaceSpecialData GetSpecialData(DMXInterfaceMetadata meta);
        string GetComment(string interfaceId, int port);
        bool SetComment(string interfaceId, int port, string comment);
        /// <summary>
        /// Declared here but not in IPluginManager, as are the two single-port getters below.
        /// </summary>
        void RefreshAllInterfaceAvailability();
        /// <summary>
        /// In the base manager this is the first entry of GetOutputStates asked for this one port.
        /// </summary>
        bool GetOutputState(string interfaceId, int port);
        bool GetInputState(string interfaceId, int port);
    }
}
