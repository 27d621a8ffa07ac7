using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Lumos.GUI;
using Lumos.GUI.Actions;
using Lumos.GUI.BaseWindow;
using Lumos.GUI.ChannelOverview.DMX;
using Lumos.GUI.Plugin;
using Lumos.GUI.Windows;
using Lumos.GUI.Windows.DMXInterface;
using Lumos.GUI.Windows.dmxOutput;
using Lumos.Tests.GUIProject;
using LumosLIB.GUI.Facade;
using org.symefen.lumos.Kernel.DMX;

namespace Lumos.Tests.GUIDMX
{
    /// <summary>
    /// Does the DMX jobs in the GUI's domain through the windows' own handlers: the DMX Interfaces window
    /// (add, configure, advanced settings, delete, refresh), the Channel Overview and the DMX-In => DMX-Out
    /// mapping dialog; reads back what they show and what the kernel keeps.
    /// </summary>
    public sealed class DmxDriver : MarshalByRefObject
    {
        public override object InitializeLifetimeService() { return null; }

        private static GuiDriver Gui => GuiDriver.Current;

        private static IEnumerable<Control> All(Control c) => c.Controls.Cast<Control>().SelectMany(x => new[] { x }.Concat(All(x)));

        private static T WaitFor<T>(Func<T> f, int ms = 20000) where T : class
        {
            DateTime end = DateTime.UtcNow.AddMilliseconds(ms);
            while (DateTime.UtcNow < end)
            {
                T t = f();
                if (t != null)
                    return t;
                Thread.Sleep(100);
            }
            return null;
        }

        private static T Field<T>(object o, string name) => (T)o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);

        /// <summary>A field or property of an object whose class the tests can't see.</summary>
        private static T Member<T>(object o, string name)
        {
            const BindingFlags all = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;
            FieldInfo f = o.GetType().GetField(name, all);
            return (T)(f != null ? f.GetValue(o) : o.GetType().GetProperty(name, all).GetValue(o));
        }

        private static void Post(Action a) => Gui.Main.BeginInvoke(a);

        private static T Window<T>() where T : BaseWindow => WindowManager.getInstance().GuiWindows.OfType<T>().First();

        private static T Dialog<T>() where T : Form => WaitFor(() => GuiDriver.RunOnGui(() => Application.OpenForms.OfType<T>().LastOrDefault(f => f.Visible)));

        /// <summary>File -> New Project; a loaded project is closed without saving.</summary>
        public void NewProject()
        {
            Gui.NewProject();
        }

        /// <summary>Opens a window from its menu entry (ActShowWindow/&lt;id&gt;).</summary>
        public void Open(string type)
        {
            string id = GuiDriver.RunOnGui(() => WindowManager.getInstance().GuiWindows.First(w => w.GetType().Name == type).WindowID);
            Gui.Click("ActShowWindow/" + id);
            Gui.Idle();
        }

        #region DMX Interfaces window

        private static DMXInterfaceForm Interfaces => Window<DMXInterfaceForm>();

        private static DataGridView Grid => Field<DataGridView>(Interfaces, "interfacegrid");

        /// <summary>The grid's rows: the cells' values joined by '|'.</summary>
        public string[] Rows()
        {
            return GuiDriver.RunOnGui(() => Grid.Rows.Cast<DataGridViewRow>()
                .Select(r => string.Join("|", r.Cells.Cast<DataGridViewCell>().Select(c => Convert.ToString(c.Value)))).ToArray());
        }

        /// <summary>
        /// "Add Interface": chooses the interface of this model in NewDMXInterfaceForm; when the interface asks for
        /// its configuration, the parameters are set in the ItemConfig that comes up. The names shown in the form.
        /// </summary>
        public string[] AddInterface(string model, Dictionary<string, object> parameters)
        {
            int before = Rows().Length;
            Post(() => Field<ToolStripItem>(Interfaces, "tsbAdd").PerformClick());
            NewDMXInterfaceForm add = Dialog<NewDMXInterfaceForm>();
            string[] shown = GuiDriver.RunOnGui(() =>
            {
                TreeView tree = All(add).OfType<TreeView>().First();
                var nodes = tree.Nodes.Cast<TreeNode>().SelectMany(Flatten).ToList();
                tree.SelectedNode = nodes.FirstOrDefault(n => { tree.SelectedNode = n; return add.SelectedInterface?.Metadata?.Model == model; });
                All(add).OfType<Button>().First(b => b.DialogResult == DialogResult.OK).PerformClick();
                return nodes.Select(n => n.Text).ToArray();
            });
            if (parameters != null)
                Configure(parameters);
            WaitFor(() => Rows().Length > before ? "" : null);
            return shown;
        }

