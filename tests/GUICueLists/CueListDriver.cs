using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Lumos.GUI;
using Lumos.GUI.Actions;
using Lumos.GUI.Connection;
using Lumos.GUI.Controls;
using Lumos.GUI.Facade.Scene.Preset;
using Lumos.GUI.Facade.SceneList;
using Lumos.GUI.Windows;
using Lumos.GUI.Windows.SceneList;
using Lumos.Tests.GUIProject;
using LumosLIB.GUI.Facade;
using Lumos.GUI.GuiActions;
using LumosLIB.GUI.Windows.ProjectExplorer;
using LumosLIB.Kernel.Scene.Fanning;
using LumosLIB.Tools;
using GenericParameter = global::LumosLIB.Kernel.GenericParameter;
using org.symefen.lumos.Kernel.Audio;
using org.symefen.lumos.Kernel.Scene;
using org.symefen.lumos.Kernel.SceneList;
using static org.symefen.lumos.Kernel.SceneList.SceneListGroupParameter;

namespace Lumos.Tests.GUICueLists
{
    /// <summary>
    /// Lives in the GUI's domain: does the cue-list jobs the way the user does them (project explorer entries and
    /// nodes, menu and toolbar actions, the cue-list window's tool strip and grid) and hands back plain results.
    /// </summary>
    public sealed class CueListDriver : MarshalByRefObject
    {
        public override object InitializeLifetimeService() { return null; }

        private static IEnumerable<Control> All(Control c)
        {
            return c.Controls.Cast<Control>().SelectMany(x => new[] { x }.Concat(All(x)));
        }

        private static T Gui<T>(Func<T> f) { return GuiDriver.RunOnGui(f); }

        private static ISceneListFacade List(string name)
        {
            return ConnectionManager.getInstance().GuiSession.SceneLists.FirstOrDefault(l => l.Name == name);
        }

        /// <summary>The names of the lists, "|"-joined, as the session knows them.</summary>
        public string ListNames
        {
            get { return Gui(() => string.Join("|", ConnectionManager.getInstance().GuiSession.SceneLists.Select(l => l.Name).OrderBy(n => n))); }
        }

        /// <summary>The names of the project explorer nodes under a branch (or under one of its nodes), "|"-joined.</summary>
        public string NodesUnder(string branch, string node = null)
        {
            return Gui(() =>
            {
                IProjectExplorerItem parent = PEManager.getInstance().GetBranchByID(branch);
                if (node != null)
                    parent = parent.SubNodes.First(n => n.DisplayName == node);
                return string.Join("|", parent.SubNodes.Select(n => n.DisplayName).OrderBy(n => n));
            });
        }

        /// <summary>Clicks an entry of a branch's menu (what the explorer's tool strip and context menu show of it).</summary>
        public bool ExplorerAction(string branchID, string actionID)
        {
            return Gui(() => PEManager.getInstance().GetBranchByID(branchID).MenuItems.First(m => m.ActionID == actionID).Invoke());
        }

        /// <summary>Clicks an action of the main menu, or of the main tool strip (not waited for: a dialog may come up), after its entries were made again.</summary>
        public bool MainAction(string actionID, bool toolStrip)
        {
            return Gui(() =>
            {
                string container = toolStrip ? MainForm.MAIN_STRIP_CONTROL_CONTAINER_ID : MainForm.MAIN_MENU_CONTAINER_ID;
                GuiActionManager.getInstance().tryRefreshActionContainer(container, ERefreshFlags.ALL);
                if (!toolStrip)
                    return GuiActionManager.getInstance().InvokeAliasClick(actionID, container);
                GuiDriver.Current.Main.BeginInvoke(new Action(() => GuiActionManager.getInstance().InvokeAliasClick(actionID, container)));
                return true;
            });
        }

        public string ListID(string name) { return Gui(() => List(name)?.ID); }

        /// <summary>The explorer node of a list or group (under a branch, or under a group node of the groups branch).</summary>
        private static IProjectExplorerNode Node(string branch, string name, string group = null)
        {
            IProjectExplorerItem parent = PEManager.getInstance().GetBranchByID(branch);
            if (group != null)
                parent = parent.SubNodes.First(n => n.DisplayName == group);
            return parent.SubNodes.First(n => n.DisplayName == name);
        }

