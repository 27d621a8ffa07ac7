/*
 * Beam of a device as seen by the GUI, exposing its property facades and raising events when its
 * name or a parameter changes.
 */
using org.symefen.lumos.Kernel.Naming;
using org.symefen.lumos.Kernel.Messaging;
using org.symefen.lumos.Kernel.Devices;
using System.Collections.ObjectModel;
using LumosLIB.Kernel;
using LumosLIB.GUI.Facade;
using Lumos.GUI.Facade.DeviceProperties;

namespace Lumos.GUI.Facade.Devices
{
    public interface IDeviceBeamFacade : IGUIDeviceBeam, ILookupable, IGUIFacade
    {
        event FacadeChangedEvent<string> NameChanged;
        event FacadeParameterChangedEvent<object> ParameterChanged;

        ReadOnlyCollection<IDevicePropertyFacade> GUIProperties { get; }

        void updatePropertiesCache();
    }
}
