/*
 * Polls a desk lamp on a timer while Enabled is true and raises DeskLampAvailableChanged when the
 * computed availability flips. Init must run before the timer is enabled or Brightness is used,
 * because both dereference the lamp instance. Each tick reads the configured ID, resolves it
 * against the lamps found, then checks availability and external USB state, waiting at most 50 ms
 * for each, and stores the result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using LumosLIB.Tools;

using DeskLamp;

using Lumos.GUI.Settings;

namespace Lumos.GUI.WindowManagement
{
	/// <summary>
	/// polls the DeskLamp and reports changes of its availability
	/// </summary>
	internal class WindowManagerDeskLampSupport : IDisposable
	{
		private DeskLampInstance deskLamp;
		/// <summary>
		/// The timer is created stopped, and only the Enabled setter starts or stops it.
		/// </summary>
		private readonly Timer deskLampTimer;

		public event EventHandler<EventArgs> DeskLampAvailableChanged;

		private bool _enabled = false;
		/// <summary>
		/// This is set while a tick runs, so an overlapping callback returns at once instead of
		/// polling at the same time.
		/// </summary>
		private bool _doubleTriggerFlag = false;

		public WindowManagerDeskLampSupport()
		{
			IsAvailable = false;
			deskLampTimer = new Timer(new TimerCallback(DeskLampTimer_Tick));
			deskLampTimer.Change(Timeout.Infinite, Timeout.Infinite);
		}

		public bool Enabled
		{
			get { return _enabled; }
			set
			{
				if (value != _enabled)
				{
					_enabled = value;

					if (value)
						deskLampTimer.Change(4000, 4000);
					else
						deskLampTimer.Change(Timeout.Infinite, Timeout.Infinite);
				}
			}
		}

		public void Init()
		{
			deskLamp = new DeskLampInstance(true, "0");
		}

		private void DeskLampTimer_Tick(object state)
		{
			if (_doubleTriggerFlag)
				return;
			try
			{
				_doubleTriggerFlag = true;

				//get current desklampID from settings
				string newID = SettingsManager.getInstance().getGuiSetting<string>(WindowManager.DESKLAMP_ID_SETTING, true);
				string modifiedID = newID;
				IEnumerable<string> deskLamps = null;

				//try to get available desklamps with timeout
				Task<System.Collections.ObjectModel.ReadOnlyCollection<string>> dlOnTask = Task.Factory.StartNew<System.Collections.ObjectModel.ReadOnlyCollection<string>>(() => DeskLampInstance.GetAvailableDeskLamps());
				// A lookup slower than 50 ms counts as no lamps found for this tick.
				if (dlOnTask.Wait(50))
					deskLamps = dlOnTask.Result.NullToEmpty();
				else
					deskLamps = Enumerable.Empty<string>();

				// An empty setting falls back to the first lamp found, or to "0" when none is
				// found.
				if (string.IsNullOrEmpty(modifiedID))
					modifiedID = deskLamps.FirstOrDefault() ?? "0";

				if (modifiedID != deskLamp.ID)//desklamp changed?
					deskLamp.ID = modifiedID;

				//check availability with timeout
				Task<bool> availableTask = Task.Factory.StartNew(() => !deskLamp.IsDisposed && deskLamp.VerifyAvailable);
				// A lamp that takes more than 50 ms to answer is treated as unavailable.
				bool newAvailableState = availableTask.Wait(50) && availableTask.Result;

				// The chosen lamp is saved to settings only if it verifies within 50 ms.
				if (modifiedID == "0" && newID == "0" && !newAvailableState && deskLamps.NotEmpty())//load desklamp automatically because it's the only one and in normal mode (0)
				{
					deskLamp.ID = modifiedID = deskLamps.FirstOrDefault();
					availableTask = Task.Factory.StartNew(() => deskLamp.VerifyAvailable);
					newAvailableState = availableTask.Wait(50) && availableTask.Result;
					if (newAvailableState)
						SettingsManager.getInstance().setGuiSetting(WindowManager.DESKLAMP_ID_SETTING, modifiedID);
				}

				//verify that there is no external alert - timeout to prevent blocking by dll
				Task<bool?> externalTask = Task.Factory.StartNew<bool?>(() =>
				{
					if (!deskLamp.IsDisposed && deskLamp.HasExternalUSBDetection)
						return deskLamp.ExternalUSBConnected;
					return null;
				});

				// An external USB connection forces availability to false, while a timeout or null
				// leaves it unchanged.
				if (externalTask.Wait(50))
					if (externalTask.Result.HasValue)
						newAvailableState &= !externalTask.Result.Value;

				//store
				if (IsAvailable != newAvailableState)
				{
					IsAvailable = newAvailableState;
					if (DeskLampAvailableChanged != null)
						DeskLampAvailableChanged(this, EventArgs.Empty);
				}
			}
			finally
			{
				// This is cleared in finally, so an exception in one tick does not block every
				// later tick.
				_doubleTriggerFlag = false;
			}
		}

		public bool IsAvailable { get; private set; }

		public byte Brightness
		{
			get { return deskLamp.Brightness; }
			set { deskLamp.Brightness = value; }
		}

		public void Dispose()
		{
			deskLampTimer.Dispose();
			deskLamp.Dispose();
		}
	}
}
