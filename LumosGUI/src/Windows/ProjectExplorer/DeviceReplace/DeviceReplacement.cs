using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Lumos.GUI.BaseWindow;
using Lumos.GUI.Connection;
using Lumos.GUI.Exceptions;
using Lumos.GUI.Facade.Devices;
using LumosControls.Controls;
using LumosLIB.Tools;
using LumosLIB.Tools.I18n;

namespace Lumos.GUI.Windows.ProjectExplorer.DeviceReplace
{
    /// <summary>
    /// Chooses the device of the project that replaces a device: the other devices are listed
    /// (those of the same type first); OK takes the selected one as Replacement.
    /// </summary>
    public class DeviceReplacement : LumosForm
    {
        private readonly IDeviceFacade device;
        private readonly ListView lvDevices;
        private readonly LumosButton bOK;
        private readonly LumosButton bCancel;

        public DeviceReplacement(IDeviceFacade device)
        {
            if (device == null)
                throw new ArgumentNullException("device");
            this.device = device;

            lvDevices = new ListView { Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true, MultiSelect = false, HideSelection = false };
            lvDevices.Columns.Add(T._("Number"), 60);
            lvDevices.Columns.Add(T._("Name"), 200);
            lvDevices.Columns.Add(T._("Type"), 200);
            lvDevices.SelectedIndexChanged += (s, e) => bOK.Enabled = Replacement != null;
            lvDevices.DoubleClick += (s, e) => { if (Replacement != null) { DialogResult = DialogResult.OK; Close(); } };
            bOK = new LumosButton { DialogResult = DialogResult.OK, Width = 75, Enabled = false };
            bCancel = new LumosButton { DialogResult = DialogResult.Cancel, Width = 75 };
            var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 35, FlowDirection = FlowDirection.RightToLeft };
            buttons.Controls.AddRange(new Control[] { bCancel, bOK });
            Controls.Add(lvDevices);
            Controls.Add(buttons);
            AcceptButton = bOK;
            CancelButton = bCancel;
            ClientSize = new Size(500, 400);
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;

            Text = T._("Replace Device [{0}]", device.Name);
            bOK.Text = T._("Replace");
            bCancel.Text = T._("Cancel");

            FillList();
        }

        /// <summary>The device chosen; null if none is selected.</summary>
        public IDeviceFacade Replacement
        {
            get { return lvDevices.SelectedItems.Count == 1 ? lvDevices.SelectedItems[0].Tag as IDeviceFacade : null; }
        }

        private void FillList()
        {
            try
            {
                if (!ConnectionManager.getInstance().Connected)
                    return;
                var others = ConnectionManager.getInstance().GuiSession.Devices
                    .Traverse(c => c.GUISubDevices)
                    .Where(d => d.ID != device.ID)
                    .OrderBy(d => d.Type == device.Type ? 0 : 1)
                    .ThenBy(d => d.Number);
                foreach (IDeviceFacade d in others)
                    lvDevices.Items.Add(new ListViewItem(new[] { d.Number.ToString(), d.Name, d.Type }) { Tag = d });
            }
            catch (NotConnectedException)
            {
            }
        }
    }
}