        public void DoubleClickNode(string branch, string name) { Gui(() => { Node(branch, name).nodeDoubleClick(); return true; }); }
        public void CopyNode(string branch, string name) { Gui(() => { Node(branch, name).copy(); return true; }); }
        public bool DeleteNode(string branch, string name, string group = null) { return Gui(() => Node(branch, name, group).deleteItem()); }

        /// <summary>Drops the list nodes (from the cue-list branch) onto a group node.</summary>
        public void DropOnGroup(string group, params string[] lists)
        {
            Gui(() =>
            {
                var target = Node("Cuelist Groups", group);
                target.DropNode(lists.Select(l => Node("Cuelists", l)).ToArray());
                return true;
            });
        }

        private static SceneListView2 View(string name)
        {
            return Application.OpenForms.Cast<Form>().Concat(All(GuiDriver.Current.Main).OfType<Form>())
                .OfType<SceneListView2>().FirstOrDefault(v => v.SceneList != null && v.SceneList.Name == name && v.Visible);
        }

        /// <summary>"main" or "own" for the shown window of the list, null if none shows it.</summary>
        public string Window(string name)
        {
            return Gui(() =>
            {
                SceneListView2 v = View(name);
                return v == null ? null : v.IsMain ? "main" : "own";
            });
        }

        private static DataGridView Grid(string name) { return All(View(name)).OfType<DataGridView>().First(); }

        /// <summary>The cues of the list's window: number and name of each row, "|"-joined.</summary>
        public string Rows(string name)
        {
            return Gui(() => string.Join("|", Grid(name).Rows.Cast<SceneRow>().Select(r => r.Cells[1].Value + " " + r.Cells[4].Value)));
        }

        /// <summary>The progress cell's state and text of a row.</summary>
        public string Progress(string name, int row)
        {
            return Gui(() =>
            {
                var cell = (Lumos.GUI.Controls.DataGrid.DataGridViewSceneProgressCell)Grid(name).Rows[row].Cells[0];
                var s = cell.Value as Lumos.GUI.Controls.DataGrid.DataGridViewSceneProgressCell.SceneProcessState;
                if (s == null)
                    return null;
                // the states the progress cell paints (other names of the enum are the same values)
                var shown = new[] { "NONE", "PREPARE", "ACTIVE", "PAST", "WAIT", "FADE" };
                return string.Join(",", shown.Where(f => s.State.HasFlag((ESceneState)Enum.Parse(typeof(ESceneState), f)))) + ":" + s.Text;
            });
        }

        public void SelectRow(string name, int row)
        {
            Gui(() =>
            {
                DataGridView g = Grid(name);
                g.ClearSelection();
                g.CurrentCell = g.Rows[row].Cells[4];
                g.Rows[row].Selected = true;
                return true;
            });
        }

        /// <summary>Puts a value into a cell of a row, as a finished edit of the grid does.</summary>
        public void EditCell(string name, int row, int column, object value)
        {
            Gui(() =>
            {
                DataGridView g = Grid(name);
                g.CurrentCell = g.Rows[row].Cells[column];
                g.CurrentCell.Value = value;
                return true;
            });
        }

        /// <summary>Types the text into a cell of a row and ends the edit (Enter), as the user does in the grid.</summary>
        public void TypeInCell(string name, int row, int column, string text)
        {
            Gui(() =>
            {
                DataGridView g = Grid(name);
                g.CurrentCell = g.Rows[row].Cells[column];
                g.BeginEdit(true);
                g.EditingControl.Text = text;
                return g.EndEdit();
            });
        }

        /// <summary>Clicks a button of the window's tool strip, or an entry of its Store drop-down; not waited for (the filter dialog may come up).</summary>
        public void Strip(string name, string text)
        {
            Gui(() =>
            {
                ToolStrip strip = All(View(name)).OfType<ToolStrip>().First();
                ToolStripItem item = strip.Items.Cast<ToolStripItem>().FirstOrDefault(i => i.Text == text)
                    ?? strip.Items.OfType<ToolStripDropDownButton>().SelectMany(d => d.DropDownItems.Cast<ToolStripItem>()).First(i => i.Text == text);
                // as a click finds it: a strip item shown on the strip lies on it, over no other item
                ToolStripItem shown = item.OwnerItem ?? item;
                Point at = new Point(shown.Bounds.X + shown.Bounds.Width / 2, shown.Bounds.Y + shown.Bounds.Height / 2);
                if (shown.Placement == ToolStripItemPlacement.Main && (!strip.ClientRectangle.Contains(at) || strip.GetItemAt(at) != shown))
                    throw new InvalidOperationException(shown.Text + " can't be clicked at " + shown.Bounds + " on the strip " + strip.ClientRectangle);
                GuiDriver.Current.Main.BeginInvoke(new Action(item.PerformClick));
                return true;
            });
        }

