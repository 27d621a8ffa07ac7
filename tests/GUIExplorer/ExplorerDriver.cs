using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Lumos.GUI.Actions;
using Lumos.GUI.Windows;
using Lumos.GUI.Windows.LiveView;
using Lumos.Tests.GUIProject;
using LumosLIB.GUI.Windows.ProjectExplorer;
using RenviTix;

namespace Lumos.Tests.GUIExplorer
{
    /// <summary>
    /// Does the project explorer's jobs in the GUI's domain: selects nodes in its tree or list and runs its
    /// actions (GuiActionManager.InvokeAliasClick on the explorer's containers), the way its tool strips and
    /// context menus do; reads back what the tree, the list and the help box show.
    /// </summary>
    public sealed class ExplorerDriver : MarshalByRefObject
    {
        public override object InitializeLifetimeService() { return null; }

        private static GuiDriver Gui => GuiDriver.Current;

        internal static IEnumerable<Control> All(Control c)
        {
            return c.Controls.Cast<Control>().SelectMany(x => new[] { x }.Concat(All(x)));
        }

        internal static T WaitFor<T>(Func<T> f, int ms = 20000) where T : class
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

        internal static object Field(object target, string name)
        {
            return target.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(target);
        }

        private static ProjectExplorerView View => Lumos.GUI.WindowManager.getInstance().GuiWindows.OfType<ProjectExplorerView>().FirstOrDefault()
            ?? Application.OpenForms.Cast<Form>().SelectMany(f => new Control[] { f }.Concat(All(f))).OfType<ProjectExplorerView>().First();
        private static MWTreeView Tree => (MWTreeView)Field(View, "projectTree");
        private static ListView List => (ListView)Field(View, "listView");

        private static TreeNode Node(string path)
        {
            TreeNodeCollection nodes = Tree.Nodes;
            TreeNode found = null;
            foreach (string part in path.Split('/'))
            {
                found = nodes.Cast<TreeNode>().FirstOrDefault(n => n.Text == part);
                if (found == null)
                    return null;
                nodes = found.Nodes;
            }
            return found;
        }

        /// <summary>Texts of the tree nodes below <paramref name="path"/> (the branches for null), in tree order.</summary>
        public string[] TreeChildren(string path)
        {
            return GuiDriver.RunOnGui(() =>
            {
                TreeNodeCollection nodes = path == null ? Tree.Nodes : Node(path)?.Nodes;
                return nodes?.Cast<TreeNode>().Select(n => n.Text).ToArray();
            });
        }

        /// <summary>Waits until the tree below <paramref name="path"/> shows <paramref name="expected"/> (comma-joined).</summary>
        public string WaitTree(string path, string expected)
        {
            string now = null;
            for (int i = 0; i < 180; i++)
            {
                Gui.Idle();
                now = string.Join(",", TreeChildren(path) ?? new string[0]);
                if (now == expected)
                    break;
                Thread.Sleep(100);
            }
            return now;
        }

        /// <summary>Selects the tree nodes (paths) as a click does and gives the tree the focus.</summary>
        public bool SelectTree(params string[] paths)
        {
            bool ok = GuiDriver.RunOnGui(() =>
            {
                MWTreeView tree = Tree;
                // The user brings the explorer to the front (its tab) first.
                if (!tree.Visible)
                    View.Activate();
                tree.Focus();
                tree.ClearSelNodes();
                foreach (string p in paths)
                {
                    TreeNode n = Node(p);
                    if (n == null)
                        return false;
                    tree.SelectNode(n, true);
                }
                return tree.Focused;
            });
            Thread.Sleep(300); // the explorer's selection timers refresh the list and the buttons
            Gui.Idle();
            return ok;
        }

        /// <summary>Selects list items by text and gives the list the focus.</summary>
        public bool SelectList(params string[] texts)
        {
            return GuiDriver.RunOnGui(() =>
            {
                ListView list = List;
                if (!list.Visible)
                    View.Activate();
                list.Focus();
                foreach (ListViewItem i in list.Items)
                    i.Selected = texts.Contains(i.Text);
                return list.Focused && list.SelectedItems.Count == texts.Length;
            });
        }

