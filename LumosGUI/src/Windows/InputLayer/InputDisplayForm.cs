using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using LumosLIB.Tools.I18n;

namespace Lumos.GUI.Windows.InputLayer
{
    /// <summary>Shows the current value of input channels (channel name and value, newest values kept).</summary>
    public class InputDisplayForm : Form
    {
        private readonly ListView lvValues;
        private readonly Dictionary<string, ListViewItem> items = new Dictionary<string, ListViewItem>();

        public InputDisplayForm()
        {
            FormBorderStyle = FormBorderStyle.SizableToolWindow;
            ShowInTaskbar = false;
            ClientSize = new Size(320, 260);
            lvValues = new ListView { Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true };
            lvValues.Columns.Add(T._("Channel"), 200);
            lvValues.Columns.Add(T._("Value"), 90);
            Controls.Add(lvValues);
            Text = T._("Input Values");
        }

        /// <summary>Shows <paramref name="value"/> as the value of the channel.</summary>
        public void SetValue(string channelId, string channelName, object value)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new MethodInvoker(() => SetValue(channelId, channelName, value)));
                return;
            }
            ListViewItem item;
            if (!items.TryGetValue(channelId, out item))
            {
                item = new ListViewItem(new[] { channelName, string.Empty });
                items[channelId] = item;
                lvValues.Items.Add(item);
            }
            item.SubItems[1].Text = value == null ? string.Empty : value.ToString();
        }
    }
}
