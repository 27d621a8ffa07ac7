using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Lumos.GUI.Actions;
using Lumos.GUI.Windows.Presets;
using Lumos.GUI.Windows.Programmer;
using LumosLIB.Kernel.Devices;
using org.symefen.lumos.Kernel.Devices;
using Lumos.GUI;
using Lumos.GUI.Connection;
using Lumos.GUI.Facade.GUISession;
using Lumos.GUI.Windows;
using Lumos.Tests.GUIProject;
using LumosLIB.GUI.Windows.ProjectExplorer;
using org.symefen.lumos.Kernel.HAL.Lists;
using org.symefen.lumos.Kernel.PropertyType;

namespace Lumos.Tests.GUIProgrammer
{
    /// <summary>
    /// Does the programmer, preset and item-list jobs in the GUI's domain the way the user does: the project
    /// explorer's branch and node actions, the windows opened from the main menu and their own controls and handlers.
    /// </summary>
    public sealed class ProgrammerDriver : MarshalByRefObject
    {
        public const string ITEM_LIST_BRANCH = "Item Lists";

        public override object InitializeLifetimeService() { return null; }

        private static ISessionFacade Session => ConnectionManager.getInstance().GuiSession;

        private static IProjectExplorerBranch Branch(string id) => PEManager.getInstance().GetBranchByID(id);

        /// <summary>Clicks the entry <paramref name="actionID"/> of the branch's menu (or the node's) without waiting: a dialog may come up.</summary>
        public void ActAsync(string actionID, string branchID, string nodeID = null)
        {
            GuiDriver.Current.Main.BeginInvoke(new Action(() =>
            {
                IProjectExplorerItem item = Branch(branchID);
                if (nodeID != null)
                    item = item.SubNodes.First(n => n.ID == nodeID);
                item.MenuItems.First(m => m.ActionID == actionID).Invoke();
            }));
        }

        /// <summary>The nodes of the branch as "ID=name".</summary>
        public string[] Nodes(string branchID)
        {
            return GuiDriver.RunOnGui(() => Branch(branchID).SubNodes.Select(n => n.ID + "=" + n.DisplayName).ToArray());
        }

        /// <summary>Runs a node's own handler: copy, rename (DisplayName), delete (as the explorer does after the user confirmed).</summary>
        public bool NodeCopy(string branchID, string nodeID) => GuiDriver.RunOnGui(() => { Node(branchID, nodeID).copy(); return true; });
        public bool NodeRename(string branchID, string nodeID, string name) => GuiDriver.RunOnGui(() => { Node(branchID, nodeID).DisplayName = name; return true; });
        public bool NodeDelete(string branchID, string nodeID) => GuiDriver.RunOnGui(() =>
        {
            IProjectExplorerNode node = Node(branchID, nodeID);
            if (!node.deleteItem())
                return false;
            node.ParentBranch?.RemoveRecursive(node.ID); // the branch may have removed it already on the kernel's message
            return true;
        });

        private static IProjectExplorerNode Node(string branchID, string nodeID) => Branch(branchID).SubNodes.First(n => n.ID == nodeID);

        /// <summary>The kernel's item lists as "name:type:count".</summary>
        public string[] KernelItemLists()
        {
            var lists = (ReadOnlyCollection<IGUIItemList>)Session.getLookupCommand("/ItemList").execute();
            return lists.Select(l => l.Name + ":" + l.ListType + ":" + l.ItemsCount).ToArray();
        }

        /// <summary>Picks <paramref name="item"/> in the open item-select dialog and presses OK.</summary>
        public bool SelectItem(string item)
        {
            return GuiDriver.RunOnGui(() =>
            {
                ItemSelectForm f = Application.OpenForms.OfType<ItemSelectForm>().FirstOrDefault(d => d.Visible);
                if (f == null)
                    return false;
                ListBox l = f.Controls.OfType<ListBox>().First();
                l.SelectedItem = l.Items.Cast<object>().First(o => o.ToString() == item);
                f.AcceptButton.PerformClick();
                return true;
            });
        }

        public bool HasItemSelectForm => GuiDriver.RunOnGui(() => Application.OpenForms.OfType<ItemSelectForm>().Any(d => d.Visible));
    
        #region Devices (set up through the kernel's device commands, as the device windows do)

        /// <summary>A group "Pars" of <paramref name="count"/> new RGB pars, selected in this session; its ID.</summary>
        public string SetUpGroup(int count)
        {
            var available = (IEnumerable)Session.getLookupCommand("/DeviceManager/AvailableDevices").execute();
            DeviceMetadata par = available.OfType<DeviceMetadata>().First(m => m.Model == "RGB Par");
            string[] ids = Enumerable.Range(0, count).Select(i => (string)Session.getCommandInstance("Kernel", "createDevice").execute(par)).ToArray();
            string group = (string)Session.getCommandInstance("Kernel", "createDeviceGroup").execute();
            Session.getCommandInstance("Kernel", "addDeviceToDeviceGroup").execute(group, ids);
            Session.DeviceManager.GUIDeviceGroups.First(g => g.ID == group).Name = "Pars";
            Select(group);
            return group;
        }

        /// <summary>Selects the groups or devices (several, or one device: a temporary selection group, as a click or Select All on a stage view makes).</summary>
        public void Select(params string[] ids)
        {
            Session.getCommandInstance("Kernel", "createSelectedDeviceGroup").execute(Session.Name, ids, null);
        }

        public string[] Members(string groupID) => GuiDriver.RunOnGui(() => Session.GetDeviceGroupByID(groupID).GUIDevices.Select(c => c.ID).ToArray());

