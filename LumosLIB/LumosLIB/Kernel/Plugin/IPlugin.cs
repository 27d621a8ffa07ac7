using System;
using System.Collections.ObjectModel;
using org.symefen.lumos.Kernel.Devices;
using org.symefen.lumos.Kernel.GUISession;
using org.symefen.lumos.Kernel.Messaging;
using org.symefen.lumos.Kernel.SceneList;

namespace LumosLIB.Kernel.Plugin
{
    /// <summary>A plug-in: started and stopped by its host; it reports errors through <see cref="PluginError"/>.</summary>
    public interface IPlugin
    {
        string ID { get; }
        string Name { get; }
        void startPlugin();
        void stopPlugin();
        event EventHandler<ErrorEventArgs> PluginError;
    }

    /// <summary>What a plug-in is told about itself by its host.</summary>
    public interface IPluginContext
    {
        string PluginID { get; }
        string PluginName { get; }
    }

    /// <summary>Calls functions of the kernel part of a plug-in.</summary>
    public interface IPluginInvoker
    {
        bool InvokeAvailable { get; }
        object invoke(string name, params object[] parameters);
    }

    /// <summary>What a plug-in window gets from the GUI: the session, its items and messages.</summary>
    public interface IPluginWindowContext
    {
        IPluginInvoker Invoker { get; }
        bool Connected { get; }
        IGUISession Session { get; }
        ReadOnlyCollection<IGUIDevice> Devices { get; }
        ReadOnlyCollection<IGUIDeviceGroup> DeviceGroups { get; }
        ReadOnlyCollection<IGUISceneList> Scenelists { get; }
        void registerForMessage(string messageId);
        void deregisterForMessage(string messageId);
        event LumosMessageEvent MessageReceived;
    }

    /// <summary>An error of a plug-in; <see cref="EnabledStatus"/> false asks the host to disable it.</summary>
    public class ErrorEventArgs : EventArgs
    {
        public ErrorEventArgs(Exception error, bool enabledStatus)
        {
            Error = error;
            EnabledStatus = enabledStatus;
        }

        public Exception Error { get; private set; }
        public bool EnabledStatus { get; private set; }
    }
}
