using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Lumos.GUI;
using Lumos.GUI.Actions;
using Lumos.GUI.Connection;
using Lumos.GUI.Controls.ExecutorCtrl;
using Lumos.GUI.Controls.MasterCtrl;
using Lumos.GUI.Facade.Executor;
using Lumos.GUI.Facade.GUISession;
using Lumos.GUI.Windows;
using Lumos.GUI.Windows.ExecutorPanel;
using Lumos.Tests.GUIProject;
using LumosLIB.GUI.Windows.ProjectExplorer;

namespace Lumos.Tests.GUIExecutors
{
    /// <summary>
    /// Does the executor and master jobs in the GUI's domain the way the user does: the project explorer's
    /// branch and node actions (their menu entries and drop, move, copy and delete handlers), the Executor, Master
    /// and Manual Beat windows opened from the main menu and their own controls.
    /// </summary>
    public sealed class ExecutorDriver : MarshalByRefObject
    {
        public const string EXECUTOR_BRANCH = "Executor";
        public const string PAGE_BRANCH = "Executor Pages";

        public override object InitializeLifetimeService() { return null; }

        private static ISessionFacade Session => ConnectionManager.getInstance().GuiSession;

        private static IProjectExplorerBranch Branch(string id) => PEManager.getInstance().GetBranchByID(id);

        private static IProjectExplorerNode PageNode(string pageID) => Branch(PAGE_BRANCH).SubNodes.FirstOrDefault(n => n.ID == pageID);

        /// <summary>Clicks the entry <paramref name="actionID"/> of the branch's menu (no node given) or of the node's.</summary>
        public bool Act(string actionID, string branchID, string nodeID = null)
        {
            return GuiDriver.RunOnGui(() =>
            {
                IProjectExplorerItem item = Branch(branchID);
                if (nodeID != null)
                    item = item.SubNodes.First(n => n.ID == nodeID);
                return item.MenuItems.First(m => m.ActionID == actionID).Invoke();
            });
        }

        /// <summary>The nodes of the branch as "ID=name".</summary>
        public string[] Nodes(string branchID)
        {
            return GuiDriver.RunOnGui(() => Branch(branchID).SubNodes.Select(n => n.ID + "=" + n.DisplayName).ToArray());
        }

        /// <summary>The executors the page's node lists, by executor ID.</summary>
        public string[] PageExecutors(string pageID)
        {
            return GuiDriver.RunOnGui(() => PageNode(pageID).SubNodes.Select(n => n.ID.Substring(pageID.Length + 1)).ToArray());
        }

        /// <summary>Drops executor nodes of the Executor branch onto the page's node.</summary>
        public void DropExecutorsOnPage(string pageID, params string[] executorIDs)
        {
            GuiDriver.RunOnGui(() =>
            {
                var nodes = executorIDs.Select(id => Branch(EXECUTOR_BRANCH).SubNodes.First(n => n.ID == id)).ToArray();
                IProjectExplorerNode page = PageNode(pageID);
                if (!page.CanDrop(nodes))
                    throw new InvalidOperationException("The page does not take the executors");
                page.DropNode(nodes);
                return true;
            });
        }

        public bool MoveOnPage(string pageID, string executorID, int pos)
        {
            return GuiDriver.RunOnGui(() => PageNode(pageID).SubNodes.First(n => n.ID == pageID + "#" + executorID).move(pos));
        }

        /// <summary>Whether the executor's node on the page may be deleted, and what its delete handler gives.</summary>
        public string RemoveFromPage(string pageID, string executorID)
        {
            return GuiDriver.RunOnGui(() =>
            {
                IProjectExplorerNode n = PageNode(pageID).SubNodes.First(c => c.ID == pageID + "#" + executorID);
                return (n.DeleteMode != EDeleteMode.None) + "/" + n.deleteItem();
            });
        }

        public string DeleteNode(string branchID, string nodeID)
        {
            return GuiDriver.RunOnGui(() =>
            {
                IProjectExplorerNode n = Branch(branchID).SubNodes.First(c => c.ID == nodeID);
                return (n.DeleteMode != EDeleteMode.None) + "/" + n.deleteItem();
            });
        }

        public void CopyPage(string pageID)
        {
            GuiDriver.RunOnGui(() => { PageNode(pageID).copy(); return true; });
        }

