/*
 * Wraps a device facade in a grid row with number, address, name and model cells. Edits stay in
 * the cells until CommitChanges writes back only the values that differ from the device. The DMX
 * address is held parsed in _address: UpdateDMXAddressFromCell parses the cell text into it, and
 * UpdateAddressCellFromDMXAddress writes it back using format "U" when DisplayUniverse is true,
 * otherwise "A".
 */
using System;
using System.Windows.Forms;
using Lumos.GUI.Facade;

namespace Lumos.GUI.Controls.DataGrid
{
	internal class DeviceRow : DataGridViewRow
	{
        #region field definitions
        private readonly Facade.Devices.IDeviceFacade device;
		private readonly DataGridViewLumosTextBoxCell numberCell = new DataGridViewLumosTextBoxCell();
        private readonly DataGridViewLumosTextBoxCell addressCell = new DataGridViewLumosTextBoxCell();
		private readonly DataGridViewLumosTextBoxCell nameCell = new DataGridViewLumosTextBoxCell();
		private readonly DataGridViewLumosTextBoxCell modellCell = new DataGridViewLumosTextBoxCell();

		/// <summary>
		/// Set once from IsDMXDevice; when false the address cell stays empty and read-only, and
		/// setting DMXAddress stores the value without touching the cell.
		/// </summary>
		public readonly bool HasDMXAddress;

		private org.symefen.lumos.Kernel.Devices.DMXAddress? _address;

		private bool _displayUniverse = false;
        #endregion
        #region constructor
        public DeviceRow(Facade.Devices.IDeviceFacade device) 
		{
			this.device = device;
			Cells.Add(numberCell); 
			Cells.Add(addressCell);
			Cells.Add(nameCell);
			Cells.Add(modellCell);

			if (device.IsDMXDevice())
			{
				HasDMXAddress = true;
				var newDmxAddress = device.GetDmxAddress().Value;
				this.DMXAddress = newDmxAddress;
			}
			else
			{
				addressCell.Value = string.Empty;
				addressCell.ReadOnly = true;
				HasDMXAddress = false;
			}

			// Sub-devices show no number: the empty string left here makes DeviceNumber return
			// null, so CommitChanges never changes their number.
			if (!device.IsSubDevice)
			{
				numberCell.Value = device.Number;
				numberCell.ValueType = typeof(uint);
			}
			else
			{
				numberCell.Value = string.Empty;
				numberCell.ReadOnly = true;
			}
			nameCell.Value = device.Name;
			modellCell.Value = device.Model;
		}
        #endregion
        #region getter + setter
        public Facade.Devices.IDeviceFacade Device
		{
			get { return device; }
		}

		public string DeviceName
		{
			get { return nameCell.Value as string; }
		}

		public org.symefen.lumos.Kernel.Devices.DMXAddress? DMXAddress
		{
			get
			{
				return _address;
			}
			set
			{
				_address = value;
				if(HasDMXAddress)
					UpdateAddressCellFromDMXAddress();

			}
		}
        #endregion
        #region methods
        public void UpdateDMXAddressFromCell()
		{
			org.symefen.lumos.Kernel.Devices.DMXAddress newAddress;
			string cellValue = addressCell.Value as string;
			// Text that fails to parse leaves _address and the cell unchanged. Parsed text is
			// reformatted in the current display format and written back only when it differs from
			// the typed text.
			if (org.symefen.lumos.Kernel.Devices.DMXAddress.TryFromString(cellValue, out newAddress))
			{
				_address = newAddress;
				string addressAsString = newAddress.ToString(DisplayUniverse ? "U" : "A");
				if (addressAsString != cellValue)
					addressCell.Value = addressAsString;
			}
		}

        private void UpdateAddressCellFromDMXAddress()
        {
            if (!HasDMXAddress) return;
            if (_address.HasValue)
            {
                addressCell.Value = _address.Value.ToString(DisplayUniverse ? "U" : "A");
            }
            else
                addressCell.Value = string.Empty;
        }

        /// <summary>
        /// Null when the cell's value cannot convert to uint, e.g. the empty string on sub-device
        /// rows or non-numeric text.
        /// </summary>
        public uint? DeviceNumber
		{
			get
			{
				try
				{
					return Convert.ToUInt32(numberCell.Value);
				}
				catch (Exception)
				{
					return null;
				}
			}
		}

		/// <summary>
		/// Writes each field only if it differs from the device. A name must be non-empty, and a
		/// number must pass testParameter. The address is written only for a DMX device with a
		/// non-null address, through TrySetDmxAddress, whose result is not checked.
		/// </summary>
		internal void CommitChanges()
		{
			if (!string.IsNullOrEmpty(this.DeviceName) && !object.Equals(this.DeviceName, this.Device.Name))
			{
				this.Device.Name = this.DeviceName;
			}

			if (this.DeviceNumber != null && this.DeviceNumber != this.Device.Number && this.Device.testParameter(org.symefen.lumos.Kernel.Devices.DeviceParameter.PARA_DEVICE_NUMBER, this.DeviceNumber.GetValueOrDefault()) == true)
			{
				this.Device.setParameter(org.symefen.lumos.Kernel.Devices.DeviceParameter.PARA_DEVICE_NUMBER, this.DeviceNumber.GetValueOrDefault());
			}

			if (this.Device.IsDMXDevice() && this.DMXAddress != null)
			{
				var oldDmxAddress = this.Device.GetDmxAddress();
				if (!object.Equals(this.DMXAddress, oldDmxAddress))
				{
					this.Device.TrySetDmxAddress(this.DMXAddress.Value);
				}
			}
		}
        #endregion
        #region Properties

        /// <summary>
        /// Changing the flag reformats the address cell at once; assigning the current value does
        /// nothing.
        /// </summary>
        public bool DisplayUniverse {
			get
			{
				return _displayUniverse;
			}
			set
			{
				if (value != _displayUniverse)
				{
					_displayUniverse = value;
					UpdateAddressCellFromDMXAddress();
				}
			}
		}
        #endregion
    }
}
