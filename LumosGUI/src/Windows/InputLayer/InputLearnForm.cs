/*
 * A dialog that lists the channels seen while the user moves a control, and lets the user pick one
 * to link. The caller pushes each new list through SetLearnEntries, which may be called from
 * another thread, and reads SelectedEntry after the dialog closes with OK. Rows flagged Disabled
 * are shown grey and never count as a selection. OK and double-click therefore only close the
 * dialog with OK when a linkable row is selected.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using LumosLIB.Tools.I18n;

namespace Lumos.GUI.Windows.InputLayer
{
    /// <summary>One channel seen while learning: its ID, name, how far it moved and whether it may be linked.</summary>
    public class LearnFormEntry
    {
        public LearnFormEntry(string channelId, string channelName, double channelChange, bool disabled)
        {
            ChannelID = channelId;
            ChannelName = channelName;
            ChannelChange = channelChange;
            Disabled = disabled;
        }

        public string ChannelID { get; private set; }
        public string ChannelName { get; private set; }
        public double ChannelChange { get; private set; }
        /// <summary>The channel can't be linked (shown, but not selectable).</summary>
        public bool Disabled { get; private set; }
        public object Tag { get; set; }
    }

    /// <summary>
    /// Learn an input: while open it lists the channels that moved (the caller fills it through
    /// SetLearnEntries); OK takes the selected one.
    /// </summary>
    public class InputLearnForm : Form
    {
        private readonly Label lInfo;
        private readonly ListView lvEntries;
        private readonly Button bOK;
        private readonly Button bCancel;

        public InputLearnForm()
        {
            FormBorderStyle = FormBorderStyle.SizableToolWindow;
            StartPosition = FormStartPosition.CenterParent;
            ShowInTaskbar = false;
            TopMost = true;
            ClientSize = new Size(420, 300);

            lInfo = new Label { Dock = DockStyle.Top, Height = 36, Padding = new Padding(6) };
            lvEntries = new ListView { Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true, MultiSelect = false, HideSelection = false };
            lvEntries.Columns.Add(T._("Channel"), 220);
            lvEntries.Columns.Add(T._("Change"), 80);
            lvEntries.Columns.Add(T._("ID"), 100);
            // OK follows SelectedEntry, so selecting a grey row leaves the button disabled.
            lvEntries.SelectedIndexChanged += (s, e) => bOK.Enabled = SelectedEntry != null;
            lvEntries.DoubleClick += (s, e) => { if (SelectedEntry != null) { DialogResult = DialogResult.OK; Close(); } };

            // RightToLeft flow puts Cancel, which is added first, at the right edge, with OK to
            // its left.
            var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 36, FlowDirection = FlowDirection.RightToLeft, Padding = new Padding(3) };
            bCancel = new Button { Width = 75 };
            bOK = new Button { Width = 75, Enabled = false };
            bOK.Click += (s, e) => { DialogResult = DialogResult.OK; Close(); };
            bCancel.Click += (s, e) => { DialogResult = DialogResult.Cancel; Close(); };
            buttons.Controls.Add(bCancel);
            buttons.Controls.Add(bOK);

            // The Fill list is added first, so it is docked last and takes only the space left
            // between the Top label and the Bottom buttons.
            Controls.Add(lvEntries);
            Controls.Add(lInfo);
            Controls.Add(buttons);
            // Escape closes the dialog through the Cancel handler.
            CancelButton = bCancel;

            Text = T._("Learn Input");
            lInfo.Text = T._("Move the control that shall be linked, then select it here.");
            bOK.Text = T._("OK");
            bCancel.Text = T._("Cancel");
        }

        /// <summary>Shows the entries (in the given order); the selection is kept where possible.</summary>
        public void SetLearnEntries(IEnumerable<LearnFormEntry> entries)
        {
            if (InvokeRequired)
            {
                // The entries are copied now because a lazy sequence would otherwise be enumerated
                // later, on the UI thread. The call then re-enters on that thread.
                var list = entries.ToList();
                BeginInvoke(new MethodInvoker(() => SetLearnEntries(list)));
                return;
            }
            // The selected ID is read before Clear, which drops the selection.
            string selectedId = SelectedEntry == null ? null : SelectedEntry.ChannelID;
            lvEntries.BeginUpdate();
            lvEntries.Items.Clear();
            foreach (LearnFormEntry entry in entries)
            {
                // Tag keeps the entry so SelectedEntry can recover it. The change is shown with up
                // to three decimals, so 0.12345 shows as "0.123" and 2 as "2".
                var item = new ListViewItem(new[] { entry.ChannelName, entry.ChannelChange.ToString("0.###"), entry.ChannelID }) { Tag = entry };
                if (entry.Disabled)
                    item.ForeColor = SystemColors.GrayText;
                lvEntries.Items.Add(item);
                // A row is reselected only if it has the same ID and is not disabled. If the old
                // channel is now missing or disabled, no row is selected.
                if (entry.ChannelID == selectedId && !entry.Disabled)
                    item.Selected = true;
            }
            lvEntries.EndUpdate();
        }

        /// <summary>The selected (linkable) entry; null if none.</summary>
        public LearnFormEntry SelectedEntry
        {
            get
            {
                if (lvEntries.SelectedItems.Count == 0)
                    return null;
                var entry = lvEntries.SelectedItems[0].Tag as LearnFormEntry;
                // A row whose Tag is not a LearnFormEntry, or whose entry is disabled, gives null.
                return entry == null || entry.Disabled ? null : entry;
            }
        }
    }
}
