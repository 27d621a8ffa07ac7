/*
 * A dockable tool window that lists MIDI ports from the MIDIManager's device info, the rule sets
 * of its loaded MIDI info, and a rolling log of incoming messages. Each time the window becomes
 * visible, RefreshLists reads the manager again, moves the one MidiMessageReceived subscription to
 * the current DeviceInformation if that object changed, and rebuilds the two upper lists. Incoming
 * messages are passed to the UI thread with BeginInvoke, inserted at the top and capped at
 * MAX_MESSAGES. Dispose detaches the subscription.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Lumos.GUI.BaseWindow;
using Lumos.GUI.MIDI;
using LumosLIB.GUI.Windows;
using LumosLIB.Tools.I18n;

namespace Lumos.GUI.Windows.MidiConsole
{
	/// <summary>
	/// Shows the MIDI ports of this computer, the rule sets of the project and the MIDI messages
	/// as they arrive (newest first).
	/// </summary>
	public class MidiConsole : ToolWindow
	{
		/// <summary>
		/// Cap on the message log: when the 201st line is inserted at index 0, the last (oldest)
		/// line is removed, which keeps 200.
		/// </summary>
		private const int MAX_MESSAGES = 200;

		private readonly ListBox lbPorts;
		private readonly ListBox lbRuleSets;
		private readonly ListBox lbMessages;
		private readonly Button bClear;
		/// <summary>
		/// The DeviceInformation whose event this window is subscribed to, or null; kept so the
		/// handler is detached from the same object it was attached to.
		/// </summary>
		private DeviceInformation listeningTo;

		public MidiConsole()
		{
			lbPorts = new ListBox { Dock = DockStyle.Fill, IntegralHeight = false };
			lbRuleSets = new ListBox { Dock = DockStyle.Fill, IntegralHeight = false };
			lbMessages = new ListBox { Dock = DockStyle.Fill, IntegralHeight = false, Font = new Font(FontFamily.GenericMonospace, 9f) };
			bClear = new Button { Dock = DockStyle.Bottom, Height = 25 };
			// Clear only empties the message log; the port and rule set lists keep their contents.
			bClear.Click += (s, e) => lbMessages.Items.Clear();

			var gbPorts = new GroupBox { Dock = DockStyle.Top, Height = 110 };
			gbPorts.Controls.Add(lbPorts);
			var gbRuleSets = new GroupBox { Dock = DockStyle.Top, Height = 110 };
			gbRuleSets.Controls.Add(lbRuleSets);
			var gbMessages = new GroupBox { Dock = DockStyle.Fill };
			gbMessages.Controls.Add(lbMessages);
			gbMessages.Controls.Add(bClear);
			// WinForms docks the controls added last first, so gbPorts takes the top edge,
			// gbRuleSets sits below it, and gbMessages fills what remains.
			Controls.Add(gbMessages);
			Controls.Add(gbRuleSets);
			Controls.Add(gbPorts);
			ClientSize = new Size(320, 420);

			Text = TabText = T._("MIDI Console");
			gbPorts.Text = T._("MIDI Ports");
			gbRuleSets.Text = T._("Rule Sets");
			gbMessages.Text = T._("Messages");
			bClear.Text = T._("Clear");

			MainFormMenu = MenuType.Windows;
		}

		protected override void OnVisibleChangedHook()
		{
			base.OnVisibleChangedHook();
			// The lists are only re-read when the window is shown, so later port or rule set
			// changes appear after it is hidden and shown again.
			if (Visible)
				RefreshLists();
		}

		private void RefreshLists()
		{
			MIDIManager midi = MIDIManager.getInstance();
			DeviceInformation info = midi.DeviceInfo;
			// Reference comparison: the handler moves only when the manager returns a different
			// object, so showing the window again adds no second subscription.
			if (info != listeningTo)
			{
				if (listeningTo != null)
					listeningTo.MidiMessageReceived -= MidiMessageReceived;
				listeningTo = info;
				if (info != null)
					info.MidiMessageReceived += MidiMessageReceived;
			}

			lbPorts.Items.Clear();
			if (info != null)
				lbPorts.Items.AddRange(info.Inputs.Concat(info.Outputs).Select(d => (object)(d.DeviceID + "  " + d.DeviceName)).ToArray());
			lbRuleSets.Items.Clear();
			if (midi.MidiInfo != null)
				lbRuleSets.Items.AddRange(midi.MidiInfo.RuleSets.Cast<object>().ToArray());
		}

		private void MidiMessageReceived(object sender, MidiEventArgs e)
		{
			// Messages that arrive after disposal are dropped, because BeginInvoke on a disposed
			// control fails.
			if (IsDisposed)
				return;
			// MIDI input arrives on the driver's thread.
			BeginInvoke(new Action(() =>
			{
				// A line reads like "14:03:07.125  <device>  <message>", newest on top.
				lbMessages.Items.Insert(0, DateTime.Now.ToString("HH:mm:ss.fff") + "  " + e.Device + "  " + e.Message);
				while (lbMessages.Items.Count > MAX_MESSAGES)
					lbMessages.Items.RemoveAt(lbMessages.Items.Count - 1);
			}));
		}

		protected override void Dispose(bool disposing)
		{
			// Detaching keeps the DeviceInformation from holding on to and calling a closed
			// window.
			if (disposing && listeningTo != null)
				listeningTo.MidiMessageReceived -= MidiMessageReceived;
			base.Dispose(disposing);
		}
	}
}