        /// <summary>Sets a cue's fade time (ms) through its row's scene, as the fade cell does.</summary>
        public void SetFade(string name, int row, double ms)
        {
            Gui(() => { ((SceneRow)Grid(name).Rows[row]).Scene.GUIFade = new NumericFannedValue(string.Empty, new object[] { ms }); return true; });
        }

        /// <summary>Drops a preset onto a row of the list's grid (below the rows: row -1), as a drag from the Presets window does; false if the preset isn't known yet.</summary>
        public bool DropPreset(string name, string preset, int row)
        {
            return Gui(() =>
            {
                IPresetFacade p = ConnectionManager.getInstance().GuiSession.Presets.FirstOrDefault(c => c.Name == preset);
                if (p == null)
                    return false;
                DataGridView g = Grid(name);
                Rectangle r = row < 0 ? new Rectangle(0, g.ClientSize.Height - 2, 1, 1) : g.GetRowDisplayRectangle(row, false);
                Point at = g.PointToScreen(new Point(r.X + r.Width / 2, r.Y + r.Height / 2));
                var data = new DataObject(typeof(PresetMetadata).ToString(), new PresetMetadata(p.ID));
                typeof(Control).GetMethod("OnDragDrop", BindingFlags.NonPublic | BindingFlags.Instance)
                    .Invoke(g, new object[] { new DragEventArgs(data, 0, at.X, at.Y, DragDropEffects.Copy, DragDropEffects.Copy) });
                return true;
            });
        }

        /// <summary>Inserts the cues of a list (or an audio file) at the end, through the list's facade (no window entry calls these).</summary>
        public void InsertList(string name, string source) { Gui(() => { List(name).insertScenelistSceneAt(List(source).ID, default(EScenelistAction), -1); return true; }); }
        public void InsertAudio(string name, string file) { Gui(() => { List(name).insertAudioSceneAt(file, default(EAudioAction), -1); return true; }); }

        /// <summary>The values of a row's cue as "property=value", ","-joined.</summary>
        public string CueValues(string name, int row)
        {
            return Gui(() => string.Join(",", ((SceneRow)Grid(name).Rows[row]).Scene.GUISceneEntrys.Select(e => e.GUIDeviceProperty.Name + "=" + e.GUIPropertyValue.GUIValue)));
        }

        /// <summary>The text of a row's fade cell.</summary>
        public string Fade(string name, int row) { return Gui(() => Convert.ToString(Grid(name).Rows[row].Cells[5].FormattedValue)); }

        public string State(string name) { return Gui(() => List(name).State + " " + List(name).Index); }

        public string Property(string name, string parameter) { return Gui(() => Convert.ToString(List(name).getConfigParameter(List(name).WithName(parameter)))); }

        /// <summary>Sets a kernel parameter of the list as the properties grid does (IConfigurable).</summary>
        public void SetProperty(string name, string parameter, object value)
        {
            Gui(() => { List(name).setConfigParameter(List(name).WithName(parameter), value); return true; });
        }

        public string GroupIntelligent(string group)
        {
            return Gui(() =>
            {
                var g = ConnectionManager.getInstance().GuiSession.SceneListGroups.First(c => c.Name == group);
                return Convert.ToString(((global::LumosLIB.Kernel.IStringParameterable)g).getParameter("IntelligentSettings"));
            });
        }

        public void SetGroupIntelligent(string group, string text)
        {
            Gui(() =>
            {
                var g = ConnectionManager.getInstance().GuiSession.SceneListGroups.First(c => c.Name == group);
                g.setConfigParameter(g.Parameters.First(p => p.Name == "IntelligentSettings"), new ScenelistGroupIntelligentSettings(text));
                return true;
            });
        }

        public string GroupNames
        {
            get { return Gui(() => string.Join("|", ConnectionManager.getInstance().GuiSession.SceneListGroups.Select(g => g.Name).OrderBy(n => n))); }
        }
    }
}
