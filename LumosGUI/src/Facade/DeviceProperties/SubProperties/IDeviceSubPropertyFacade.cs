using Lumos.GUI.Facade.Devices;
using org.symefen.lumos.Kernel.DeviceProperties.SubProperties;
using org.symefen.lumos.Kernel.Devices;
using LumosLIB.GUI.Facade;

namespace Lumos.GUI.Facade.DeviceProperties.SubProperties
{
    /// <summary>
    /// A sub-channel of a device property, with links up to its beam, its device and its root
    /// property.
    /// </summary>
    public interface IDeviceSubPropertyFacade : IGUIDeviceSubProperty, IDevicePropertyFacade, IParametersReloadable
    {
        /// <summary>
        /// the facade of the parent beam
        /// </summary>
        IDeviceBeamFacade ParentGUIBeam { get; }

        /// <summary>
        /// the device facade for the containing beam
        /// </summary>
        IDeviceFacade ParentGUIDevice { get; }

        /// <summary>
        /// the parent device property facade that contains all default properties of this device
        /// </summary>
        IDevicePropertyFacade RootGUIDeviceProperty { get; }
    }
}
