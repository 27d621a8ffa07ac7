using System.Collections.Generic;
using System.Collections.ObjectModel;
using DMXLIB;
using org.symefen.lumos.Kernel.Devices;

namespace org.symefen.lumos.Kernel.Plugin
{
    /// <summary>
    /// The plug-in manager: plug-ins and the DMX interfaces of the plug-ins. The kernel's instance is
    /// found under the lookup "/KernelPluginManager"; interfaces are named by their interface ID.
    /// </summary>
    public interface IPluginManager
    {
        ReadOnlyCollection<PluginMetadata> Plugins { get; }
        PluginMetadata GetPluginMetadata(string pluginId);
        bool IsPluginEnabled(string pluginId);
        void EnablePlugin(string pluginId);
        void DisablePlugin(string pluginId);

        /// <summary>The assembly with the GUI parts of the kernel plug-ins, or null.</summary>
        byte[] EmitedKernelAssembly { get; }

        /// <summary>Assemblies (raw) holding plug-in windows, with the window type names in each.</summary>
        Dictionary<byte[], List<string>> KernelPluginWindows { get; }

        ReadOnlyCollection<DMXInterfaceMetadataContainer> AvailableInterfaces { get; }
        ReadOnlyCollection<DMXInterfaceMetadataContainer> UsedInterfaces { get; }
        bool? IsInterfaceAvailable(string interfaceId);
        DMXInterfaceMetadataContainer AddNewInterface(DMXInterfaceMetadata meta);
        bool DeleteInterface(string interfaceId);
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
        bool[] GetOutputStates(string interfaceId, params int[] ports);
        bool[] GetInputStates(string interfaceId, params int[] ports);
        DMXInterfaceSpecialData GetSpecialData(DMXInterfaceMetadata meta);
        string GetComment(string interfaceId, int port);
        bool SetComment(string interfaceId, int port, string comment);
    }
}
