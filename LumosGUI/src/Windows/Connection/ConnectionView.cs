/*
 * A dialog that lets the user pick IPC or TCP, a host, a session name and auto-connect, then
 * connects or disconnects through the ConnectionManager singleton. The constructor loads the
 * manager's current settings into the controls and subscribes to its ConnectionEstablished and
 * ConnectionClosing events, and OnFormClosed removes those handlers again. Both events, and the
 * end of every button click, lead to RefreshState, which sets the label, the button text and which
 * inputs are enabled from the manager's Connected flag alone. The button click writes the form
 * values into the manager only when connecting, and it runs the blocking connect or disconnect on
 * a worker task that it awaits.
 */
using System;
using System.Drawing;
using System.Threading.Tasks;
using System.Windows.Forms;
using Lumos.GUI.BaseWindow;
using Lumos.GUI.Connection;
using LumosLIB.Tools.I18n;
using org.symefen.lumos.Kernel.GUISession;

namespace Lumos.GUI.Windows.Connection
{
	/// <summary>
	/// Connects the GUI to a kernel (local by IPC or remote by TCP) or disconnects it.
	/// </summary>
	public class ConnectionView : LumosForm
	{
		private readonly ComboBox cbConnection = new ComboBox();
		private readonly TextBox tbHost = new TextBox();
		private readonly TextBox tbSession = new TextBox();
		private readonly CheckBox cbAutoConnect = new CheckBox();
		private readonly Button bConnect = new Button();
		private readonly Label lState = new Label();

		public ConnectionView()
		{
			Text = T._("Connection");
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = MinimizeBox = false;
			StartPosition = FormStartPosition.CenterParent;
			ClientSize = new Size(360, 190);

			var table = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 2, RowCount = 6, Padding = new Padding(8) };
			table.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 110));
			table.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
			cbConnection.DropDownStyle = ComboBoxStyle.DropDownList;
			cbConnection.Items.AddRange(new object[] { EConnectionType.IPC, EConnectionType.TCP });
			// This handler also fires when the constructor sets SelectedItem, and RefreshState
			// applies the same TCP rule plus the connection state.
			cbConnection.SelectedIndexChanged += (s, e) => tbHost.Enabled = EConnectionType.TCP.Equals(cbConnection.SelectedItem);
			cbAutoConnect.Text = T._("Connect at start");
			cbAutoConnect.AutoSize = true;
			bConnect.Click += bConnect_Click;
			lState.AutoSize = true;
			table.Controls.Add(new Label { Text = T._("Connection"), AutoSize = true }, 0, 0);
			table.Controls.Add(cbConnection, 1, 0);
			table.Controls.Add(new Label { Text = T._("Host"), AutoSize = true }, 0, 1);
			table.Controls.Add(tbHost, 1, 1);
			table.Controls.Add(new Label { Text = T._("Session name"), AutoSize = true }, 0, 2);
			table.Controls.Add(tbSession, 1, 2);
			table.Controls.Add(cbAutoConnect, 1, 3);
			table.Controls.Add(lState, 0, 4);
			table.SetColumnSpan(lState, 2);
			table.Controls.Add(bConnect, 1, 5);
			Controls.Add(table);

			ConnectionManager cm = ConnectionManager.getInstance();
			// The list holds only IPC and TCP, so any other stored type is shown as IPC rather
			// than being assigned a value that is not in the list.
			cbConnection.SelectedItem = cm.Connection == EConnectionType.TCP ? EConnectionType.TCP : EConnectionType.IPC;
			tbHost.Text = cm.RemoteHost;
			tbSession.Text = cm.SessionName;
			cbAutoConnect.Checked = cm.AutoConnect;
			// The singleton's events hold references to this form, so the handlers must be removed
			// in OnFormClosed or they keep calling a closed form.
			cm.ConnectionEstablished += ConnectionChanged;
			cm.ConnectionClosing += ConnectionChanged;
			RefreshState();
		}

		protected override void OnFormClosed(FormClosedEventArgs e)
		{
			ConnectionManager.getInstance().ConnectionEstablished -= ConnectionChanged;
			ConnectionManager.getInstance().ConnectionClosing -= ConnectionChanged;
			base.OnFormClosed(e);
		}

		private void ConnectionChanged(object sender, EventArgs e)
		{
			if (IsDisposed) return;
			// The events may be raised on the worker thread used by bConnect_Click. BeginInvoke
			// moves the refresh onto the UI thread without blocking the thread that raised the
			// event.
			if (InvokeRequired) BeginInvoke(new Action(RefreshState));
			else RefreshState();
		}

		private void RefreshState()
		{
			bool connected = ConnectionManager.getInstance().Connected;
			lState.Text = connected ? T._("Connected") : T._("Not connected");
			bConnect.Text = connected ? T._("Disconnect") : T._("Connect");
			cbConnection.Enabled = tbSession.Enabled = !connected;
			tbHost.Enabled = !connected && EConnectionType.TCP.Equals(cbConnection.SelectedItem);
			// This re-enables the button that bConnect_Click disables while its work runs.
			bConnect.Enabled = true;
		}

		private async void bConnect_Click(object sender, EventArgs e)
		{
			ConnectionManager cm = ConnectionManager.getInstance();
			// The button stays disabled until the awaited work ends, so a second click can't start
			// another connect or disconnect.
			bConnect.Enabled = false;
			if (cm.Connected)
			{
				await Task.Run(() => cm.disconnect(false));
			}
			else
			{
				// The list holds only EConnectionType values and the constructor always selects
				// one, so the cast finds a value.
				cm.Connection = (EConnectionType)cbConnection.SelectedItem;
				cm.RemoteHost = tbHost.Text;
				cm.SessionName = tbSession.Text;
				cm.AutoConnect = cbAutoConnect.Checked;
				lState.Text = T._("Connecting...");
				EConnectResult result = await Task.Run(() => cm.tryConnect());
				// ALREADY_CONNECTED counts as success here; only the other results show a warning.
				if (result != EConnectResult.SUCCESS && result != EConnectResult.ALREADY_CONNECTED)
					MessageBox.Show(this, T._("Unable to connect: {0}", result), Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
			}
			// The form may have been closed while the task was awaited.
			if (!IsDisposed) RefreshState();
		}
	}
}
