/*
 * Device row for a sub-device that also keeps the parent device's facade; cells and CommitChanges
 * come from DeviceRow and act on the sub-device only.
 */
using DMXLIB;
using Lumos.GUI.Facade.Devices;
using System.Windows.Forms;

namespace Lumos.GUI.Controls.DataGrid
{
    internal class SubDeviceRow : DeviceRow
    {
        public SubDeviceRow(Facade.Devices.IDeviceFacade parentDevice, Facade.Devices.IDeviceFacade subDevice) :
            base(subDevice)
        {
            this._parentDevice = parentDevice;
        }

        public Facade.Devices.IDeviceFacade ParentDevice
        {
            get { return this._parentDevice; }
        }

        private readonly Facade.Devices.IDeviceFacade _parentDevice;
	}
}
