// Stand-in for the USB desk-lamp library: a plain device stand-in. No lamp is attached unless the
// environment variable DESKLAMP_IDS names some (comma-separated IDs); a lamp keeps the brightness
// it was last given, so a run can read it back.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace DeskLamp
{
	public class DeskLampInstance : IDisposable
	{
		private static readonly Dictionary<string, byte> Lamps = new Dictionary<string, byte>();

		public DeskLampInstance(bool autoConnect, string id)
		{
			ID = id;
		}

		public static ReadOnlyCollection<string> GetAvailableDeskLamps()
		{
			var ids = (Environment.GetEnvironmentVariable("DESKLAMP_IDS") ?? string.Empty)
				.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(s => s.Trim());
			return ids.ToList().AsReadOnly();
		}

		public string ID { get; set; }

		public bool IsDisposed { get; private set; }

		public bool VerifyAvailable
		{
			get { return !IsDisposed && GetAvailableDeskLamps().Contains(ID); }
		}

		public bool HasExternalUSBDetection
		{
			get { return false; }
		}

		public bool ExternalUSBConnected
		{
			get { return false; }
		}

		/// <summary>The brightness the lamp shows; 0 when it isn't attached.</summary>
		public byte Brightness
		{
			get
			{
				byte value;
				lock (Lamps)
					return VerifyAvailable && Lamps.TryGetValue(ID, out value) ? value : (byte)0;
			}
			set
			{
				if (!VerifyAvailable)
					return;
				lock (Lamps)
					Lamps[ID] = value;
			}
		}

		public void Dispose()
		{
			IsDisposed = true;
		}
	}
}