        private static IEnumerable<TreeNode> Flatten(TreeNode n) => new[] { n }.Concat(n.Nodes.Cast<TreeNode>().SelectMany(Flatten));

        /// <summary>Sets the parameters in the ItemConfig dialog that is open and presses OK; false if none came up.</summary>
        private static bool Configure(Dictionary<string, object> parameters)
        {
            ItemConfig config = Dialog<ItemConfig>();
            if (config == null)
                return false;
            GuiDriver.RunOnGui(() =>
            {
                IConfigurable adapter = Field<List<IConfigurable>>(config, "config").First();
                foreach (var p in parameters)
                    adapter.setConfigParameter(adapter.ConfigParameters.First(c => c.Name == p.Key), p.Value);
                config.DialogResult = DialogResult.OK;
                return true;
            });
            Gui.Idle();
            return true;
        }

        /// <summary>"Advanced Interface Settings" on the row: sets the parameters in its ItemConfig; null if none came up.</summary>
        public string Advanced(int row, Dictionary<string, object> parameters)
        {
            GuiDriver.RunOnGui(() => { Grid.ClearSelection(); Grid.Rows[row].Selected = true; return true; });
            Post(() => Field<ToolStripItem>(Interfaces, "tsbAdvanced").PerformClick());
            if (!Configure(parameters))
                return null;
            return GuiDriver.RunOnGui(() => string.Join("|", parameters.Keys.Select(k => k + "=" + PluginManager.getInstance().GetInterfaceParameter(Member<global::DMXLIB.DMXInterfaceMetadata>(Grid.Rows[row], "Metadata").InterfaceID, k))));
        }

        /// <summary>"Advanced Interface Settings" on the row: sets the parameter in its ItemConfig, gives the value the dialog reads back for it, then OK; null if none came up.</summary>
        public string AdvancedReadBack(int row, string name, object value)
        {
            GuiDriver.RunOnGui(() => { Grid.ClearSelection(); Grid.Rows[row].Selected = true; return true; });
            Post(() => Field<ToolStripItem>(Interfaces, "tsbAdvanced").PerformClick());
            ItemConfig config = Dialog<ItemConfig>();
            if (config == null)
                return null;
            string shown = GuiDriver.RunOnGui(() =>
            {
                IConfigurable adapter = Field<List<IConfigurable>>(config, "config").First();
                var para = adapter.ConfigParameters.First(c => c.Name == name);
                adapter.getConfigParameter(para);
                adapter.setConfigParameter(para, value);
                string v = Convert.ToString(adapter.getConfigParameter(para));
                config.DialogResult = DialogResult.OK;
                return v;
            });
            Gui.Idle();
            return shown;
        }

        /// <summary>Types a value into a cell of the grid (column by its name) as an edit does.</summary>
        public void SetCell(int row, string column, object value)
        {
            GuiDriver.RunOnGui(() =>
            {
                Grid.Rows[row].Cells[Grid.Columns[column].Index].Value = value;
                return true;
            });
        }

        /// <summary>Paints the grid as the screen shows it (a paint that throws fails here), then types a value into a cell through its editing control.</summary>
        public void EditCell(int row, string column, string text)
        {
            GuiDriver.RunOnGui(() =>
            {
                using (var shown = new System.Drawing.Bitmap(Grid.Width, Grid.Height))
                    Grid.DrawToBitmap(shown, new System.Drawing.Rectangle(0, 0, Grid.Width, Grid.Height));
                Grid.CurrentCell = Grid.Rows[row].Cells[Grid.Columns[column].Index];
                Grid.BeginEdit(true);
                Grid.EditingControl.Text = text;
                return Grid.EndEdit();
            });
        }

        public void Delete(int row)
        {
            GuiDriver.RunOnGui(() => { Grid.ClearSelection(); Grid.Rows[row].Selected = true; Field<ToolStripItem>(Interfaces, "tsbDelete").PerformClick(); return true; });
        }

        public void Refresh()
        {
            GuiDriver.RunOnGui(() => { Field<ToolStripItem>(Interfaces, "tsbRefresh").PerformClick(); return true; });
        }

        /// <summary>What the kernel keeps for the interface of the row: enabled, out address, output state, comment.</summary>
        public string Kernel(int row)
        {
            return GuiDriver.RunOnGui(() =>
            {
                var pm = PluginManager.getInstance();
                string id = Member<global::DMXLIB.DMXInterfaceMetadata>(Grid.Rows[row], "Metadata").InterfaceID;
                int port = Member<global::DMXLIB.DMXPortMetadata>(Grid.Rows[row], "Port").Port;
                return string.Join("|", pm.GetEnabled(id), pm.GetDMXOutAddress(id, port), pm.GetOutputStates(id, port)[0], pm.GetComment(id, port));
            });
        }

