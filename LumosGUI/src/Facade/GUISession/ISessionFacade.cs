using org.symefen.lumos.Kernel.Command;
using org.symefen.lumos.Kernel.GUISession;
using org.symefen.lumos.Kernel.Messaging;
using Lumos.GUI.Facade.DefaultConfiguration;
using Lumos.GUI.Facade.Devices;
using Lumos.GUI.Facade.Executor;
using Lumos.GUI.Facade.Project;
using Lumos.GUI.Facade.Scene;
using Lumos.GUI.Facade.Scene.Preset;
using Lumos.GUI.Facade.SceneList;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

using org.symefen.lumos.Kernel.DefaultConfiguration;
using org.symefen.lumos.Kernel.Devices;
using org.symefen.lumos.Kernel.Project;
using LumosLIB.Kernel.Plugin;
using org.symefen.lumos.Kernel.Timecode;
using Lumos.GUI.Facade.Timecode;
using Lumos.GUI.Facade.Scene.Entry;

namespace Lumos.GUI.Facade.GUISession
{
    /// <summary>
    /// The GUI side of one connection to the show server, caching the facades for everything the
    /// kernel holds.
    /// </summary>
    public interface ISessionFacade: IGUISession, ICommandManager, IMessageManager, ILookupProvider, IDisposable
    {
        /// <summary>
        /// Hook to the selecteddevicegroup changed event
        /// </summary>
        EventWrapper<EventArgs> SelectedDeviceGroupChanged { get; set; }
        
        /// <summary>
        /// Hook to the devicechanged event
        /// </summary>
        EventWrapper<DeviceChangedEventArgs> DeviceChanged { get; set; }
        
        /// <summary>
        /// Hook to the subdevicechanged event
        /// </summary>
        EventWrapper<SubDeviceChangedEventArgs> SubDeviceChanged { get; set; }
        
        /// <summary>
        /// Hook to the devicegroupchanged event
        /// </summary>
        EventWrapper<DeviceGroupChangedEventArgs> DeviceGroupChanged { get; set; }
        
        /// <summary>
        /// Hook to the scenelistchanged event
        /// </summary>
        EventWrapper<ScenelistChangedEventArgs> SceneListChanged { get; set; }
        
        /// <summary>
        /// Hook to the scenelistgroupchanged event
        /// </summary>
        EventWrapper<ScenelistGroupChangedEventArgs> SceneListGroupChanged { get; set; }
        
        /// <summary>
        /// Hook to the presetchanged event
        /// </summary>
        EventWrapper<PresetChangedEventArgs> PresetChanged { get; set; }
        /// <summary>
        /// Hook to the executorchanged event
        /// </summary>
        EventWrapper<ExecutorChangedEventArgs> ExecutorChanged { get; set; }
        
        /// <summary>
        /// Hook to the executorpagechanged event
        /// </summary>
        EventWrapper<ExecutorPageChangedEventArgs> ExecutorPageChanged { get; set; }
        
        /// <summary>
        /// Hook to the selectedexecutorpagechanged event
        /// </summary>
        EventWrapper<EventArgs> SelectedExecutorPageChanged { get; set; }
        
        /// <summary>
        /// Hook to the timecodechanged event
        /// </summary>
        EventWrapper<TimecodeChangedEventArgs> TimecodeChanged { get; set; }

        /// <summary>
        /// Hook to the ApplicationDefaultConfigurationChanged event
        /// </summary>
        EventWrapper<DefaultConfigurationChangedEventArgs> ApplicationDefaultConfigurationChanged { get; set; }

        /// <summary>
        /// Hook to the ProjectDefaultConfigurationChanged event
        /// </summary>
        EventWrapper<DefaultConfigurationChangedEventArgs> ProjectDefaultConfigurationChanged { get; set; }

        /// <summary>
        /// initializes the session
        /// </summary>
        void initialize();

        /// <summary>
        /// The flag chooses whether the session itself is also closed, or only the GUI side is shut
        /// down.
        /// </summary>
        void shutdown(bool closeSession);

        /// <summary>
        /// updates all Facades by requesting all values from the ISessions
        /// this will not generate updatecommands!
        /// </summary>
        void loadFromKernel();

        /// <summary>
        /// clears all facade information
        /// </summary>
        void clearCache();

        /// <summary>
        /// gets the selected device group of this session
        /// </summary>
        IDeviceGroupFacade SelectedDeviceGroup { get; }

        /// <summary>
        /// gets the selected executor page of this session
        /// </summary>
        IExecutorPageFacade SelectedExecutorPage { get; }

        #region DeviceManager
        /// <summary>
        /// The raw kernel manager, alongside the facade lists and lookups below.
        /// </summary>
        IGUIDeviceManager DeviceManager { get; }

        /// <summary>
        /// list of all devices
        /// </summary>
        ReadOnlyCollection<IDeviceFacade> Devices { get; }

        /// <summary>
        /// gets a device facade by ID
        /// </summary>
        /// <param name="deviceID"></param>
        /// <returns></returns>
        IDeviceFacade GetDeviceByID(string deviceID);

        /// <summary>
        /// Checks whether the ID names a known device, without fetching the facade.
        /// </summary>
        bool IsDeviceID(string deviceID);

