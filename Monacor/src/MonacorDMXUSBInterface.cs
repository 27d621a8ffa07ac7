using System;
using System.ComponentModel;
using System.Linq;
using System.Timers;
using DMXLIB;

namespace org.symefen.lumos.Kernel.DMX
{
	/// <summary>
	/// Buffers channel values written by the host and pushes the whole buffer to the model's native
	/// library from a timer-driven background worker.
	/// </summary>
	public class MonacorDMXUSBInterface : AbstractDMXInterface
	{

		#region Variables

		private readonly byte _id;
		private readonly UInt16 _maxchannel;

		private readonly Byte[] _buffer;

		#region Worker

		private readonly BackgroundWorker _worker;
		private readonly Timer _timer;
		private volatile Boolean _workAgain;

		#endregion Worker

		#endregion Variables

		public MonacorDMXUSBInterface(DMXInterfaceMetadata meta)
			: base(meta, false)
		{
			_timer = new System.Timers.Timer();
			_timer.Elapsed += _timer_Elapsed;
			_timer.Interval = 30;

			_worker = new BackgroundWorker();
			_worker.WorkerSupportsCancellation = true;
			_worker.DoWork += worker_DoWork;

			// Model is chosen by serial prefix; only the 510 model gets the slower 40 ms interval,
			// the others keep 30 ms.
			if (Metadata.SerialNr.StartsWith("DMX-510USB"))
			{
				_timer.Interval = 40;
				_id = MonacorDMX510Wrapper.ID_510;
				_maxchannel = MonacorDMX510Wrapper.MAX_CHANNEL;
			}
			else if (Metadata.SerialNr.StartsWith("DMX-120"))
			{
				_id = MonacorDMX120Wrapper.ID_120;
				_maxchannel = MonacorDMX120Wrapper.MAX_CHANNEL;
			}
			else if (Metadata.SerialNr.StartsWith("DMX-60"))
			{
				_id = MonacorDMX60Wrapper.ID_60;
				_maxchannel = MonacorDMX60Wrapper.MAX_CHANNEL;
			}
			else
			{
				// Any serial not starting with one of the three known prefixes makes construction
				// fail.
				throw new Exception(String.Format("Could not parse Interface Serial: {0}", Metadata.SerialNr));
			}

			// Always sized for the largest model (510), so indexing up to 509 stays in range even
			// for the 120 and 64 channel models.
			_buffer = new Byte[MonacorDMX510Wrapper.MAX_CHANNEL];
		}

		/// <summary>
		/// Gets Special Interface Options
		/// </summary>
		public override EInterfaceOptions Options
		{
			get { return EInterfaceOptions.NONE; }
		}

		#region Loop Thread

		#region IDMXInterface Member

		/// <summary>
		/// Retrieves the Send Mode of the Interface
		/// </summary>
		public override ESendMode SendMode
		{
			get { return ESendMode.FULL_UNIVERSE; }
		}

		#endregion

		/// <summary>
		/// Sends DMX Data to the specified Address.
		/// This Method should not be blocking or lag free and is intended to be used while streaming DMX Data at a high Priority (>50fps)
		/// </summary>
		/// <param name="port">Port Index</param>
		/// <param name="address">Channel Number (Address) to start Writing from</param>
		/// <param name="values">DMX Values to write to the Channels, starting from the Beginning (Byte 0 => addr, Byte 1 => addr+1, ...)</param>
		protected override void SendDMXInternal(Int32 port, Int32 address, Byte[] values)
		{
			// Writes at or past the model's channel count are dropped silently.
			if (address >= _maxchannel)
			{
				return;
			}

			var length = (UInt16)values.Length;
			// Clips the copy so it ends at _maxchannel, e.g. address 500 with 20 values on a 510
			// model copies only 10.
			if ((length + address) > _maxchannel)
			{
				length = (UInt16)(_maxchannel - address);
			}

			Array.Copy(values, 0, _buffer, address, length);
		}

		/// <summary>
		/// Sends DMX Data to the specified Address.
		/// This Method should not be blocking or lag free and is intended to be used while streaming DMX Data at a high Priority (>50fps)
		/// </summary>
		/// <param name="port">Port Index</param>
		/// <param name="address">Channel Number to send the Data to</param>
		/// <param name="value">Value to write to the Channel</param>
		protected override void SendDMXInternal(Int32 port, Int32 address, byte value)
		{
			if (address >= _maxchannel)
				return;
			// Writes into the shared buffer without locking; the worker may send a mix of old and
			// new values in one pass.
			_buffer[address] = value;
		}

		/// <summary>
		/// Operations to perform when the DMX-Interface gets enabled
		/// </summary>
		protected override void OnEnable()
		{
			_timer.Enabled = true;
		}

		/// <summary>
		/// Operations to perform when the DMX-Interface gets disabled
		/// </summary>
		protected override void OnDisable()
		{
			_timer.Enabled = false;
			if (_worker.IsBusy)
			{
				// Spins until the worker finishes its current pass, so OnDisable blocks for up to
				// one native send, or 500 ms after an error.
				_worker.CancelAsync();
				while (_worker.IsBusy) ;
			}
		}

		private void worker_DoWork(object sender, DoWorkEventArgs args)
		{
			do
			{
				// Cleared before sending so a timer tick during this pass requests exactly one
				// more pass.
				_workAgain = false;
				try
				{
					if (_id == MonacorDMX510Wrapper.ID_510)
					{
						// Second argument is the highest index, i.e. 509 for the 510-byte buffer.
						MonacorDMX510Wrapper.SetLevel(_buffer, _buffer.Length - 1);
					}
					else if (_id == MonacorDMX120Wrapper.ID_120)
					{
						// Byte counter is enough because both per-channel models have at most 120
						// channels.
						for (Byte idx = 0; idx < MonacorDMX120Wrapper.MAX_CHANNEL; idx++)
						{
							MonacorDMX120Wrapper.OutDMX(idx, _buffer[idx]);
						}
					}
					else if (_id == MonacorDMX60Wrapper.ID_60)
					{
						for (Byte idx = 0; idx < MonacorDMX60Wrapper.MAX_CHANNEL; idx++)
						{
							MonacorDMX60Wrapper.OutDMX(idx, _buffer[idx]);
						}
					}
				}
				catch (Exception ex)
				{
					Logger.Error("Error writing dmx values: {0}", ex, ex.Message);
					// Backs off after a native failure so errors are not logged on every tick.
					System.Threading.Thread.Sleep(500);
				}
			} while (_workAgain && !_worker.CancellationPending);
		}

		private void _timer_Elapsed(object sender, ElapsedEventArgs args)
		{
			// Ticks that arrive while a send is running are merged into one repeat pass instead of
			// starting a second worker.
			if (_worker.IsBusy)
			{
				_workAgain = true;
			}
			else
			{
				_worker.RunWorkerAsync();
			}
		}

		#endregion

		protected override void DisposeHook()
		{
			if (_timer != null)
				_timer.Dispose();
			if (_worker != null)
				_worker.Dispose();
		}
	}
}