        /// <summary>Drops the cue list's node of the Cuelists branch onto the executor's node of the Executor branch.</summary>
        public void DropCueListOnExecutor(string sceneListID, string executorID)
        {
            GuiDriver.RunOnGui(() =>
            {
                IProjectExplorerNode list = Branch("Cuelists").SubNodes.First(n => n.ID == sceneListID);
                IProjectExplorerNode executor = Branch(EXECUTOR_BRANCH).SubNodes.First(n => n.ID == executorID);
                if (!executor.CanDrop(list))
                    throw new InvalidOperationException("The executor does not take the cue list");
                executor.DropNode(list);
                return true;
            });
        }

        /// <summary>The IDs of the nodes below the executor's node (its cue list).</summary>
        public string[] ExecutorSubNodes(string executorID)
        {
            return GuiDriver.RunOnGui(() => Branch(EXECUTOR_BRANCH).SubNodes.First(n => n.ID == executorID).SubNodes.Select(n => n.ID).ToArray());
        }

        /// <summary>Deletes the cue list's node below the executor's node (takes the cue list off the executor).</summary>
        public bool RemoveCueListFromExecutor(string executorID)
        {
            return GuiDriver.RunOnGui(() => Branch(EXECUTOR_BRANCH).SubNodes.First(n => n.ID == executorID).SubNodes.Single().deleteItem());
        }

        /// <summary>Renames the node (as the explorer's label edit does).</summary>
        public void Rename(string branchID, string nodeID, string name)
        {
            GuiDriver.RunOnGui(() => { Branch(branchID).SubNodes.First(n => n.ID == nodeID).DisplayName = name; return true; });
        }

        /// <summary>Sets a property of the node's properties element, as the property grid does (typed text through the parameter type's converter); false if refused.</summary>
        public bool SetProperty(string branchID, string nodeID, string parameter, object value)
        {
            return GuiDriver.RunOnGui(() =>
            {
                var element = Branch(branchID).SubNodes.First(n => n.ID == nodeID).PropertiesElement;
                var p = element.ConfigParameters.First(c => c.Name == parameter);
                if (value is string text && p.ParameterType != typeof(string))
                    value = System.ComponentModel.TypeDescriptor.GetConverter(p.ParameterType).ConvertFromInvariantString(text);
                if (!element.testConfigParameter(p, value))
                    return false;
                element.setConfigParameter(p, value);
                return true;
            });
        }

        #region Kernel side (what the kernel keeps, read from its objects)

        private static org.symefen.lumos.Kernel.Executor.IGUIExecutor KernelExecutor(string id)
        {
            var all = (System.Collections.IEnumerable)Session.getLookupCommand("/ExecutorManager/Executors").execute();
            return all.OfType<org.symefen.lumos.Kernel.Executor.IGUIExecutor>().First(e => e.ID == id);
        }

        private static org.symefen.lumos.Kernel.Executor.IGUIExecutorPage KernelPage(string id)
        {
            var all = (System.Collections.IEnumerable)Session.getLookupCommand("/ExecutorManager/ExecutorPages").execute();
            return all.OfType<org.symefen.lumos.Kernel.Executor.IGUIExecutorPage>().First(e => e.ID == id);
        }

        public double KernelFader(string executorID) => KernelExecutor(executorID).FaderValue;
        public string KernelExecutorName(string executorID) => KernelExecutor(executorID).Name;
        public string KernelSceneList(string executorID) => KernelExecutor(executorID).SceneListID;
        public int KernelSceneCount(string executorID) => KernelExecutor(executorID).SceneCount;
        public string KernelButtons(string executorID)
        {
            var e = KernelExecutor(executorID);
            return string.Join(",", new[] { e.FlashActive, e.SwopActive, e.StompActive, e.Button1Active, e.Button2Active, e.Button3Active, e.Button4Active }.Select(b => b ? "1" : "0"));
        }
        public int KernelColumns(string pageID) => KernelPage(pageID).ColumnCount;
        public int PageOrder(string pageID) => GuiDriver.RunOnGui(() => Session.GetExecutorPageByID(pageID).UIOrderIndex);
        public string KernelPageName(string pageID) => KernelPage(pageID).Name;
        public string SelectedPage => GuiDriver.RunOnGui(() => Session.SelectedExecutorPage?.ID);

