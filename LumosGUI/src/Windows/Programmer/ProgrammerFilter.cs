/*
 * A modal dialog built in code with two checked lists, devices and properties, filled from the
 * scene entries of the programmer scene of the current GUI session. The static ShowFilter builds
 * the dialog and shows it over the given owner or the main window. On Apply it turns the ticks
 * into a ProgrammerFilterPredicate. On cancel the predicate is null and the result false. A list
 * whose flag is off is disabled, and it always yields null, meaning no restriction for that list.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Lumos.GUI.BaseWindow;
using Lumos.GUI.Connection;
using Lumos.GUI.Exceptions;
using LumosLIB.GUI.Windows.Programmer;
using LumosLIB.Tools.I18n;
using org.symefen.lumos.Kernel.Scene.Entry;

namespace Lumos.GUI.Windows.Programmer
{
    /// <summary>
    /// The dialog that chooses which devices and properties of the programmer are taken (stored
    /// into a cue, preset or executor, or output). It lists what the programmer holds now, all
    /// ticked unless a former filter is given.
    /// </summary>
    public class ProgrammerFilter : LumosForm
    {
        private readonly CheckedListBox _devices;
        private readonly CheckedListBox _properties;
        /// <summary>
        /// Each flag sets both whether its list is enabled and whether chosen reports that list's
        /// ticks.
        /// </summary>
        private readonly bool _filterDevices;
        private readonly bool _filterProperties;

        /// <summary>
        /// The list shows ToString, that is Name, while the ID travels with it into the predicate.
        /// </summary>
        private class Item
        {
            public string ID;
            public string Name;
            public override string ToString() { return Name; }
        }

        /// <summary>
        /// Note the parameter order: filterProperties before filterDevices, the same as in
        /// ShowFilter.
        /// </summary>
        private ProgrammerFilter(ProgrammerFilterPredicate initial, bool filterProperties, bool filterDevices)
        {
            _filterDevices = filterDevices;
            _filterProperties = filterProperties;
            Text = T._("Programmer Filter");
            FormBorderStyle = FormBorderStyle.Sizable;
            MinimizeBox = false;
            MaximizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(460, 340);

            var table = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 2, RowCount = 2 };
            table.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50F));
            table.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50F));
            table.RowStyles.Add(new RowStyle(SizeType.Absolute, 20F));
            table.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            _devices = new CheckedListBox { Dock = DockStyle.Fill, CheckOnClick = true, Enabled = filterDevices };
            _properties = new CheckedListBox { Dock = DockStyle.Fill, CheckOnClick = true, Enabled = filterProperties };
            table.Controls.Add(new Label { Text = T._("Devices"), Dock = DockStyle.Fill }, 0, 0);
            table.Controls.Add(new Label { Text = T._("Properties"), Dock = DockStyle.Fill }, 1, 0);
            table.Controls.Add(_devices, 0, 1);
            table.Controls.Add(_properties, 1, 1);

            // Right-to-left flow: Cancel, added first, sits at the right edge, and Apply sits to
            // its left.
            var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 34, FlowDirection = FlowDirection.RightToLeft };
            var cancel = new Button { Text = T._("Cancel"), DialogResult = DialogResult.Cancel };
            var apply = new Button { Text = T._("Apply"), DialogResult = DialogResult.OK };
            buttons.Controls.Add(cancel);
            buttons.Controls.Add(apply);
            // Enter applies and Esc cancels; the buttons' DialogResult values close the dialog.
            AcceptButton = apply;
            CancelButton = cancel;

            Controls.Add(table);
            Controls.Add(buttons);
            fill(initial);
        }

        private void fill(ProgrammerFilterPredicate initial)
        {
            // Stays empty when there is no connection or no programmer scene, so the dialog still
            // opens, with empty lists.
            IEnumerable<IGUISceneEntry> entries = Enumerable.Empty<IGUISceneEntry>();
            try
            {
                var scene = ConnectionManager.getInstance().GuiSession.ProgrammerScene;
                if (scene != null && scene.GUISceneEntrys != null)
                    entries = scene.GUISceneEntrys.Where(c => c != null).ToList();
            }
            catch (NotConnectedException)
            {
            }

            // A device in several groups appears once, grouped by ID, with the name of its first
            // occurrence; the list is sorted by name.
            var devices = entries.Where(c => c.GUIDeviceGroup != null && c.GUIDeviceGroup.GUIDevices != null)
                .SelectMany(c => c.GUIDeviceGroup.GUIDevices)
                .GroupBy(c => c.ID).Select(g => new Item { ID = g.Key, Name = g.First().Name });
            foreach (var d in devices.OrderBy(c => c.Name))
                _devices.Items.Add(d, initial == null || initial.DeviceIDs == null || initial.DeviceIDs.Contains(d.ID));

            var properties = entries.Where(c => c.GUIDeviceProperty != null).Select(c => c.GUIDeviceProperty)
                .GroupBy(c => c.ID).Select(g => new Item { ID = g.Key, Name = g.First().DisplayName ?? g.First().Name });
            foreach (var p in properties.OrderBy(c => c.Name))
                _properties.Items.Add(p, initial == null || initial.PropertyIDs == null || initial.PropertyIDs.Contains(p.ID));
        }

        /// <summary>
        /// The ticked IDs, or null (all) when the list is not filtered or everything is ticked.
        /// </summary>
        private static IEnumerable<string> chosen(CheckedListBox list, bool filtered)
        {
            // Example: 3 devices with all 3 ticked gives null; with 2 ticked it gives those 2 IDs,
            // and with none ticked an empty list. An empty list box also gives null, since 0
            // equals 0.
            if (!filtered || list.CheckedItems.Count == list.Items.Count)
                return null;
            return list.CheckedItems.OfType<Item>().Select(c => c.ID).ToList();
        }

        private ProgrammerFilterPredicate Predicate
        {
            // Devices come first and properties second, as the predicate's constructor takes them.
            get { return new ProgrammerFilterPredicate(chosen(_devices, _filterDevices), chosen(_properties, _filterProperties)); }
        }

        /// <summary>
        /// Shows the filter for devices and properties. Returns true when the user applied it.
        /// </summary>
        public static bool ShowFilter(out ProgrammerFilterPredicate predicate)
        {
            return ShowFilter(out predicate, null, true, true, null);
        }

        /// <summary>
        /// Shows the filter, ticked as <paramref name="initial"/> says; only the lists whose flag
        /// is set can be changed. Returns true when the user applied it.
        /// </summary>
        public static bool ShowFilter(out ProgrammerFilterPredicate predicate, ProgrammerFilterPredicate initial, bool filterProperties, bool filterDevices, IWin32Window owner)
        {
            predicate = null;
            // Without an owner the dialog is placed over the main form when one exists.
            if (owner == null && WindowManager.getInstance().MainFormWindow != null)
                owner = WindowManager.getInstance().MainFormWindow;
            using (var dlg = new ProgrammerFilter(initial, filterProperties, filterDevices))
            {
                // Closing with the title bar button also returns Cancel, so the predicate stays
                // null.
                if (dlg.ShowDialog(owner) != DialogResult.OK)
                    return false;
                // Read before the using block disposes the dialog and its lists.
                predicate = dlg.Predicate;
                return true;
            }
        }
    }
}
