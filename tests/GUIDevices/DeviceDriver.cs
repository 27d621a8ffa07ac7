using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Lumos.GUI;
using Lumos.GUI.Actions;
using Lumos.GUI.Connection;
using Lumos.GUI.Facade;
using Lumos.GUI.Facade.Devices;
using Lumos.GUI.Facade.GUISession;
using Lumos.GUI.Windows;
using Lumos.Tests.GUIProject;
using Lumos.GUI.GuiActions;
using LumosLIB.GUI.Windows.ProjectExplorer;
using LumosLIB.Kernel.Devices;

namespace Lumos.Tests.GUIDevices
{
    /// <summary>
    /// Does the device, patching and group jobs in the GUI's domain the way the user does: the project explorer's
    /// branch and node actions and handlers, and the dialogs they open, through their own controls.
    /// </summary>
    public sealed class DeviceDriver : MarshalByRefObject
    {
        public const string DEVICES = "Devices";
        public const string GROUPS = "Device Groups";
        public const string ELECTRICITY = "Electricity";

        public override object InitializeLifetimeService() { return null; }

        /// <summary>What the handlers this driver started threw.</summary>
        public static string Errors = "";
        public string HandlerErrors => Errors;

        private static ISessionFacade Session => ConnectionManager.getInstance().GuiSession;

        private static IProjectExplorerBranch Branch(string id) => PEManager.getInstance().GetBranchByID(id);

        private static IEnumerable<Control> All(Control c) => c.Controls.Cast<Control>().SelectMany(x => new[] { x }.Concat(All(x)));

        private static T Field<T>(object o, string name) => (T)o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);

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

        private static T Dialog<T>() where T : Form => WaitFor(() => GuiDriver.RunOnGui(() => Application.OpenForms.OfType<T>().FirstOrDefault(f => f.Visible)));

        /// <summary>The nodes of the branch (or of the node below it) as "ID=name".</summary>
        public string[] Nodes(string branchID, string nodeID = null)
        {
            return GuiDriver.RunOnGui(() =>
            {
                IProjectExplorerItem item = Branch(branchID);
                if (nodeID != null)
                    item = item.SubNodes.First(n => n.ID == nodeID);
                return item.SubNodes.Select(n => n.ID + "=" + n.DisplayName).ToArray();
            });
        }

        /// <summary>The nodes below a node two levels down (a device in a group: its sub-devices) as "ID=name".</summary>
        public string[] Nodes(string branchID, string nodeID, string subNodeID) => GuiDriver.RunOnGui(() =>
            Branch(branchID).SubNodes.First(n => n.ID == nodeID).SubNodes.First(n => n.ID == subNodeID).SubNodes.Select(n => n.ID + "=" + n.DisplayName).ToArray());

        /// <summary>Presses the entry <paramref name="actionID"/> of the branch's menu (or of a node's) without waiting (it may show a dialog).</summary>
        public void Press(string actionID, string branchID, string nodeID = null)
        {
            GuiDriver.RunOnGui(() =>
            {
                IProjectExplorerItem item = Branch(branchID);
                if (nodeID != null)
                    item = item.SubNodes.First(n => n.ID == nodeID);
                ActionItemMetadata m = item.MenuItems.First(c => c.ActionID == actionID);
                GuiDriver.Current.Main.BeginInvoke(new Action(() =>
                {
                    try
                    {
                        if (m.Invoke(null, EMouseButtons.Left, true))
                            m.Invoke(null, EMouseButtons.Left, false);
                        else
                            m.Invoke();
                    }
                    catch (Exception e) { Errors += e + "\n"; }
                }));
                return true;
            });
        }

        #region Add Device (NewDevice2)

        /// <summary>The DDF tree of the open Add Device dialog as "root/vendor/model/mode" paths of its devices.</summary>
        public string[] DeviceTree()
        {
            var d = Dialog<NewDevice2>();
            return GuiDriver.RunOnGui(() => Traverse(Field<TreeView>(d, "newDevicesTree").Nodes).Select(n => n.FullPath).ToArray());
        }