        /// <summary>Rows of the list ("text|detail|detail...") and its columns.</summary>
        public string[] ListRows()
        {
            return GuiDriver.RunOnGui(() => List.Items.Cast<ListViewItem>().Select(i => string.Join("|", i.SubItems.Cast<ListViewItem.ListViewSubItem>().Select(s => s.Text))).ToArray());
        }

        public string[] ListColumns()
        {
            return GuiDriver.RunOnGui(() => List.Columns.Cast<ColumnHeader>().Select(c => c.Text).ToArray());
        }

        public string ListViewMode => GuiDriver.RunOnGui(() => List.View.ToString());

        public string HelpText => GuiDriver.RunOnGui(() => ((RichTextBox)Field(View, "richTextBoxHelp")).Text);

        /// <summary>Clicks the explorer action in the container (tree context by default); the GUI thread is not waited for.</summary>
        public void Act(string actionID, string container = null)
        {
            Gui.Main.BeginInvoke(new Action(() => GuiActionManager.getInstance().InvokeAliasClick(actionID, container ?? ProjectExplorerView.PE_TREE_CONTEXT_CONTAINER_ID)));
        }

        /// <summary>Whether the explorer's action in the container is enabled (once the selection timers refreshed it).</summary>
        public bool Enabled(string actionID, string container)
        {
            return WaitFor(() => GuiDriver.RunOnGui(() => GuiActionManager.getInstance().getActionToolStripItem(container, actionID).Enabled) ? "" : null, 3000) != null;
        }

        /// <summary>Drops the files onto the tree's branch as a drag from the desktop does (the GUI thread is not waited for).</summary>
        public void DropFiles(string branch, params string[] files)
        {
            Gui.Main.BeginInvoke(new Action(() => PEManager.getInstance().GetBranchByID(branch).DropData(files, DataFormats.FileDrop)));
        }

        /// <summary>Runs the action and waits for the GUI thread.</summary>
        public void ActAndWait(string actionID, string container = null)
        {
            Act(actionID, container);
            Gui.Idle();
        }

        /// <summary>
        /// Selects the tree node and runs the Rename action; whether its label edit began. The action needs the tree
        /// focused, and a late focus change of the window system can take the focus away: then it is tried again.
        /// </summary>
        public bool BeginRename(string path)
        {
            for (int i = 0; i < 10; i++, Thread.Sleep(300))
            {
                if (!SelectTree(path))
                    continue;
                ActAndWait("ActRenameContext");
                if (GuiDriver.RunOnGui(() => Tree.SelNode != null && Tree.SelNode.IsEditing))
                    return true;
            }
            return false;
        }

        /// <summary>Ends the label edit that the rename action started, with the typed <paramref name="label"/>.</summary>
        public bool EndRename(string label)
        {
            return GuiDriver.RunOnGui(() =>
            {
                TreeNode n = Tree.SelNode;
                if (n == null || !n.IsEditing)
                    return false;
                TextBox editor = All(Tree).OfType<TextBox>().FirstOrDefault(t => t.Visible);
                if (editor != null)
                    editor.Text = label;
                n.EndEdit(false);
                return true;
            });
        }