        public double KernelGroupMaster(string groupID) => (double)Session.getCommandInstance("Kernel", "getGroupMasterValue").execute(groupID);

        public double KernelGrandMaster => (double)Session.getCommandInstance("Kernel", "getGrandMaster").execute();

        /// <summary>The cue list the GUI's Cuelists branch shows: a new one through its menu entry, by ID.</summary>
        public string CreateCueList()
        {
            string[] before = Nodes("Cuelists");
            Act("ActCreateScenelist", "Cuelists");
            for (int i = 0; i < 300; i++)
            {
                string id = Nodes("Cuelists").Except(before).Select(n => n.Split('=')[0]).FirstOrDefault();
                if (id != null)
                    return id;
                System.Threading.Thread.Sleep(100);
            }
            return null;
        }

        /// <summary>Stores the programmer as a new cue at the end of the cue list (as its window's store does).</summary>
        public void AddCue(string sceneListID)
        {
            GuiDriver.RunOnGui(() => { Session.GetSceneListByID(sceneListID).addProgrammerScene(null); return true; });
        }

        public int CueListIndex(string sceneListID) => GuiDriver.RunOnGui(() => Session.GetSceneListByID(sceneListID).Index);

        #endregion

        #region Windows

        private static T Field<T>(object o, string name) => (T)o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);

        private static IEnumerable<Control> All(Control c) => c.Controls.Cast<Control>().SelectMany(x => new[] { x }.Concat(All(x)));

        private static T Window<T>() => WindowManager.getInstance().GuiWindows.OfType<T>().First();

        /// <summary>Opens the window from the main menu (Windows -> ...).</summary>
        public bool Open(string windowTypeName)
        {
            return GuiDriver.RunOnGui(() => GuiActionManager.getInstance().InvokeAliasClick("ActShowWindow/" + windowTypeName, MainForm.MAIN_MENU_CONTAINER_ID));
        }