        /// <summary>
        /// list of all device groups
        /// </summary>
        ReadOnlyCollection<IDeviceGroupFacade> DeviceGroups { get; }

        /// <summary>
        /// gets a device group by ID
        /// </summary>
        /// <param name="deviceGroupID"></param>
        /// <returns></returns>
        IDeviceGroupFacade GetDeviceGroupByID(string deviceGroupID);

        /// <summary>
        /// The group counterpart of IsDeviceID.
        /// </summary>
        bool IsDeviceGroupID(string deviceGroupID);

        #endregion

        #region SceneListManager
        /// <summary>
        /// The raw kernel manager for scene lists.
        /// </summary>
        IGUISceneListManager SceneListManager { get; }
        
        /// <summary>
        /// list of all scenelists
        /// </summary>
        ReadOnlyCollection<ISceneListFacade> SceneLists { get; }

        /// <summary>
        /// gets a scene list by ID
        /// </summary>
        /// <param name="sceneListID"></param>
        /// <returns></returns>
        ISceneListFacade GetSceneListByID(string sceneListID);

        /// <summary>
        /// list of all scene list groups
        /// </summary>
        ReadOnlyCollection<ISceneListGroupFacade> SceneListGroups { get; }

        /// <summary>
        /// gets a scene list group by ID
        /// </summary>
        /// <param name="sceneListGroupID"></param>
        /// <returns></returns>
        ISceneListGroupFacade GetSceneListGroupByID(string sceneListGroupID);

        #endregion

        #region Scenes

        /// <summary>
        /// list of all presets
        /// </summary>
        ReadOnlyCollection<IPresetFacade> Presets { get; }

        /// <summary>
        /// gets a preset by id
        /// </summary>
        /// <param name="presetID"></param>
        /// <returns></returns>
        IPresetFacade GetPresetByID(string presetID);

        #endregion

        #region Executors
        /// <summary>
        /// list of all executors
        /// </summary>
        ReadOnlyCollection<IExecutorFacade> Executors { get; }

        /// <summary>
        /// gets a executors by id
        /// </summary>
        /// <param name="executorID"></param>
        /// <returns></returns>
        IExecutorFacade GetExecutorByID(string executorID);

        /// <summary>
        /// list of all executor pages
        /// </summary>
        ReadOnlyCollection<IExecutorPageFacade> ExecutorPages { get; }

        /// <summary>
        /// gets a executor page by id
        /// </summary>
        /// <param name="executorPageId"></param>
        /// <returns></returns>
        IExecutorPageFacade GetExecutorPageByID(string executorPageId);

        #endregion

        #region Timecodes

        /// <summary>
        /// list of all timecodes
        /// </summary>
        ReadOnlyCollection<ITimecodeFacade> Timecodes { get; }

        /// <summary>
        /// gets a timecode by ID
        /// </summary>
        /// <param name="timecodeID"></param>
        /// <returns></returns>
        ITimecodeFacade GetTimecodeByID(string timecodeID);

        #endregion

        #region Default Configuration

        /// <summary>
        /// gets an application default configuration by name
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        IDefaultConfigurationFacade GetApplicationDefaultConfiguration(string name);

        /// <summary>
        /// gets an project default configuration by name
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        IDefaultConfigurationFacade GetProjectDefaultConfiguration(string name);

        #endregion

        #region Other
        /// <summary>
        /// All sessions
        /// </summary>
        ReadOnlyCollection<ISessionFacade> AllSessions { get; }

        /// <summary>
        /// Returns sessions count
        /// </summary>
        /// <param name="countSuspended">if false suspended sessions are not counted</param>
        /// <returns></returns>
        int getSessionsCount(bool countSuspended);

        #region Programmer
        /// <summary>
        /// the programmer scene facade for the right side of the programmer window
        /// </summary>
        ISceneFacade ProgrammerScene { get; }
        
        /// <summary>
        /// the programmer state depends on the session's 'CurrentViewMode'.
        /// 
        /// in preset mode the state contains a list of GroupStates instead of Scene Entrys!
        /// </summary>
        /// <param name="viewMode">the current session view mode</param>
        /// <returns></returns>
        IList<GroupState> getProgrammerState(EViewMode viewMode);
        #endregion

        #region Plugins

        /// <summary>
        /// returns the IPluginInvoker for this session for the given plugin
        /// 
        /// the invoker must be valid or else a PluginException is thrown
        /// </summary>
        /// <param name="pluginId"></param>
        /// <param name="pluginName"></param>
        /// <returns></returns>
        IPluginInvoker getPluginInvoker(String pluginId, String pluginName);

        #endregion

        /// <summary>
        /// broadcasts data to all other sessions that are connected to the same server
        /// </summary>
        /// <param name="data"></param>
        /// <param name="transportType"></param>
        /// <param name="destSessions">the destination session. if not set the data is broadcasted to all other sessions</param>
        void transportData(object data, ESessionDataTransportType transportType, params String[] destSessions);
        #endregion

        /// <summary>
        /// The path of the project file on this machine.
        /// </summary>
        String LocalProjectFilename { get; set; }
    }
}