        /// <summary>Clicks the link <paramref name="link"/> in the help box.</summary>
        public void ClickHelpLink(string link)
        {
            Gui.Main.BeginInvoke(new Action(() => View.GetType().GetMethod("richTextBoxHelp_LinkClicked", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(View, new object[] { Field(View, "richTextBoxHelp"), new LinkClickedEventArgs(link) })));
        }

        /// <summary>Names of the visible forms (dialogs) other than the main form.</summary>
        public string[] OpenForms()
        {
            return GuiDriver.RunOnGui(() => Application.OpenForms.Cast<Form>().Where(f => f.Visible && f != Gui.Main).Select(f => f.GetType().Name + ":" + f.Text).ToArray());
        }

        /// <summary>Closes the visible form of type name <paramref name="typeName"/> with <paramref name="result"/>.</summary>
        public bool CloseForm(string typeName, DialogResult result)
        {
            Form f = WaitFor(() => GuiDriver.RunOnGui(() => Application.OpenForms.Cast<Form>().FirstOrDefault(d => d.Visible && d.GetType().Name == typeName)), 10000);
            if (f == null)
                return false;
            Gui.Main.BeginInvoke(new Action(() => { f.DialogResult = result; if (!f.Modal) f.Close(); }));
            Gui.Idle();
            return true;
        }

        /// <summary>The message text of the visible modal dialog with button <paramref name="button"/> (Mono's message box draws it: its Text is the caption).</summary>
        public string DialogCaption(string button)
        {
            return WaitFor(() => GuiDriver.RunOnGui(() => Application.OpenForms.Cast<Form>().FirstOrDefault(d => d.Visible && d.Modal
                && All(d).OfType<Button>().Any(b => b.Text.Replace("&", "") == button))?.Text), 10000);
        }

        /// <summary>Set-up through the kernel's commands: a device of the first definition; its ID.</summary>
        public string MakeDevice()
        {
            var session = Lumos.GUI.Connection.ConnectionManager.getInstance().GuiSession;
            var definitions = (System.Collections.IEnumerable)session.getLookupCommand("/DeviceManager/AvailableDevices").execute(new object[0]);
            return (string)session.getCommandInstance("Kernel", "createDevice").execute(definitions.Cast<object>().First());
        }

        /// <summary>Set-up through the kernel's commands: a device of the first definition in a new group "Front Wash".</summary>
        public void MakeDeviceInGroup()
        {
            var session = Lumos.GUI.Connection.ConnectionManager.getInstance().GuiSession;
            string device = MakeDevice();
            string group = (string)session.getCommandInstance("Kernel", "createDeviceGroup").execute(new object[0]);
            session.getCommandInstance("Kernel", "addDeviceToDeviceGroup").execute(group, new[] { device });
            ((org.symefen.lumos.Kernel.Devices.IGUIDeviceGroup)session.getLookupCommand("/DeviceManager/DeviceGroups/" + group).execute(new object[0])).Name = "Front Wash";
        }

        /// <summary>Texts of the reference screen's tree, depth-first.</summary>
        public string[] ReferenceScreenItems()
        {
            Form f = WaitFor(() => GuiDriver.RunOnGui(() => Application.OpenForms.Cast<Form>().FirstOrDefault(d => d.Visible && d is Lumos.GUI.Windows.Error.ReferenceErrorScreen)), 10000);
            if (f == null)
                return null;
            return GuiDriver.RunOnGui(() => All(f).OfType<TreeView>().First().Nodes.Cast<TreeNode>().SelectMany(Flat).Select(n => n.Text).ToArray());
        }

        private static IEnumerable<TreeNode> Flat(TreeNode n)
        {
            return new[] { n }.Concat(n.Nodes.Cast<TreeNode>().SelectMany(Flat));
        }

        #region Stage views as the live view manager keeps them
        /// <summary>Stage view names in their order (OrderIndex).</summary>
        public string[] StageViews()
        {
            return LiveViewManager.getInstance().LiveViews.OrderBy(m => m.OrderIndex).Select(m => m.Name).ToArray();
        }

        /// <summary>
        /// Leaves one new stage view named "Stage View" (test set-up: the GUI keeps its stage views in its own settings
        /// file, LiveView.xml, so a new project starts with the views the GUI had).
        /// </summary>
        public void ResetStageViews()
        {
            // The views come with the project's load, which ends after the project is there.
            WaitFor(() => LiveViewManager.getInstance().LiveViews.Any() ? "" : null, 10000);
            Gui.Idle();
            GuiDriver.RunOnGui(() =>
            {
                LiveViewManager m = LiveViewManager.getInstance();
                LiveViewMetadata fresh = m.CreateLiveView();
                foreach (LiveViewMetadata v in m.LiveViews.Where(v => v != fresh).ToList())
                    m.DeleteLiveView(v.LiveViewID);
                fresh.Name = "Stage View";
                return true;
            });
        }

        public string StageViewID(string name)
        {
            return LiveViewManager.getInstance().LiveViews.First(m => m.Name == name).LiveViewID;
        }
        #endregion
    }
}
