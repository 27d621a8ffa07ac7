/*
 * Device facade for the GUI that exposes beams, sub-devices and the parent device. It raises name,
 * parameter, sub-device and custom image events, and keeps a display type for each live view ID.
 */
using System.Collections.ObjectModel;
using System.Drawing;
using org.symefen.lumos.Kernel.Devices;
using LumosLIB.GUI.Facade;
using LumosLIB.GUI.Windows.LiveView;
using LumosLIB.Kernel;
using System;

namespace Lumos.GUI.Facade.Devices
{
    public interface IDeviceFacade : IGUIDevice, IDeviceOrGroupFacade, IComparable<IDeviceFacade>, IParametersReloadable
    {
        /// <summary>
        /// The new modifier hides the GUIBeams member inherited through the base interfaces, so
        /// callers typed as this interface see beam facades.
        /// </summary>
        new ReadOnlyCollection<IDeviceBeamFacade> GUIBeams { get; }
        ReadOnlyCollection<IDeviceFacade> GUISubDevices { get; }
        IDeviceFacade GUIParentDevice { get; }
        IDeviceFacade GetSubDeviceByID(string subDevice);


        event FacadeChangedEvent<string> NameChanged;
        event FacadeParameterChangedEvent<object> ParameterChanged;
        event EventHandler<SubDeviceChangedEventArgs> SubDeviceChanged;

        event FacadeChangedEvent<Image> CustomImageChanged;
        Image CustomImage { get; set; }

        /// <summary>
        /// Returns a nullable display type, so callers must handle null for a live view ID.
        /// </summary>
        EDeviceDisplayType? getDisplayTypeForLiveView(string liveViewID);
        void setDisplayTypeForLiveView(string liveViewID, EDeviceDisplayType type);
    }
}
