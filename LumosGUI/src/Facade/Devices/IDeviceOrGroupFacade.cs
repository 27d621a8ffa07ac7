/*
 * Common base for device and group facades: both expose property facades and keep a size and
 * position for each live view ID.
 */
using System;
using System.Collections.ObjectModel;
using System.Drawing;
using org.symefen.lumos.Kernel.Devices;
using LumosLIB.GUI.Facade;
using Lumos.GUI.Facade.DeviceProperties;

namespace Lumos.GUI.Facade.Devices
{
    public interface IDeviceOrGroupFacade : IGUIDeviceOrGroup, IGUIFacade, IConfigurable, IComparable<IDeviceOrGroupFacade>
    {
        ReadOnlyCollection<IDevicePropertyFacade> GUIProperties { get; }

        /// <summary>
        /// Sizes and positions are keyed by live view ID and returned as nullable values, so
        /// callers must handle the absent case.
        /// </summary>
        Size? getSizeForLiveView(string liveViewID);
        void setSizeForLiveView(string liveViewID, Size size);

        Point? getPositionForLiveView(string liveViewID);
        void setPositionForLiveView(string liveViewID, Point pos);

        void clearPositionForLiveView(string liveViewID);
    }
}
