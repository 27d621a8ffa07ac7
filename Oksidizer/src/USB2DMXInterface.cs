/*
 * Drives the device through the native command entry point: enabling opens it, disabling closes
 * it, and each send copies values into a 512-byte unmanaged buffer and pushes the whole buffer
 * out, so channels not touched keep their last values.
 */
using System;
using System.Runtime.InteropServices;
using DMXLIB;

namespace org.symefen.lumos.Kernel.DMX
{
	public class USB2DMXInterface : AbstractDMXInterface
	{
		private readonly IntPtr _buffer;
		readonly static IntPtr NULL = IntPtr.Zero;
		public USB2DMXInterface(DMXInterfaceMetadata meta)
			: base(meta, false)
		{
			// One byte per channel for a full 512-channel universe, zeroed here and freed in
			// DisposeHook.
			_buffer = Marshal.AllocHGlobal(512);
			if( _buffer == NULL )
				throw new Exception("Could not allocate memory for buffer");
			Marshal.Copy(new byte[512], 0, _buffer, 512);
		}

		protected override void DisposeHook()
		{
			if( _buffer != NULL )
				Marshal.FreeHGlobal(_buffer);
		}

		public override ESendMode SendMode
		{
            get { return ESendMode.FULL_UNIVERSE; }
		}

		protected override void OnEnable()
		{
			EOKSIDReturn dwStatus = OksidizerWrapper.OksidCommand(EOKSIDCommand.OPEN, 0, NULL);
			if (dwStatus != EOKSIDReturn.OK)
				Logger.Error("Could not open Oksidizer USB2DMX: {0}", dwStatus);
		}

		protected override void OnDisable()
		{
			// Only ERROR_COMMAND is logged here, whereas opening logs any status other than OK.
			if (OksidizerWrapper.OksidCommand(EOKSIDCommand.CLOSE, 0, NULL) == EOKSIDReturn.ERROR_COMMAND)
				Logger.Error("Could not close Oksidizer USB2DMX");
		}

		protected override void SendDMXInternal(int port, int address, byte[] values)
		{
			// The port argument is not used; the buffer keeps earlier writes between sends.
			Marshal.Copy(values, 0, DMXTools.Offset(_buffer, address), values.Length);
			if (OksidizerWrapper.OksidCommand(EOKSIDCommand.DMXOUT, 512, _buffer) == EOKSIDReturn.ERROR_COMMAND)
				Logger.Error("Could not send dmx universe");
		}
	}
}
