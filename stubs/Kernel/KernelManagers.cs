// Stand-in for the kernel server (Lumos.exe): the managers the GUI looks up when it connects, answered from the
// in-memory project, which holds no default configuration values: the monitoring manager
// ("/KernelMonitoringManager") and the default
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
            throw new KeyNotFoundException("The default configuration " + Name + " has no parameter " + (parameter == null ? null : parameter.Name));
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