        /// <summary>Presses (and with <paramref name="release"/> releases) a held button with the left mouse button.</summary>
        private static void Press(MasterButton b, bool release)
        {
            var args = new MouseEventArgs(MouseButtons.Left, 1, 1, 1, 0);
            typeof(Control).GetMethod("OnMouseDown", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(b, new object[] { args });
            if (release)
                typeof(Control).GetMethod("OnMouseUp", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(b, new object[] { args });
        }

        private static ExecutorView ExecutorWindow => Window<ExecutorView>();

        /// <summary>Whether the Executor window shows; with <paramref name="hide"/> it is hidden first.</summary>
        public bool ExecutorWindowShown(bool hide)
        {
            return GuiDriver.RunOnGui(() =>
            {
                if (hide)
                    ExecutorWindow.Hide();
                return ExecutorWindow.Visible;
            });
        }

        /// <summary>The page list of the Executor window.</summary>
        public string[] WindowPages => GuiDriver.RunOnGui(() => Field<ListBox>(ExecutorWindow, "lstPages").Items.Cast<ListBoxItem>().Select(i => i.ID).ToArray());

        public void SelectWindowPage(int index)
        {
            GuiDriver.RunOnGui(() => { Field<ListBox>(ExecutorWindow, "lstPages").SelectedIndex = index; return true; });
        }

        /// <summary>Clicks "next" (or "previous") under the page list.</summary>
        public void NextPage(bool next)
        {
            GuiDriver.RunOnGui(() => { Field<Button>(ExecutorWindow, next ? "cmdDown" : "cmdUp").PerformClick(); return true; });
        }

        private static Executor Strip(int index) => All(ExecutorWindow).OfType<Executor>().Where(e => e.ExecutorFacade != null).ElementAt(index);

        /// <summary>The executor strips shown, as their name labels read.</summary>
        public string[] Strips => GuiDriver.RunOnGui(() => All(ExecutorWindow).OfType<Executor>().Where(e => e.Parent != null && e.Enabled)
            .Select(e => e.Controls.OfType<Label>().First().Text).ToArray());

        public void MoveStripFader(int strip, int value)
        {
            GuiDriver.RunOnGui(() => { All(Strip(strip)).OfType<TrackBar>().First().Value = value; return true; });
        }

        public int StripFader(int strip) => GuiDriver.RunOnGui(() => All(Strip(strip)).OfType<TrackBar>().First().Value);

        /// <summary>Presses a strip's held button (Flash, Swop, Stomp, 1-4); released with <paramref name="release"/>.</summary>
        public void PressStripButton(int strip, string text, bool release)
        {
            GuiDriver.RunOnGui(() => { Press(All(Strip(strip)).OfType<MasterButton>().First(b => b.Text == text), release); return true; });
        }

        /// <summary>Clicks a strip's command button (Go, Back, Pause, Stop).</summary>
        public void ClickStripButton(int strip, string text)
        {
            GuiDriver.RunOnGui(() => { All(Strip(strip)).OfType<Button>().First(b => !(b is MasterButton) && b.Text == text).PerformClick(); return true; });
        }

        /// <summary>Store to executor as the main tool strip does it: "Add to Executor" chosen, then the store button clicked.</summary>
        public bool StoreToExecutorMode()
        {
            return GuiDriver.RunOnGui(() =>
                GuiActionManager.getInstance().InvokeAliasClick("ActAddToExecutor", MainForm.MAIN_STRIP_CONTROL_CONTAINER_ID)
                && GuiActionManager.getInstance().InvokeAliasClick("ActAddCue", MainForm.MAIN_STRIP_CONTROL_CONTAINER_ID)
                && WindowManager.getInstance().StoreActive);
        }

        /// <summary>Clicks the strip's name (not waited for: the programmer filter comes up).</summary>
        public void ClickStripName(int strip)
        {
            GuiDriver.Current.Main.BeginInvoke(new Action(() =>
                typeof(Control).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(Strip(strip).Controls.OfType<Label>().First(), new object[] { EventArgs.Empty })));
        }

        private static MasterControl MasterStrip(string id) => All(Window<Lumos.GUI.Windows.Master.Master>()).OfType<MasterControl>().First(m => m.ID == id);

        /// <summary>The master strips of the Master window as "ID=value text".</summary>
        public string[] Masters => GuiDriver.RunOnGui(() => All(Window<Lumos.GUI.Windows.Master.Master>()).OfType<MasterControl>().Select(m => m.ID + "=" + m.Value.Text).ToArray());

        public void MoveMasterFader(string id, int value)
        {
            GuiDriver.RunOnGui(() => { MasterStrip(id).FaderValue = value; return true; });
        }

        public int MasterFader(string id) => GuiDriver.RunOnGui(() => MasterStrip(id).FaderValue);

        public void PressMasterButton(string id, string name, bool release)
        {
            GuiDriver.RunOnGui(() =>
            {
                MasterControl m = MasterStrip(id);
                Press(new[] { m.Button1, m.Button2, m.Button3, m.Button4 }.First(b => b.Name == name), release);
                return true;
            });
        }

        private static BeatForm Beat => Window<BeatForm>();

        /// <summary>Types the text into the BPM box of the Manual Beat window and presses Enter.</summary>
        public string TypeBpm(string text)
        {
            return GuiDriver.RunOnGui(() =>
            {
                TextBox box = Field<TextBox>(Beat, "tbBpm");
                box.Text = text;
                typeof(Control).GetMethod("OnKeyUp", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(box, new object[] { new KeyEventArgs(Keys.Return) });
                return box.Text;
            });
        }

        public void EnableBeat(bool enabled)
        {
            GuiDriver.RunOnGui(() => { Field<CheckBox>(Beat, "checkBoxEnabled").Checked = enabled; return true; });
        }

        /// <summary>Whether the beat lamp of the Manual Beat window lit (red) within <paramref name="ms"/>.</summary>
        public bool BeatLit(int ms)
        {
            Panel lamp = GuiDriver.RunOnGui(() => Field<Panel>(Beat, "panel1"));
            DateTime end = DateTime.UtcNow.AddMilliseconds(ms);
            while (DateTime.UtcNow < end)
            {
                if (lamp.BackColor == System.Drawing.Color.Red)
                    return true;
                System.Threading.Thread.Sleep(10);
            }
            return false;
        }

        /// <summary>Whether a dialog (a modal form: a wait screen, a question) is open.</summary>
        public bool DialogOpen => GuiDriver.RunOnGui(() => Application.OpenForms.Cast<Form>().Any(f => f.Visible && f.Modal));

        #endregion
    }
}