        #endregion

        #region Windows

        private static T Window<T>() => WindowManager.getInstance().GuiWindows.OfType<T>().FirstOrDefault() ?? throw new InvalidOperationException("No window " + typeof(T).Name);

        /// <summary>Opens the window from the main menu (Windows → ...).</summary>
        public bool Show<T>()
        {
            // a new or loaded project may make the windows anew
            for (int i = 0; i < 300 && !GuiDriver.RunOnGui(() => WindowManager.getInstance().GuiWindows.OfType<T>().Any()); i++)
                System.Threading.Thread.Sleep(100);
            string id = GuiDriver.RunOnGui(() => ((Lumos.GUI.BaseWindow.BaseWindow)(object)Window<T>()).WindowID);
            GuiDriver.Current.Click("ActShowWindow/" + id);
            for (int i = 0; i < 300; i++)
            {
                if (GuiDriver.RunOnGui(() => ((Control)(object)Window<T>()).Visible))
                    return true;
                System.Threading.Thread.Sleep(100);
            }
            return false;
        }

        public bool ShowDeviceControl() => Show<PropertyGridView>();
        public bool ShowProgrammer() => Show<ProgrammerTableViewXNA>();
        public bool ShowPresets() => Show<PresetsView>();

        /// <summary>Hides the presets window as closing its tab does.</summary>
        public void HidePresets() => GuiDriver.RunOnGui(() => { ((Lumos.GUI.BaseWindow.BaseWindow)(object)Window<PresetsView>()).Hide(); return true; });

        public bool PresetsVisible => GuiDriver.RunOnGui(() => ((Control)(object)Window<PresetsView>()).Visible);

        private static object Field(object o, string name) => o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);

        private static object Get(object o, string name) => o.GetType().GetProperty(name).GetValue(o);

        /// <summary>The rows of Device control's property grid as "name=value shown".</summary>
        public string[] DeviceControlRows()
        {
            return GuiDriver.RunOnGui(() => GridProperties().Where(c => c.Value != null).Select(c => c.DisplayName + "=" + c.Value.DisplayString).ToArray());
        }

        private static VisualHint.SmartPropertyGrid.PropertyGrid DeviceControlGrid => (VisualHint.SmartPropertyGrid.PropertyGrid)Field(Window<PropertyGridView>(), "detailPropertyGrid");

