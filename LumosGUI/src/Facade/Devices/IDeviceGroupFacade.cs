/*
 * Device group facade that lists its member devices, its sub-groups and both combined. It raises
 * events when the name, a parameter or any of the three lists changes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using org.symefen.lumos.Kernel.Devices;
using LumosLIB.GUI.Facade;
using LumosLIB.GUI.Windows.LiveView;
using LumosLIB.Kernel;

namespace Lumos.GUI.Facade.Devices
{
    public interface IDeviceGroupFacade : IGUIDeviceGroup, IDeviceOrGroupFacade, IComparable<IDeviceGroupFacade>, IParametersReloadable
    {
        ReadOnlyCollection<IDeviceFacade> GUIDevices { get; }
        ReadOnlyCollection<IDeviceGroupFacade> GUIGroups { get; }
        ReadOnlyCollection<IDeviceOrGroupFacade> GUIDevicesAndGroups { get; }

        event FacadeChangedEvent<string> NameChanged;
        event FacadeParameterChangedEvent<Object> ParameterChanged;
        /// <summary>
        /// Each list event hands the new contents to handlers as an enumerable, so they need not
        /// read the collection again.
        /// </summary>
        event FacadeChangedEvent<IEnumerable<IDeviceFacade>> DeviceListChanged;
        event FacadeChangedEvent<IEnumerable<IDeviceGroupFacade>> GroupListChanged;
        event FacadeChangedEvent<IEnumerable<IDeviceOrGroupFacade>> DevicesAndGroupsListChanged;

        /// <summary>
        /// Unlike the device facade, this returns a non-nullable display type, so every live view
        /// ID yields a value.
        /// </summary>
        EDeviceDisplayType getDisplayTypeForLiveView(string liveViewID);
    }
}