        private static IEnumerable<TreeNode> Traverse(TreeNodeCollection nodes)
        {
            return nodes.Cast<TreeNode>().SelectMany(n => new[] { n }.Concat(Traverse(n.Nodes)));
        }

        /// <summary>
        /// In the open Add Device dialog: selects the DDF of the "All" tree, sets the values (<paramref name="typeCount"/>: the count as
        /// typed into the box's edit box) and presses Add; the devices' IDs.
        /// </summary>
        public string[] AddInDialog(string model, int count, string name, string startAddress, bool autoGroup, bool typeCount = false)
        {
            var d = Dialog<NewDevice2>();
            Func<int> all = () => Session.Devices.Sum(c => 1 + c.GUISubDevices.Count);
            int before = GuiDriver.RunOnGui(all);
            GuiDriver.RunOnGui(() =>
            {
                var tree = Field<TreeView>(d, "newDevicesTree");
                tree.SelectedNode = Traverse(tree.Nodes).First(n => n.FullPath.StartsWith("All\\") && ((DeviceMetadata)n.GetType().GetProperty("MetaData")?.GetValue(n))?.Model == model);
                if (typeCount)
                    Field<NumericUpDown>(d, "upDownDevCount").Controls.OfType<TextBox>().Single().Text = count.ToString();
                else
                    Field<NumericUpDown>(d, "upDownDevCount").Value = count;
                Field<TextBox>(d, "textBoxDeviceName").Text = name;
                Field<global::LumosControls.Controls.DmxAddressUpDown>(d, "upDownStartAddress").Value = org.symefen.lumos.Kernel.Devices.DMXAddress.FromStringSingle(startAddress);
                Field<CheckBox>(d, "checkBoxAutoGroup").Checked = autoGroup;
                d.BeginInvoke(new Action(() => Field<Button>(d, "BtnAdd").PerformClick()));
                return true;
            });
            WaitFor(() => GuiDriver.RunOnGui(() => all() >= before + count && !Field<bool>(d, "_blockAddButton") ? "" : null));
            return GuiDriver.RunOnGui(() => d.CreatedDevicesAndGroups.ToArray());
        }

        /// <summary>In the open Add Device dialog: DDF Library (once it found the library), search, select all found, Download, Close; the library's status line.</summary>
        public string DownloadFromLibrary(string search)
        {
            var d = Dialog<NewDevice2>();
            // the dialog asks every 5 s whether the library can be reached
            WaitFor(() => GuiDriver.RunOnGui(() => Field<Button>(d, "buttonDdfLib").Enabled ? "" : null), 15000);
            GuiDriver.RunOnGui(() => { d.BeginInvoke(new Action(() => Field<Button>(d, "buttonDdfLib").PerformClick())); return true; });
            var lib = Dialog<DDFLibSearchForm>();
            return GuiDriver.RunOnGui(() =>
            {
                Field<TextBox>(lib, "tbSearch").Text = search;
                Field<Button>(lib, "bSearch").PerformClick();
                foreach (ListViewItem i in Field<ListView>(lib, "lvDevices").Items)
                    i.Selected = true;
                Field<Button>(lib, "bDownload").PerformClick();
                string status = Field<Label>(lib, "lStatus").Text;
                lib.Close();
                return status;
            });
        }