        private static IEnumerable<VisualHint.SmartPropertyGrid.Property> GridProperties(VisualHint.SmartPropertyGrid.PropertyGrid grid = null)
        {
            return ((IEnumerable<VisualHint.SmartPropertyGrid.Property>)typeof(VisualHint.SmartPropertyGrid.PropertyGrid)
                .GetMethod("AllProperties", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(grid ?? DeviceControlGrid, null)).ToList();
        }

        /// <summary>Selects the grid's row <paramref name="property"/> and enters <paramref name="text"/> as the user does: typed into its
        /// field (Enter), or picked from its list; false if the grid has no such row (while it is filled again).</summary>
        private static bool Enter(VisualHint.SmartPropertyGrid.PropertyGrid grid, string property, string text)
        {
            var row = GridProperties(grid).FirstOrDefault(c => c.DisplayName == property && c.Value != null);
            if (row == null)
                return false;
            grid.SelectProperty(grid.FindProperty(row.Id));
            Control editor = grid.InPlaceControl;
            if (editor is ComboBox)
            {
                ((ComboBox)editor).SelectedIndex = ((ComboBox)editor).Items.IndexOf(text);
                typeof(ComboBox).GetMethod("OnSelectionChangeCommitted", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(editor, new object[] { EventArgs.Empty });
            }
            else
            {
                var box = editor as TextBox ?? editor.Controls.OfType<TextBox>().First();
                box.Text = text;
                typeof(Control).GetMethod("OnKeyDown", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(box, new object[] { new KeyEventArgs(Keys.Enter) });
            }
            return row.Value.DisplayString == text;
        }

        /// <summary>Types <paramref name="text"/> into the row of Device control's grid, then Enter; false until the row shows it.</summary>
        public bool TypeInDeviceControl(string property, string text) => GuiDriver.RunOnGui(() => Enter(DeviceControlGrid, property, text));

        /// <summary>Enters the value in the row of Device control's grid (the grid's edit path: validation, then the property's setter).</summary>
        public bool SetInDeviceControl(string property, object value)
        {
            // false while the grid is being filled again (it has no such row then)
            return GuiDriver.RunOnGui(() => GridProperties().FirstOrDefault(c => c.DisplayName == property && c.Value != null)?.Value.SetValue(value) == true);
        }

        private static readonly Type XplatUI = typeof(Form).Assembly.GetType("System.Windows.Forms.XplatUI");

        /// <summary>Posts a window message as the window system delivers it.</summary>
        private static void Post(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam) => XplatUI.GetMethod("PostMessage", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Static,
            null, new[] { typeof(IntPtr), typeof(Form).Assembly.GetType("System.Windows.Forms.Msg"), typeof(IntPtr), typeof(IntPtr) }, null).Invoke(null, new object[] { hwnd, msg, wParam, lParam });

        /// <summary>Clicks the value of Device control's row <paramref name="property"/> (button down and up posted to the grid), then types
        /// <paramref name="text"/> and Enter into the control that has the keyboard focus (typing replaces the text selected there); false if
        /// that is no text field.</summary>
        public bool ClickAndTypeInDeviceControl(string property, string text)
        {
            ClickInDeviceControl(property);
            return GuiDriver.RunOnGui(() =>
            {
                var focused = Control.FromHandle((IntPtr)XplatUI.GetMethod("GetFocus", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null)) as TextBox;
                if (focused == null)
                    return false;
                focused.SelectedText = text;
                typeof(Control).GetMethod("OnKeyDown", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(focused, new object[] { new KeyEventArgs(Keys.Enter) });
                return true;
            });
        }

        private void ClickInDeviceControl(string property)
        {
            // once the grid shows the selected group's row
            Func<VisualHint.SmartPropertyGrid.Property> row = () => GridProperties().FirstOrDefault(c => c.DisplayName == property && c.Value != null
                && (c.Value.TargetInstance as Lumos.GUI.Facade.DeviceProperties.IDevicePropertyFacade)?.DeviceGroup.ID == Session.SelectedDeviceGroup?.ID);
            // and is filled no more (the selection's values come after it)
            VisualHint.SmartPropertyGrid.Property shown = null;
            for (int i = 0, same = 0; i < 300 && same < 10; i++, System.Threading.Thread.Sleep(100))
            {
                var now = GuiDriver.RunOnGui(row);
                same = now != null && now == shown ? same + 1 : 0;
                shown = now;
            }
            GuiDriver.RunOnGui(() =>
            {
                var grid = DeviceControlGrid;
                System.Drawing.Rectangle r = grid.GetItemRect(grid.FindProperty(row().Id));
                var point = (IntPtr)(((r.Top + r.Height / 2) << 16) | (r.Right - r.Width / 4));
                Post(grid.Handle, 0x201, (IntPtr)1, point);
                Post(grid.Handle, 0x202, IntPtr.Zero, point);
                return true;
            });
            GuiDriver.Current.Idle();
        }

        /// <summary>Opens the colour drop-down of Device control's row <paramref name="property"/> (a click on its button), then clicks its
        /// colour picker off its centre; whether the drop-down is still open.</summary>
        public bool PickInDeviceControlDropDown(string property)
        {
            // Mono's drop-down holds the keyboard while it is open
            PropertyInfo capture = typeof(Application).GetProperty("KeyboardCapture", BindingFlags.NonPublic | BindingFlags.Static);
            ClickInDeviceControl(property);
            GuiDriver.RunOnGui(() =>
            {
                Control editor = DeviceControlGrid.InPlaceControl;
                var point = (IntPtr)((editor.Height / 2 << 16) | (editor.Width - editor.Height / 2));
                Post(editor.Handle, 0x201, (IntPtr)1, point);
                Post(editor.Handle, 0x202, IntPtr.Zero, point);
                return true;
            });
            ToolStripDropDown dropDown = null;
            for (int i = 0; i < 300 && (dropDown = GuiDriver.RunOnGui(() => capture.GetValue(null) as ToolStripDropDown)) == null; i++)
                System.Threading.Thread.Sleep(100);
            GuiDriver.RunOnGui(() =>
            {
                Control picker = ((ToolStripControlHost)dropDown.Items[0]).Control.Controls.OfType<global::LumosControls.Controls.HSBColorPicker2>().First();
                var point = (IntPtr)((picker.Height * 2 / 5 << 16) | (picker.Width * 3 / 4));
                Post(picker.Handle, 0x201, (IntPtr)1, point);
                Post(picker.Handle, 0x202, IntPtr.Zero, point);
                return true;
            });
            GuiDriver.Current.Idle();
            return GuiDriver.RunOnGui(() => dropDown.Visible);
        }

        /// <summary>Sets the value of the selected group's property through its property facade (what Device control's grid and the panels write to).</summary>
        public bool SetInProgrammer(string property, object value)
        {
            return GuiDriver.RunOnGui(() =>
            {
                Session.SelectedDeviceGroup.GUIProperties.First(c => c.Name == property).ProgrammerValue = value;
                return true;
            });
        }

        /// <summary>The programmer table's group and device rows as "row: column=value, ...".</summary>
        public string[] ProgrammerRows()
        {
            return GuiDriver.RunOnGui(() =>
            {
                object model = Field(Window<ProgrammerTableViewXNA>(), "model");
                var columns = ((IEnumerable)Get(model, "Columns")).Cast<object>().Select(c => (string)c.GetType().GetField("Name").GetValue(c)).ToList();
                var rows = ((IEnumerable)Get(model, "GroupRows")).Cast<object>().SelectMany(g => new[] { g }.Concat(((IEnumerable)Get(g, "Devices")).Cast<object>()))
                    .Concat(((IEnumerable)Get(model, "DeviceRows")).Cast<object>());
                return rows.Select(r => (string)r.GetType().GetField("Name").GetValue(r) + ": " + string.Join(", ", columns
                    .Select(c => new { c, v = r.GetType().GetProperty("Item").GetValue(r, new object[] { c }) })
                    .Where(x => x.v != null).Select(x => x.c + "=" + x.v))).ToArray();
            });
        }

        /// <summary>The texts the table draws in the cells of the group's row (what each cell made of its value) as "column=text".</summary>
        public string[] ProgrammerCellTexts(string group)
        {
            return GuiDriver.RunOnGui(() => TreeGrid.Nodes.LastOrDefault(n => n.Parent == null && n.Name == group)?.Cells
                .Where(c => c.OwnerColumn != null && c.Value != null).Select(c => c.OwnerColumn.Name + "=" + c.Value.DrawString).ToArray() ?? new string[0]);
        }

        /// <summary>Runs a handler of the programmer window (a tool-strip button).</summary>
        public void ProgrammerHandler(string handler)
        {
            GuiDriver.RunOnGui(() =>
            {
                ProgrammerTableViewXNA v = Window<ProgrammerTableViewXNA>();
                v.GetType().GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(v, new object[] { v, EventArgs.Empty });
                return true;
            });
        }

        private static ToolStripComboBox ProgrammerCombo(string name) => (ToolStripComboBox)Field(Window<ProgrammerTableViewXNA>(), name);

        /// <summary>The entries of the snapshot list (the first is the list's caption).</summary>
        public string[] Snapshots() => GuiDriver.RunOnGui(() => ProgrammerCombo("cbSnapshots").Items.Cast<object>().Select(o => o.ToString()).ToArray());

        public bool PickSnapshot(int index) => GuiDriver.RunOnGui(() => { ProgrammerCombo("cbSnapshots").SelectedIndex = index; return true; });

        /// <summary>Switches the view to Fade.</summary>
        public void FadeView() => GuiDriver.RunOnGui(() => Window<ProgrammerTableViewXNA>().ViewMode = org.symefen.lumos.Kernel.GUISession.EViewMode.FADE);

        /// <summary>Switches the view to Value.</summary>
        public void ValueView() => GuiDriver.RunOnGui(() => Window<ProgrammerTableViewXNA>().ViewMode = org.symefen.lumos.Kernel.GUISession.EViewMode.VALUE);

        public string ValueBox => GuiDriver.RunOnGui(() => ((ToolStripTextBox)Field(Window<ProgrammerTableViewXNA>(), "valueTextBox")).Text);

        /// <summary>The fade the kernel keeps for the programmer.</summary>
        public string KernelFade => ((org.symefen.lumos.Kernel.Scene.IGUIScene)Session.getLookupCommand("/Session/" + Session.Name + "/Programmer/Scene").execute()).GUIFade.ToString();

        /// <summary>Types the text into the value box and presses Enter.</summary>
        public void TypeInValueBox(string text)
        {
            GuiDriver.RunOnGui(() =>
            {
                ProgrammerTableViewXNA v = Window<ProgrammerTableViewXNA>();
                var box = (ToolStripTextBox)Field(v, "valueTextBox");
                box.Text = text;
                v.GetType().GetMethod("valueTextBox_KeyDown", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(v, new object[] { box, new KeyEventArgs(Keys.Return) });
                return true;
            });
        }

        /// <summary>Clicks an entry of the programmer window's tool strip (its actions, as the user does).</summary>
        public void ProgrammerAction(string actionID)
        {
            GuiDriver.RunOnGui(() => { GuiActionManager.getInstance().InvokeAliasClick(actionID, ProgrammerTableViewXNA.PROGRAMMER_STRIP_CONTROL_CONTAINER_ID); return true; });
        }

        private static org.symefen.lumos.XNAViews.ListView.Mode.TreeGridMode TreeGrid => (org.symefen.lumos.XNAViews.ListView.Mode.TreeGridMode)typeof(ProgrammerTableViewXNA)
            .GetProperty("treeGrid", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Window<ProgrammerTableViewXNA>());

        /// <summary>Expands the table's group row and selects the cell of the column in it (<paramref name="device"/> &lt; 0) or in the row of its device, as a click does.</summary>
        public bool SelectProgrammerCell(string group, int device, string column)
        {
            // the grid follows the table's model a little later
            for (int i = 0; i < 300; i++, System.Threading.Thread.Sleep(100))
                if (GuiDriver.RunOnGui(() =>
                {
                    var grid = TreeGrid;
                    var node = grid.Nodes.LastOrDefault(n => n.Parent == null && n.Name == group);
                    if (node != null && device >= 0)
                    {
                        node.IsExpanded = true;
                        node = node.Nodes.Skip(device).FirstOrDefault();
                    }
                    var cell = node?.Cells.FirstOrDefault(c => c.OwnerColumn != null && c.OwnerColumn.Name == column && c.Value?.Value != null);
                    if (cell == null)
                        return false;
                    grid.SelectedCells.ToList().ForEach(c => c.Unselect());
                    cell.Select();
                    return true;
                }))
                    return true;
            return false;
        }

        /// <summary>Presses Del in the table, as the grid raises it.</summary>
        public void ProgrammerDeleteKey()
        {
            GuiDriver.RunOnGui(() =>
            {
                ProgrammerTableViewXNA v = Window<ProgrammerTableViewXNA>();
                v.GetType().GetMethod("progDataGrid_KeyUp", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(v, new object[] { Field(v, "progDataGrid"), new KeyEventArgs(Keys.Delete) });
                return true;
            });
        }

        /// <summary>Runs a handler of the programmer window without waiting: a dialog may come up.</summary>
        public void ProgrammerHandlerAsync(string handler)
        {
            GuiDriver.Current.Main.BeginInvoke(new Action(() =>
            {
                ProgrammerTableViewXNA v = Window<ProgrammerTableViewXNA>();
                v.GetType().GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(v, new object[] { v, EventArgs.Empty });
            }));
        }

        /// <summary>The entries of the open programmer filter's list (0: devices, 1: properties) as "name:ticked"; unticks <paramref name="untick"/> first.</summary>
        public string[] FilterList(int list, string untick)
        {
            for (int i = 0; i < 300 && !GuiDriver.RunOnGui(() => Application.OpenForms.OfType<ProgrammerFilter>().Any(f => f.Visible)); i++)
                System.Threading.Thread.Sleep(100);
            return GuiDriver.RunOnGui(() =>
            {
                CheckedListBox l = (CheckedListBox)Field(Application.OpenForms.OfType<ProgrammerFilter>().First(f => f.Visible), list == 0 ? "_devices" : "_properties");
                for (int i = 0; i < l.Items.Count; i++)
                    if (l.Items[i].ToString() == untick)
                        l.SetItemChecked(i, false);
                return l.Items.Cast<object>().Select((o, i) => o + ":" + l.GetItemChecked(i)).ToArray();
            });
        }

        /// <summary>The checked entries of the programmer strip's Output Mode menu, and whether Clear Filter shows.</summary>
        public string OutputModeShown => GuiDriver.RunOnGui(() =>
        {
            ProgrammerTableViewXNA v = Window<ProgrammerTableViewXNA>();
            var items = Items(((ToolStripContainer)Field(v, "toolStripContainer1")).TopToolStripPanel.Controls.OfType<ToolStrip>().SelectMany(s => s.Items.Cast<ToolStripItem>()));
            ToolStripDropDownItem mode = items.OfType<ToolStripDropDownItem>().First(i => (i.Tag as Lumos.GUI.GuiActions.ActionItemMetadata)?.ActionID == "ActOutputMode");
            return string.Join(",", mode.DropDownItems.OfType<ToolStripMenuItem>().Where(i => i.Checked).Select(i => i.Text))
                + "|" + ((ToolStripItem)Field(v, "tsbClearFilter")).Visible;
        });

        private static IEnumerable<ToolStripItem> Items(IEnumerable<ToolStripItem> items) =>
            items.SelectMany(i => new[] { i }.Concat(i is ToolStripDropDownItem d ? Items(d.DropDownItems.Cast<ToolStripItem>()) : Enumerable.Empty<ToolStripItem>()));

        #endregion
    
        #region Presets window

        /// <summary>The kernel's presets by name.</summary>
        public string[] KernelPresets()
        {
            return ((IEnumerable)Session.getLookupCommand("/PresetManager/Presets").execute()).Cast<org.symefen.lumos.Kernel.Scene.Preset.IGUIPreset>().Select(p => p.Name).ToArray();
        }

        /// <summary>Runs a handler of the Presets window (a tool-strip button or menu entry) without waiting: a dialog may come up.</summary>
        public void PresetsHandlerAsync(string handler)
        {
            GuiDriver.Current.Main.BeginInvoke(new Action(() =>
            {
                PresetsView v = Window<PresetsView>();
                v.GetType().GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(v, new object[] { v, EventArgs.Empty });
            }));
        }

        private static DataGridView PresetGrid => (DataGridView)Field(Window<PresetsView>(), "presetGrid");

        /// <summary>The rows of the Presets window as "name|groups|properties".</summary>
        public string[] PresetRows()
        {
            return GuiDriver.RunOnGui(() => PresetGrid.Rows.OfType<PresetRow>().Select(r => string.Join("|", r.Cells.Cast<DataGridViewCell>().Select(c => c.Value))).ToArray());
        }

        /// <summary>Selects the preset row.</summary>
        private static ToolStripMenuItem PresetsMenu(string field) => (ToolStripMenuItem)Field(Window<PresetsView>(), field);

        /// <summary>The shortcuts the Edit menu shows beside Copy Preset and Paste Preset.</summary>
        public string[] CopyPasteShortcuts() => GuiDriver.RunOnGui(() => new[] { PresetsMenu("tsbCopyPreset").ShortcutKeyDisplayString, PresetsMenu("tsbPastePreset").ShortcutKeyDisplayString });

        /// <summary>The properties in the Apply button's Property menu (one property of the selected preset on the selected group), or in its Property on devices menu.</summary>
        public string[] ApplyPropertyItems(bool onDevices = false) => GuiDriver.RunOnGui(() => PresetsMenu(onDevices ? "tsmiPropertyOnDevices" : "tsmiProperty").DropDownItems.Cast<ToolStripItem>().Select(i => i.Text).ToArray());

        public void ApplyProperty(string name) => GuiDriver.Current.Main.BeginInvoke(new Action(() => PresetsMenu("tsmiProperty").DropDownItems.Cast<ToolStripItem>().First(i => i.Text == name).PerformClick()));

        /// <summary>Checks or unchecks the Apply button's "Only on selected Devices".</summary>
        public void OnlyOnSelectedDevices(bool on) => GuiDriver.RunOnGui(() => PresetsMenu("tsmiSelectedOnly").Checked = on);

        public bool SelectPreset(int row)
        {
            return GuiDriver.RunOnGui(() =>
            {
                PresetGrid.ClearSelection();
                PresetGrid.Rows[row].Selected = true;
                return true;
            });
        }

        /// <summary>Double-clicks the row header of the preset (applies it), as the grid raises it.</summary>
        public bool DoubleClickPreset(int row)
        {
            return GuiDriver.RunOnGui(() =>
            {
                PresetsView v = Window<PresetsView>();
                v.GetType().GetMethod("presetGrid_RowHeaderMouseDoubleClick", BindingFlags.NonPublic | BindingFlags.Instance)
                    .Invoke(v, new object[] { PresetGrid, new DataGridViewCellMouseEventArgs(-1, row, 0, 0, new MouseEventArgs(MouseButtons.Left, 2, 0, 0, 0)) });
                return true;
            });
        }

        /// <summary>Types a new name (null: keeps it) into the preset's name cell and presses Enter (a new preset's name cell is open already).</summary>
        public bool RenamePreset(int row, string name)
        {
            return GuiDriver.RunOnGui(() =>
            {
                DataGridView g = PresetGrid;
                if (!g.IsCurrentCellInEditMode)
                {
                    g.CurrentCell = g.Rows[row].Cells[0];
                    g.BeginEdit(true);
                }
                if (g.CurrentCell.RowIndex != row)
                    return false;
                if (name != null)
                    g.EditingControl.Text = name;
                return g.EndEdit();
            });
        }

        #endregion
    
        #region Main tool strip

        /// <summary>Clicks the main tool strip's entry as the user does.</summary>
        public bool MainStripClick(string actionID)
        {
            return GuiDriver.RunOnGui(() => GuiActionManager.getInstance().InvokeAliasClick(actionID, MainForm.MAIN_STRIP_CONTROL_CONTAINER_ID));
        }

        /// <summary>A new cue list holding the programmer as its one cue, started (the kernel's commands the cue-list window sends); its ID.</summary>
        public string PlayProgrammerAsCue()
        {
            string list = (string)Session.getCommandInstance("Kernel", "createScenelist").execute();
            Session.getCommandInstance("Kernel", "insertProgrammerSceneAt").execute(Session.Name, list, 0, null);
            Session.getCommandInstance("Kernel", "goScenelist").execute(list);
            return list;
        }

        /// <summary>The values of the list's first cue, as the kernel keeps them.</summary>
        public string CueValues(string list) => string.Join(",", ((org.symefen.lumos.Kernel.SceneList.IGUISceneList)Session.getLookupCommand("/SceneList/" + list).execute())
            .GUIScenes[0].GUISceneEntrys.Select(e => e.GUIPropertyValue.GUIValue));

        /// <summary>What enables the main tool strip's Update.</summary>
        public bool UpdatePossible => Session.ProgrammerSourceUpdatePossible;

        /// <summary>A group "Heads" of <paramref name="count"/> new moving heads, selected in this session; its ID.</summary>
        public string SetUpHeads(int count)
        {
            var available = (IEnumerable)Session.getLookupCommand("/DeviceManager/AvailableDevices").execute();
            DeviceMetadata head = available.OfType<DeviceMetadata>().First(m => m.Model == "Moving Head");
            string[] ids = Enumerable.Range(0, count).Select(i => (string)Session.getCommandInstance("Kernel", "createDevice").execute(head)).ToArray();
            string group = (string)Session.getCommandInstance("Kernel", "createDeviceGroup").execute();
            Session.getCommandInstance("Kernel", "addDeviceToDeviceGroup").execute(group, ids);
            Session.DeviceManager.GUIDeviceGroups.First(g => g.ID == group).Name = "Heads";
            Select(group);
            return group;
        }

        public bool ShowLensPanel() => Show<Lumos.GUI.Windows.PropertyPanels.LensPanel>();

        /// <summary>Presses the mouse at the far end of the Beam panel's zoom slider, as the user does.</summary>
        public bool LensZoomToEnd()
        {
            Func<global::LumosControls.Controls.NumericFannedSlider> zoom = () => ((global::LumosControls.Controls.LensControl)Field(Window<Lumos.GUI.Windows.PropertyPanels.LensPanel>(), "lensControl1")).ZoomSlider;
            // the panel takes the selected group's zoom when it learns of the selection
            for (int i = 0; i < 300 && !GuiDriver.RunOnGui(() => Field(Window<Lumos.GUI.Windows.PropertyPanels.LensPanel>(), "zoomFacade") != null); i++)
                System.Threading.Thread.Sleep(100);
            return GuiDriver.RunOnGui(() =>
            {
                var slider = zoom();
                typeof(Control).GetMethod("OnMouseDown", BindingFlags.NonPublic | BindingFlags.Instance)
                    .Invoke(slider, new object[] { new MouseEventArgs(MouseButtons.Left, 1, Math.Max(slider.Width, 10000), slider.Height / 2, 0) });
                return slider.Enabled;
            });
        }

        public bool ShowPositionPanel() => Show<Lumos.GUI.Windows.PropertyPanels.PositionPanel>();

        /// <summary>Clicks the Position panel's pad a quarter from its top right corner; the pan/tilt its point took ("" if none).</summary>
        public string PositionPadClick()
        {
            var p = Panel<Lumos.GUI.Windows.PropertyPanels.PositionPanel>("_positionFacade");
            return GuiDriver.RunOnGui(() =>
            {
                var control = (global::LumosControls.FanningControls.PositionControl2)Field(p, "posControl");
                MouseDown(control, control.Width * 3 / 4, control.Height / 4);
                return string.Join("|", control.Values.Select(Text));
            });
        }

        /// <summary>A new fog machine; with <paramref name="globalFog"/> its fog property takes part in the global fog, set to True in the device's Properties.</summary>
        public string SetUpFogMachine(bool globalFog)
        {
            var available = (IEnumerable)Session.getLookupCommand("/DeviceManager/AvailableDevices").execute();
            string id = (string)Session.getCommandInstance("Kernel", "createDevice").execute(available.OfType<DeviceMetadata>().First(m => m.Model == "Fog Machine"));
            // the explorer learns of the new device a little later
            for (int i = 0; i < 300 && !GuiDriver.RunOnGui(() => Branch("Devices").SubNodes.Any(c => c.ID == id)); i++)
                System.Threading.Thread.Sleep(100);
            if (globalFog)
            {
                GuiDriver.Current.Main.BeginInvoke(new Action(() => ProjectExplorerView.ShowProperties(new[] { (IProjectExplorerNode)Branch("Devices").SubNodes.First(c => c.ID == id) })));
                Func<ItemConfig> dialog = () => Application.OpenForms.OfType<ItemConfig>().FirstOrDefault(f => f.Visible);
                // the dialog fills its grid once shown
                for (int i = 0; i < 300 && !GuiDriver.RunOnGui(() => dialog() != null && Enter((VisualHint.SmartPropertyGrid.PropertyGrid)Field(dialog(), "lumosPropertyGrid"),
                    org.symefen.lumos.Kernel.DeviceProperties.DevicePropertyParameter.PARA_ENABLE_GLOBAL_FOG, "True")); i++)
                    System.Threading.Thread.Sleep(100);
                GuiDriver.RunOnGui(() => { dialog().Controls.Cast<Control>().SelectMany(AllControls).OfType<Button>().First(b => b.DialogResult == DialogResult.OK).PerformClick(); return true; });
            }
            return id;
        }

        private static ToolStripSplitButton FogButton() => GuiDriver.Current.Main.Controls.Cast<Control>().SelectMany(AllControls).OfType<ToolStrip>()
            .SelectMany(t => t.Items.OfType<ToolStripSplitButton>()).FirstOrDefault(i => (i.Tag as Lumos.GUI.GuiActions.ActionItemMetadata)?.ActionID == "ActFog");

        private static IEnumerable<Control> AllControls(Control c) => new[] { c }.Concat(c.Controls.Cast<Control>().SelectMany(AllControls));

        /// <summary>Whether the main tool strip shows the Fog button, after waiting up to <paramref name="ms"/> for it to come or go.</summary>
        public bool FogShown(bool expected, int ms)
        {
            for (int i = 0; i < ms / 100 && GuiDriver.RunOnGui(() => FogButton() != null) != expected; i++)
                System.Threading.Thread.Sleep(100);
            return GuiDriver.RunOnGui(() => FogButton() != null);
        }

        /// <summary>Chooses the state in the Fog button's list (null: none), then presses the button and releases it; the checked entries.</summary>
        public string PressFog(string state)
        {
            return GuiDriver.RunOnGui(() =>
            {
                if (state != null)
                    GuiActionManager.getInstance().InvokeAliasClick("ActFog" + state, MainForm.MAIN_STRIP_CONTROL_CONTAINER_ID);
                GuiActionManager.getInstance().InvokeAliasMouseDown("ActFog", MainForm.MAIN_STRIP_CONTROL_CONTAINER_ID, Lumos.GUI.GuiActions.EMouseButtons.Left);
                GuiActionManager.getInstance().InvokeAliasMouseUp("ActFog", MainForm.MAIN_STRIP_CONTROL_CONTAINER_ID, Lumos.GUI.GuiActions.EMouseButtons.Left);
                return string.Join(",", FogButton().DropDownItems.OfType<ToolStripMenuItem>().Where(i => i.Checked).Select(i => i.Text));
            });
        }

        /// <summary>What the kernel keeps: "highlight|blackout|freeze".</summary>
        public string KernelOutputState => Session.Highlight + "|" + Session.DeviceManager.Blackout + "|" + Session.DeviceManager.Freeze;

        #endregion

        #region Property panels
        /// <summary>A group <paramref name="name"/> of <paramref name="count"/> new devices of the model, selected in this session; its ID.</summary>
        public string SetUpDevices(string model, string name, int count)
        {
            var available = (IEnumerable)Session.getLookupCommand("/DeviceManager/AvailableDevices").execute();
            DeviceMetadata definition = available.OfType<DeviceMetadata>().First(m => m.Model == model);
            string[] ids = Enumerable.Range(0, count).Select(i => (string)Session.getCommandInstance("Kernel", "createDevice").execute(definition)).ToArray();
            string group = (string)Session.getCommandInstance("Kernel", "createDeviceGroup").execute();
            Session.getCommandInstance("Kernel", "addDeviceToDeviceGroup").execute(group, ids);
            Session.DeviceManager.GUIDeviceGroups.First(g => g.ID == group).Name = name;
            Select(group);
            return group;
        }

        /// <summary>The panel, once it took the selected group's property (its field <paramref name="facade"/> is that group's; a new project's group comes a little later).</summary>
        private static TPanel Panel<TPanel>(string facade)
        {
            for (int i = 0; i < 300 && !GuiDriver.RunOnGui(() => (Field(Window<TPanel>(), facade) as Lumos.GUI.Facade.DeviceProperties.IDevicePropertyFacade)?.DeviceGroup.ID == Session.SelectedDeviceGroup?.ID); i++)
                System.Threading.Thread.Sleep(100);
            return GuiDriver.RunOnGui(() => Window<TPanel>());
        }

        private static void MouseDown(Control c, int x, int y)
        {
            var e = new MouseEventArgs(MouseButtons.Left, 1, x, y, 0);
            typeof(Control).GetMethod("OnMouseDown", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(c, new object[] { e });
            typeof(Control).GetMethod("OnMouseUp", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(c, new object[] { e });
        }

        private static string Hex(System.Drawing.Color c) => (c.ToArgb() & 0xFFFFFF).ToString("X6");

        /// <summary>The kernel's programmer value of the selected group's property as text (colours in hex, matrix cells by colour name, rows split by ';').</summary>
        public string KernelValue(string property)
        {
            string[] ids = GuiDriver.RunOnGui(() => new[] { Session.SelectedDeviceGroup.ID, Session.SelectedDeviceGroup.GUIProperties.First(c => c.Name == property).ID });
            return Text(Session.getProgrammerValue(ids[0], ids[1])?.GUIValue);
        }

        private static string Text(object v)
        {
            switch (v)
            {
                case LumosLIB.Kernel.Scene.Fanning.IFannedValueContainer f: return string.Join("|", f.FanningValues.Select(Text));
                case LumosColor c: return Hex(c.ColorValue);
                case LumosGobo g: return string.Join(",", g.Values.Select(x => x.ID));
                case LumosDouble d: return string.Join(",", d.Values);
                case Matrix m: return string.Join(";", Enumerable.Range(0, m.Rows).Select(r => string.Join(",", Enumerable.Range(0, m.Columns).Select(c => m.ColorArray[r, c].Name))));
                case Radix r: return string.Join(";", r.Values.Select(x => string.Join(",", x)));
                case Blades b: return string.Join(";", Enumerable.Range(0, 4).Select(i => b[i].Trust + "/" + b[i].Angle));
                default: return Convert.ToString(v, System.Globalization.CultureInfo.InvariantCulture);
            }
        }

        /// <summary>Opens the Colour panel and picks the right (else left) edge of its HSV disc; the colour picked.</summary>
        public string ColorPickRim(bool right, string facade = "_colorFacade")
        {
            Show<ColorPanel>();
            ColorPanel p = Panel<ColorPanel>(facade);
            return GuiDriver.RunOnGui(() =>
            {
                ((TabControl)Field(p, "tabControlColors")).SelectedTab = (TabPage)Field(p, "tabPageHsv");
                var picker = (global::LumosControls.Controls.HSBColorPicker2)Field(p, "cp");
                MouseDown(picker, right ? picker.WheelBounds.Right - 1 : picker.WheelBounds.Left + 1, picker.WheelBounds.Top + picker.WheelBounds.Height / 2);
                return Hex(picker.CurrentColor);
            });
        }

        /// <summary>Opens the Colour panel's Default Colors tab and presses its colour <paramref name="index"/>; that colour.</summary>
        public string ColorPressDefault(int index)
        {
            Show<ColorPanel>();
            ColorPanel p = Panel<ColorPanel>("_colorFacade");
            var colors = GuiDriver.RunOnGui(() => (Control)Field(p, "eccDefault"));
            for (int i = 0; i < 300 && GuiDriver.RunOnGui(() => colors.Controls.Count) <= index; i++)
                System.Threading.Thread.Sleep(100);
            return GuiDriver.RunOnGui(() =>
            {
                ((TabControl)Field(p, "tabControlColors")).SelectedTab = (TabPage)Field(p, "tabPageDefaultColors");
                var button = (Button)colors.Controls[index];
                button.PerformClick();
                return Hex(button.BackColor);
            });
        }

        /// <summary>Opens the Gobo panel, presses the button of the gobo, then the far end of the rotation slider.</summary>
        public bool GoboPressAndRotate(string gobo)
        {
            Show<Lumos.GUI.Windows.PropertyPanels.GoboPanel>();
            var p = Panel<Lumos.GUI.Windows.PropertyPanels.GoboPanel>("goboFacade");
            return GuiDriver.RunOnGui(() =>
            {
                var control = (global::LumosControls.Controls.GoboControl)Field(p, "goboControl");
                Button button = control.GoboButtons.FirstOrDefault(b => ((Gobo)b.Tag).ID == gobo);
                button?.PerformClick();
                var rotation = control.Controls.OfType<global::LumosControls.Controls.NumericFannedSlider>().First(c => c.Text == "Rotation");
                MouseDown(rotation, 10000, rotation.Height / 2);
                return button != null;
            });
        }

        /// <summary>Opens the Matrix panel and paints its first cell.</summary>
        public bool MatrixPaintFirstCell()
        {
            Show<Lumos.GUI.Windows.PropertyPanels.MatrixPanel2>();
            var p = Panel<Lumos.GUI.Windows.PropertyPanels.MatrixPanel2>("_matrixFacade");
            return GuiDriver.RunOnGui(() =>
            {
                var control = (global::LumosControls.Controls.MatrixControl)Field(p, "matrixControl1");
                MouseDown(control, 1, 1);
                return control.EditMatrix != null;
            });
        }

        /// <summary>Opens the Radial matrix panel and presses its centre.</summary>
        public bool RadixPressCentre()
        {
            Show<Lumos.GUI.Windows.PropertyPanels.RadixPanel>();
            var p = Panel<Lumos.GUI.Windows.PropertyPanels.RadixPanel>("_radixFacade");
            return GuiDriver.RunOnGui(() =>
            {
                var control = (global::LumosControls.Controls.RadixControl)Field(p, "radixControl1");
                MouseDown(control, control.ClientSize.Width / 2, control.ClientSize.Height / 2);
                return control.EditRadix != null;
            });
        }

        /// <summary>Opens the Blades panel and drags the top blade in to a quarter of the beam.</summary>
        public bool BladesPushTop()
        {
            Show<Lumos.GUI.Windows.PropertyPanels.BladesPanel>();
            var p = Panel<Lumos.GUI.Windows.PropertyPanels.BladesPanel>("_bladesFacade");
            return GuiDriver.RunOnGui(() =>
            {
                var control = (global::LumosControls.FanningControls.BladesControl)Field(p, "bladesControl");
                MouseDown(control, control.BeamBounds.Left + control.BeamBounds.Width / 2, control.BeamBounds.Top + control.BeamBounds.Width / 4);
                return control.Enabled;
            });
        }

        #endregion
    }
}
