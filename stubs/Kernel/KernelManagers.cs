// Stand-in for the kernel server (Lumos.exe): the managers the GUI looks up when it connects, answered from the
// in-memory project, which holds no devices, groups, scene lists or default configuration values: the device
// manager ("/DeviceManager"), the scene list manager ("/SceneListManager"), the monitoring manager
// ("/KernelMonitoringManager"), a session's programmer scene ("/Session/<name>/Programmer/Scene") and the default
// configurations ("/DefaultConfigurationManager/Application/<name>", ".../Project/<name>").
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using LumosLIB.Kernel;
using LumosLIB.Kernel.Scene.Fanning;
using org.symefen.lumos.Kernel.DefaultConfiguration;
using org.symefen.lumos.Kernel.Devices;
using org.symefen.lumos.Kernel.GUISession;
using org.symefen.lumos.Kernel.Monitoring;
using org.symefen.lumos.Kernel.Naming;
using org.symefen.lumos.Kernel.Project;
using org.symefen.lumos.Kernel.Scene;
using org.symefen.lumos.Kernel.Scene.Entry;
using org.symefen.lumos.Kernel.Scene.Trigger;
using org.symefen.lumos.Kernel.Settings;

namespace Lumos.Kernel.StandIn
{
    /// <summary>No devices or groups; it keeps the blackout, freeze and fog control states the GUI sets.</summary>
    public sealed class KernelDeviceManager : MarshalByRefObject, IGUIDeviceManager
    {
        public ReadOnlyCollection<IGUIDevice> GUIDevices
        {
            get { return new List<IGUIDevice>().AsReadOnly(); }
        }

        public ReadOnlyCollection<IGUIDeviceGroup> GUIDeviceGroups
        {
            get { return new List<IGUIDeviceGroup>().AsReadOnly(); }
        }

        public bool Blackout { get; set; }
        public bool Freeze { get; set; }

        /// <summary>The fog control state the GUI set last, null before.</summary>
        public EFogControlState? FogControlState { get; private set; }

        public void SetFogControlState(EFogControlState state)
        {
            FogControlState = state;
        }

        public override object InitializeLifetimeService()
        {
            return null;
        }
    }

    public sealed class KernelSceneListManager : MarshalByRefObject, IGUISceneListManager
    {
        public override object InitializeLifetimeService()
        {
            return null;
        }
    }

    /// <summary>No monitor slots; the stand-in sends no DMX values.</summary>
    public sealed class KernelMonitoringManager : MarshalByRefObject, IMonitoringManager
    {
        public IEnumerable<MonitorSlot> getMonitorSlots(string user)
        {
            return new MonitorSlot[0];
        }

        public IEnumerable<MonitorSlot> MonitorSlots
        {
            get { return new MonitorSlot[0]; }
        }

        public override object InitializeLifetimeService()
        {
            return null;
        }
    }

    /// <summary>The programmer of a session: it holds no entries and keeps what the GUI sets.</summary>
    public sealed class KernelProgrammerScene : MarshalByRefObject, IGUIScene
    {
        internal KernelProgrammerScene(string sessionName)
        {
            ID = "Programmer/" + sessionName;
            FQN = "/Session/" + sessionName + "/Programmer/Scene";
            Name = "Programmer";
        }

        public string ID { get; private set; }
        public string FQN { get; private set; }
        public event PropertyChangedEvent PropertyChanged;

        public string Name { get; set; }
        public NumericFannedValue GUIDelay { get; set; }
        public NumericFannedValue GUIDelayDown { get; set; }
        public NumericFannedValue GUIFade { get; set; }
        public NumericFannedValue GUIFadeDown { get; set; }

        public ReadOnlyCollection<IGUISceneEntry> GUISceneEntrys
        {
            get { return new List<IGUISceneEntry>().AsReadOnly(); }
        }

        public SceneNumber GUINumber { get; set; }
        public string GUIComment { get; set; }
        public TriggerValue GUITriggerValue { get; set; }
        public bool GUISceneEnabled { get; set; }
        public bool GUIAutoprepareEnabled { get; set; }
        public bool TakeFades { get; set; }

        // The programmer is not played, so it has no index, type or timing.
        public int SceneIndex { get { return -1; } }
        public ESceneType Type { get { return default(ESceneType); } }
        public long SceneDurationLeft { get { return 0; } }
        public long SceneFadeTimeLeft { get { return 0; } }
        public long SceneDelayTimeLeft { get { return 0; } }
        public long AbsoluteStartTime { get { return 0; } }
        public long AbsoluteFadeTime { get { return 0; } }
        public long AbsoluteDelayTime { get { return 0; } }
        public double FadePercent { get { return 0; } }
        public long MsToWait { get { return 0; } }
        public string WaitText { get { return null; } }
        public ESceneWaitField LastWaitField { get { return default(ESceneWaitField); } }

        public override object InitializeLifetimeService()
        {
            return null;
        }
    }

    /// <summary>A default configuration with no parameters: the stand-in keeps no default values for new items.</summary>
    public sealed class KernelDefaultConfiguration : MarshalByRefObject, IGUIDefaultConfiguration
    {
        internal KernelDefaultConfiguration(string fqn, string name, ESettingsType type)
        {
            FQN = fqn;
            ID = name;
            Name = name;
            ConfigurationType = type;
        }

        public string ID { get; private set; }
        public string Name { get; private set; }
        public string FQN { get; private set; }
        public ESettingsType ConfigurationType { get; private set; }
        public event PropertyChangedEvent PropertyChanged;

        public Type ParameterType
        {
            get { return typeof(GenericParameter); }
        }

        public List<GenericParameter> Parameters
        {
            get { return new List<GenericParameter>(); }
        }

        public object getParameter(GenericParameter parameter)
        {
            throw new org.symefen.lumos.Kernel.Exceptions.NotExistingException(parameter == null ? null : parameter.Name,
                "The default configuration " + Name + " has no parameter " + (parameter == null ? null : parameter.Name));
        }

        public bool setParameter(GenericParameter parameter, object value)
        {
            return false;
        }

        public bool testParameter(GenericParameter parameter, object value)
        {
            return false;
        }

        public override object InitializeLifetimeService()
        {
            return null;
        }
    }
}