        /// <summary>In the open Add Device dialog: right-clicks the DDF of the "All" tree and presses Add to / Remove from Favorites.</summary>
        public bool Favourite(string model, bool add)
        {
            var d = Dialog<NewDevice2>();
            return GuiDriver.RunOnGui(() =>
            {
                var tree = Field<TreeView>(d, "newDevicesTree");
                TreeNode node = Traverse(tree.Nodes).First(n => n.FullPath.StartsWith("All\\") && ((DeviceMetadata)n.GetType().GetProperty("MetaData")?.GetValue(n))?.XmlFile != null
                    && ((DeviceMetadata)n.GetType().GetProperty("MetaData").GetValue(n)).Model == model);
                node.EnsureVisible();
                var at = new System.Drawing.Point(node.Bounds.X + 2, node.Bounds.Y + node.Bounds.Height / 2);
                d.GetType().GetMethod("newDevicesTree_MouseClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(d, new object[] { tree, new MouseEventArgs(MouseButtons.Right, 1, at.X, at.Y, 0) });
                ToolStripMenuItem item = Field<ToolStripMenuItem>(d, add ? "addToFavoritesLumosToolStripMenuItem" : "removeFromFavoritesLumosToolStripMenuItem");
                if (!item.Enabled)
                    return false;
                item.PerformClick();
                return true;
            });
        }

        public void CloseDialog<T>() where T : Form
        {
            var d = Dialog<T>();
            GuiDriver.RunOnGui(() => { d.BeginInvoke(new Action(d.Close)); return true; });
            WaitFor(() => GuiDriver.RunOnGui(() => d.Visible ? null : ""));
        }

        #endregion

        #region Explorer

        private static ProjectExplorerView View => All(GuiDriver.Current.Main).OfType<ProjectExplorerView>().First();

        private static RenviTix.MWTreeView Tree => Field<RenviTix.MWTreeView>(View, "projectTree");

        private static IProjectExplorerNode Node(string branchID, string nodeID) =>
            Branch(branchID).SubNodes.SelectMany(n => new[] { n }.Concat(n.SubNodes)).First(n => n.ID == nodeID);

        /// <summary>
        /// Selects the nodes (by ID, below the branch) as clicks do: the branch in the tree, then the nodes in the
        /// explorer's list, which gets the focus (the tree shows the branches, the list what is below).
        /// </summary>
        public bool Select(string branchID, params string[] nodeIDs)
        {
            bool ok = GuiDriver.RunOnGui(() =>
            {
                var tree = Tree;
                // The explorer fills its tree when the GUI loads the project; that callback fails when the kernel makes a
                // new project (NotConnectedException, see the README), so the tree is filled as it would be.
                if (tree.Nodes.Count == 0)
                    View.loadProject();
                tree.Focus();
                tree.ClearSelNodes();
                TreeNode b = Traverse(tree.Nodes).FirstOrDefault(c => c.Tag is IProjectExplorerBranch && ((IProjectExplorerBranch)c.Tag).ID == branchID);
                if (b == null)
                    throw new InvalidOperationException("No branch node: " + string.Join(", ", Traverse(tree.Nodes).Select(c => c.Text + ":" + c.Tag)));
                tree.SelectNode(b, true);
                return true;
            });
            Thread.Sleep(300); // the explorer's selection timers refresh the list
            GuiDriver.Current.Idle();
            // the list shows the branch's nodes once the explorer's selection timer ran
            ok &= WaitFor(() => GuiDriver.RunOnGui(() =>
            {
                var list = Field<ListView>(View, "listView");
                list.Focus();
                foreach (ListViewItem i in list.Items)
                    i.Selected = i.Tag is IProjectExplorerNode && nodeIDs.Contains(((IProjectExplorerNode)i.Tag).ID);
                return list.Focused && list.SelectedItems.Count == nodeIDs.Length ? "" : null;
            }), 5000) != null;
            if (!ok)
                Errors += "Selection failed: " + GuiDriver.RunOnGui(() =>
                {
                    var list = Field<ListView>(View, "listView");
                    return list.Focused + " " + string.Join(",", list.Items.Cast<ListViewItem>().Select(i => i.Text + (i.Selected ? "*" : "")));
                }) + "\n";
            Thread.Sleep(300);
            GuiDriver.Current.Idle();
            return ok;
        }

        /// <summary>
        /// Right-clicks the first selected item of the list and clicks the explorer action in the list's context menu; the
        /// GUI thread is not waited for. Mono begins the label edit of an item that is selected already on a mouse-down of
        /// any button, then the menu opens.
        /// </summary>
        public void Act(string actionID)
        {
            GuiDriver.Current.Main.BeginInvoke(new Action(() =>
            {
                try
                {
                    ListView list = Field<ListView>(View, "listView");
                    list.SelectedItems[0].BeginEdit();
                    list.ContextMenuStrip.Show(list, list.SelectedItems[0].Position);
                    // the explorer lists the branch's and the nodes' actions as "Act...Item#<ID>#<action>"
                    if (!GuiActionManager.getInstance().InvokeAliasClick("#" + actionID, ProjectExplorerView.PE_LISTVIEW_CONTEXT_CONTAINER_ID, ESearchMode.ENDS_WITH))
                        Errors += "No action " + actionID + " in the list's context menu: " + string.Join(", ", Field<ListView>(View, "listView").ContextMenuStrip.Items.Cast<ToolStripItem>().Select(i => (i.Tag as ActionItemMetadata)?.ActionID + (i.Visible ? "" : "(hidden)"))) + "\n";
                    list.ContextMenuStrip.Close();
                }
                catch (Exception e) { Errors += e + "\n"; }
            }));
        }

        /// <summary>Texts of the tree nodes below the branch's node.</summary>
        public string[] TreeTexts(string branchID) => GuiDriver.RunOnGui(() =>
            Traverse(Tree.Nodes).First(c => (c.Tag as IProjectExplorerBranch)?.ID == branchID).Nodes.Cast<TreeNode>().Select(n => n.Text).ToArray());

        /// <summary>Rows of the explorer's list as "text|detail|detail...".</summary>
        public string[] ListRows() => GuiDriver.RunOnGui(() => Field<ListView>(View, "listView").Items.Cast<ListViewItem>()
            .Select(i => string.Join("|", i.SubItems.Cast<ListViewItem.ListViewSubItem>().Select(s => s.Text))).ToArray());

        public string Delete(string branchID, string nodeID) => GuiDriver.RunOnGui(() => { var n = Node(branchID, nodeID); return n.DeleteMode + "/" + n.deleteItem(); });

        public void Copy(string branchID, string nodeID) => GuiDriver.RunOnGui(() => { Node(branchID, nodeID).copy(); return true; });

        public bool Move(string branchID, string nodeID, int pos) => GuiDriver.RunOnGui(() => Node(branchID, nodeID).move(pos));

        /// <summary>Drops the nodes of one branch onto a node of another, as the explorer's drag and drop does; false if refused.</summary>
        public bool Drop(string fromBranch, string[] nodeIDs, string toBranch, string targetID)
        {
            return GuiDriver.RunOnGui(() =>
            {
                var nodes = nodeIDs.Select(id => Node(fromBranch, id)).ToArray();
                var target = Node(toBranch, targetID);
                if (!target.CanDrop(nodes))
                    return false;
                target.DropNode(nodes);
                return true;
            });
        }

        /// <summary>Sets a parameter of the node's properties element, as the property grid does; false if refused.</summary>
        public bool SetProperty(string branchID, string nodeID, string parameter, object value)
        {
            return GuiDriver.RunOnGui(() =>
            {
                var element = Node(branchID, nodeID).PropertiesElement;
                var p = element.ConfigParameters.First(c => c.Name == parameter);
                if (!element.testConfigParameter(p, value))
                    return false;
                element.setConfigParameter(p, value);
                return true;
            });
        }

        public void Rename(string branchID, string nodeID, string name) => GuiDriver.RunOnGui(() => { Node(branchID, nodeID).DisplayName = name; return true; });

        /// <summary>Closes the dialogs a failed job left open (as their Cancel does).</summary>
        public void CloseDialogs()
        {
            GuiDriver.RunOnGui(() =>
            {
                foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => f.Visible && f.Modal).ToList())
                    f.DialogResult = DialogResult.Cancel;
                return true;
            });
            GuiDriver.Current.Idle();
            Errors = "";
        }

        /// <summary>Names of the visible forms other than the main form.</summary>
        public string[] OpenForms() => GuiDriver.RunOnGui(() => Application.OpenForms.Cast<Form>().Where(f => f.Visible && f != GuiDriver.Current.Main).Select(f => f.GetType().Name).ToArray());

        #endregion

        #region Dialogs the explorer opens

        /// <summary>In the open patching dialog: types the address into the device's row as the grid's editing does.</summary>
        public void PatchInDialog(string deviceID, string address)
        {
            var dp = Dialog<DevicePatching>();
            GuiDriver.RunOnGui(() =>
            {
                var grid = All(dp).OfType<DataGridView>().First();
                DataGridViewRow row = grid.Rows.Cast<DataGridViewRow>().First(r => ((IDeviceFacade)r.Tag).ID == deviceID);
                row.Cells["colAddress"].Value = address;
                dp.BeginInvoke(new Action(() => grid.GetType().GetMethod("OnCellEndEdit", BindingFlags.NonPublic | BindingFlags.Instance)
                    .Invoke(grid, new object[] { new DataGridViewCellEventArgs(grid.Columns["colAddress"].Index, row.Index) })));
                return true;
            });
        }

        /// <summary>The rows of the open patching dialog as "number|name|type|address|channels".</summary>
        public string[] PatchRows()
        {
            var dp = Dialog<DevicePatching>();
            return GuiDriver.RunOnGui(() => All(dp).OfType<DataGridView>().First().Rows.Cast<DataGridViewRow>()
                .Select(r => string.Join("|", r.Cells.Cast<DataGridViewCell>().Select(c => Convert.ToString(c.Value)))).ToArray());
        }

        /// <summary>Presses the button of the open dialog of type <typeparamref name="T"/> (without waiting: it may show a dialog).</summary>
        public void PressInDialog<T>(string buttonText) where T : Form
        {
            var f = Dialog<T>();
            GuiDriver.RunOnGui(() =>
            {
                Button b = All(f).OfType<Button>().First(c => c.Text.Replace("&", "") == buttonText);
                f.BeginInvoke(new Action(b.PerformClick));
                return true;
            });
        }

        /// <summary>In the open replace dialog: selects the device that replaces.</summary>
        public void ChooseReplacement(string deviceID)
        {
            var f = Dialog<Lumos.GUI.Windows.ProjectExplorer.DeviceReplace.DeviceReplacement>();
            GuiDriver.RunOnGui(() =>
            {
                foreach (ListViewItem i in All(f).OfType<ListView>().First().Items)
                    i.Selected = ((IDeviceFacade)i.Tag).ID == deviceID;
                return true;
            });
        }

        /// <summary>Opens the Settings branch's Affinity node as its properties do (a modal window); the reference list's gobo names.</summary>
        public string[] OpenAffinity()
        {
            GuiDriver.RunOnGui(() =>
            {
                var node = Branch("Settings").SubNodes.SelectMany(n => new[] { n }.Concat(n.SubNodes)).First(n => n.ID == "Settings:Affinity");
                GuiDriver.Current.Main.BeginInvoke(new Action(((Lumos.GUI.Settings.PE.FormSettingsNode)node).showProperties));
                return true;
            });
            var v = Dialog<Lumos.GUI.Windows.Affinity.AffinityView>();
            return WaitFor(() => GuiDriver.RunOnGui(() =>
            {
                var icons = AffinityMode(v, "listViewReference").Icons;
                return icons.Count > 0 ? icons.Select(i => i.Name).ToArray() : null;
            }));
        }

        private static org.symefen.lumos.XNAViews.ListView.Mode.IconMode AffinityMode(Form v, string list)
        {
            return (org.symefen.lumos.XNAViews.ListView.Mode.IconMode)Field<org.symefen.lumos.XNAViews.ListView.ListView>(v, list).DrawMode;
        }

        /// <summary>Selects the reference gobo (as a click does); the affinity list's names in order.</summary>
        public string[] AffinityOf(string gobo)
        {
            var v = Dialog<Lumos.GUI.Windows.Affinity.AffinityView>();
            return GuiDriver.RunOnGui(() =>
            {
                var reference = AffinityMode(v, "listViewReference");
                reference.Icons.Where(i => i.IsSelected).ToList().ForEach(i => i.Unselect());
                reference.Icons.First(i => i.Name == gobo).Select();
                return AffinityMode(v, "listViewAffinity").Icons.Select(i => i.Name).ToArray();
            });
        }

        /// <summary>Selects the gobo in the affinity list and presses the tool button (Up, Down, Reset).</summary>
        public string[] AffinityButton(string gobo, string button)
        {
            var v = Dialog<Lumos.GUI.Windows.Affinity.AffinityView>();
            return GuiDriver.RunOnGui(() =>
            {
                var list = AffinityMode(v, "listViewAffinity");
                list.Icons.ToList().ForEach(i => i.Unselect());
                if (gobo != null)
                    list.Icons.First(i => i.Name.StartsWith(gobo + " (")).Select();
                All(v).OfType<ToolStrip>().SelectMany(t => t.Items.Cast<ToolStripItem>()).First(i => i.Text == button).PerformClick();
                return list.Icons.Select(i => i.Name).ToArray();
            });
        }

        #endregion

        #region What the GUI's facades show

        public string[] DeviceNames => GuiDriver.RunOnGui(() => Session.Devices.Select(c => c.Name).ToArray());

        public string DeviceAddress(string deviceID) => GuiDriver.RunOnGui(() => Session.GetDeviceByID(deviceID).GetDmxAddress()?.ToString("A"));

        public string[] GroupMembers(string groupID) => GuiDriver.RunOnGui(() => Session.GetDeviceGroupByID(groupID).GUIDevicesAndGroups.Select(c => c.ID).ToArray());

        /// <summary>The devices of the group as the kernel keeps them (read from its object).</summary>
        public string[] KernelGroupMembers(string groupID) => Session.DeviceManager.GUIDeviceGroups
            .First(g => g.ID == groupID).GUIDevicesAndGroups.Select(c => c.ID).ToArray();

        public string[] KernelDeviceIDs => Session.DeviceManager.GUIDevices.Select(c => c.ID).ToArray();

        public string[] KernelPowerSources => ((System.Collections.Generic.IEnumerable<org.symefen.lumos.Kernel.Electricity.PowerSource>)Session.getLookupCommand("/Electricity/PowerSources").execute())
            .Select(p => p.ID + ":" + string.Join(",", p.Consumers)).ToArray();

        public string[] KernelAffinity(string gobo) => ((System.Collections.Generic.Dictionary<org.symefen.lumos.Kernel.PropertyType.Gobo, double>)Session.getLookupCommand("/Affinity/AffinityClass/Gobo/AffinityList/" + gobo).execute())
            .Select(k => k.Key.GoboName).ToArray();

        public string[] KernelGroupIDs => Session.DeviceManager.GUIDeviceGroups.Select(c => c.ID).ToArray();

        private static org.symefen.lumos.Kernel.Devices.IGUIDevice KernelDevice(string id) => Session.DeviceManager.GUIDevices.First(c => c.ID == id);

        public string[] KernelSubDevices(string id) => KernelDevice(id).GUISubDevices.Select(c => c.ID).ToArray();

        /// <summary>Number, address, image and colour (ARGB hex) of the kernel's device, "|"-joined.</summary>
        public string KernelDeviceParameters(string id)
        {
            var k = KernelDevice(id);
            return k.Number + "|" + ((org.symefen.lumos.Kernel.Devices.DMXAddress)k.getParameter(org.symefen.lumos.Kernel.Devices.DeviceParameter.PARA_DMX_START_ADDRESSES)).ToString("A")
                + "|" + k.Image + "|" + ((org.symefen.lumos.Kernel.Devices.DeviceColor)k.getParameter(org.symefen.lumos.Kernel.Devices.DeviceParameter.PARA_DEVICE_COLOR)).Color.ToArgb().ToString("x");
        }

        /// <summary>A sub-device made by the kernel command the Create Subdevice dialog sends.</summary>
        public string KernelCreateSubDevice(string parentID, string ddf)
        {
            var all = (System.Collections.Generic.IEnumerable<DeviceMetadata>)Session.getLookupCommand("/DeviceManager/AvailableDevices").execute();
            return (string)Session.getCommandInstance("Kernel", "createSubDevice").execute(all.First(m => m.XmlFile == ddf), parentID);
        }

        #endregion
    }
}