        #endregion

        #region Channel Overview

        private static DmxOutputPatching Overview => Window<DmxOutputPatching>();

        /// <summary>Shows the universe (1-based) in the matrix.</summary>
        public void Universe(int universe)
        {
            GuiDriver.RunOnGui(() => Field<ToolStripComboBox>(Overview, "universeListBox").SelectedIndex = universe - 1);
        }

        /// <summary>Selects the channels (1-based, of the shown universe) in the matrix and moves the value slider to <paramref name="value"/>.</summary>
        public void SetChannels(int[] channels, int value)
        {
            GuiDriver.RunOnGui(() =>
            {
                var matrix = Field<Lumos.GUI.ChannelOverview.PatchMatrixControl>(Overview, "patchMatrix");
                foreach (DmxMatrixItem item in matrix.Items.OfType<DmxMatrixItem>())
                    item.IsSelected = channels.Contains(item.Channel);
                Field<TrackBar>(Overview, "dmxValueScrollBar").Value = value;
                return true;
            });
        }

        /// <summary>What the main menu's "DMX Values per Second" bar shows now (its value function, in % of the maximum setting).</summary>
        public int ValuesPerSecondBar()
        {
            var actions = ((Lumos.GUI.GuiActions.IActionProvider)Lumos.GUI.Monitoring.GuiMonitoringManager.getInstance()).Actions;
            return GuiDriver.RunOnGui(() => actions.First(a => a.ActionID == "ActDMXProgress").DisplayValueFunction());
        }

        /// <summary>The values the matrix shows for the channels, as the selected number format writes them.</summary>
        public string[] Shown(int[] channels)
        {
            return GuiDriver.RunOnGui(() =>
            {
                var matrix = Field<Lumos.GUI.ChannelOverview.PatchMatrixControl>(Overview, "patchMatrix");
                return matrix.Items.OfType<DmxMatrixItem>().Where(i => channels.Contains(i.Channel)).OrderBy(i => i.Channel).Select(i => i.Channel + "=" + i.ValueText).ToArray();
            });
        }

        /// <summary>Chooses the number format by its index ("Dec", "%", "‰", "Hex").</summary>
        public void NumberFormat(int index)
        {
            GuiDriver.RunOnGui(() => { Field<ToolStripComboBox>(Overview, "listBoxNumberFormat").SelectedIndex = index; return true; });
        }

        /// <summary>The writers the "active Tools" legend lists.</summary>
        public string[] ActiveTools()
        {
            return GuiDriver.RunOnGui(() => Field<ToolStripComboBox>(Overview, "activeToolsListBox").Items.Cast<object>().Select(Convert.ToString).ToArray());
        }

        #endregion

        #region DMX-In => DMX-Out mapping

        /// <summary>Opens the mapping dialog as its settings node does, removes its rows, adds a row per pair (in, out) and presses OK.</summary>
        public void Map(string[][] pairs)
        {
            Post(() => { using (var f = new DMXIn_2_OutPatching()) f.ShowDialog(Gui.Main); });
            DMXIn_2_OutPatching dialog = Dialog<DMXIn_2_OutPatching>();
            GuiDriver.RunOnGui(() =>
            {
                DataGridView grid = All(dialog).OfType<DataGridView>().First();
                Button add = All(dialog).OfType<Button>().First(b => b.Text == "Add");
                grid.SelectAll();
                All(dialog).OfType<Button>().First(b => b.Text == "Remove").PerformClick();
                foreach (string[] pair in pairs)
                {
                    add.PerformClick();
                    DataGridViewRow row = grid.Rows[grid.Rows.Count - 1];
                    row.Cells[0].Value = org.symefen.lumos.Kernel.Devices.DMXAddress.FromStringSingle(pair[0]);
                    row.Cells[1].Value = org.symefen.lumos.Kernel.Devices.DMXAddress.FromStringSingle(pair[1]);
                }
                All(dialog).OfType<Button>().First(b => b.DialogResult == DialogResult.OK).PerformClick();
                return true;
            });
            Gui.Idle();
        }

        /// <summary>The rows the mapping dialog shows when opened.</summary>
        public string[] Mapping()
        {
            Post(() => { using (var f = new DMXIn_2_OutPatching()) f.ShowDialog(Gui.Main); });
            DMXIn_2_OutPatching dialog = Dialog<DMXIn_2_OutPatching>();
            return GuiDriver.RunOnGui(() =>
            {
                DataGridView grid = All(dialog).OfType<DataGridView>().First();
                string[] rows = grid.Rows.Cast<DataGridViewRow>().Select(r => r.Cells[0].Value + "=>" + r.Cells[1].Value).ToArray();
                dialog.Close();
                return rows;
            });
        }

        #endregion
    }
}
