using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Lumos.GUI;
using Lumos.GUI.BaseWindow;
using Lumos.GUI.Themes;
using Lumos.GUI.Windows;
using Lumos.GUI.Actions;
using Lumos.GUI.Windows.LiveView;
using Lumos.GUI.Windows.Monitoring;
using Lumos.GUI.Windows.Plugin;
using Lumos.GUI.GuiActions;
using Lumos.GUI.Windows.Settings;
using Lumos.Tests.GUIProject;
using LumosLIB.GUI.Windows.ProjectExplorer;
using RenviTix;
using VisualHint.SmartPropertyGrid;
using WeifenLuo.WinFormsUI.Docking;
using PropertyGrid = VisualHint.SmartPropertyGrid.PropertyGrid;

namespace Lumos.Tests.GUISettings
{
    /// <summary>
    /// Does the settings, theme, layout, window, plug-in and monitoring jobs in the GUI's domain the way the
    /// menus do them (GuiDriver.Click), and reads back what the windows show.
    /// </summary>
    public sealed class SettingsDriver : MarshalByRefObject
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

        internal static T OpenForm<T>() where T : Form
        {
            return WaitFor(() => GuiDriver.RunOnGui(() => Application.OpenForms.OfType<T>().LastOrDefault(f => f.Visible)));
        }

        internal static object Call(object target, string method, params object[] args)
        {
            return target.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).Invoke(target, args);
        }

        internal static object Field(object target, string name)
        {
            return target.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).GetValue(target);
        }

        /// <summary>Runs <paramref name="a"/> on the GUI thread without waiting (a modal dialog may come up).</summary>
        internal static void Post(Action a)
        {
            Gui.Main.BeginInvoke(a);
        }

        /// <summary>File -> New Project; a loaded project is closed without saving.</summary>
        public void NewProject()
        {
            Gui.NewProject();
        }

        /// <summary>File -> Save Project As, into <paramref name="zip"/>.</summary>
        public void SaveProjectAs(string zip)
        {
            Gui.SaveProjectAs(zip);
        }

        #region Themes and the dock panel
        /// <summary>The selected theme's name and the theme type of the main form's DockPanel.</summary>
        public string Theme()
        {
            return GuiDriver.RunOnGui(() => ThemeManager.getInstance().SelectedTheme.Name + "|" + Gui.Main.DockPanel.Theme.GetType().Name);
        }

        /// <summary>The windows in the main form's DockPanel as "type:dock state", ordered.</summary>
        public string[] DockedWindows()
        {
            return GuiDriver.RunOnGui(() => Gui.Main.DockPanel.Contents.Cast<DockContent>().Where(c => c.DockState != DockState.Hidden && c.DockState != DockState.Unknown)
                .Select(c => c.GetType().Name + ":" + c.DockState).OrderBy(x => x).ToArray());
        }
        #endregion

        #region Tool windows and layouts
        private static BaseWindow Window(string type)
        {
            return WindowManager.getInstance().GuiWindows.First(w => w.GetType().Name == type);
        }

        /// <summary>Clicks the window's menu entry (ActShowWindow/&lt;id&gt;); its dock state afterwards.</summary>
        public string ShowWindow(string type)
        {
            string id = GuiDriver.RunOnGui(() => Window(type).WindowID);
            Gui.Click("ActShowWindow/" + id);
            Gui.Idle();
            return GuiDriver.RunOnGui(() => Window(type).DockState.ToString());
        }

        /// <summary>Closes the window as the close button of its pane does.</summary>
        public string CloseWindow(string type)
        {
            return GuiDriver.RunOnGui(() =>
            {
                BaseWindow w = Window(type);
                w.Activate();
                w.Pane.CloseActiveContent();
                return w.DockState.ToString();
            });
        }

        /// <summary>Settings -> Layout -> Save Current Layout, named <paramref name="name"/> in the text input dialog.</summary>
        public void SaveLayout(string name)
        {
            Gui.Click("ActSaveLayout");
            TextInputForm input = OpenForm<TextInputForm>();
            Post(() =>
            {
                input.InputText = name;
                All(input).OfType<Button>().First(b => b.DialogResult == DialogResult.OK).PerformClick();
            });
            // The dialog's modal loop answers Idle before the layout is added after it.
            WaitFor(() => Layouts().Contains(name) ? "" : null, 5000);
        }

        /// <summary>The layouts the project explorer lists under its layout branch.</summary>
        public string[] Layouts()
        {
            return GuiDriver.RunOnGui(() => ((IProjectExplorerItem)Field(WindowManager.getInstance(), "layoutBranch")).SubNodes.Select(n => n.DisplayName).ToArray());
        }

        /// <summary>Gives the saved layout a stream that is no layout, as a damaged project file does.</summary>
        public void BreakLayout(string name)
        {
            GuiDriver.RunOnGui(() =>
            {
                object node = ((IProjectExplorerItem)Field(WindowManager.getInstance(), "layoutBranch")).SubNodes.First(n => n.DisplayName == name);
                object layout = node.GetType().GetProperty("Layout").GetValue(node);
                layout.GetType().GetProperty("LayoutStream").SetValue(layout, System.Text.Encoding.UTF8.GetBytes("no layout"));
                return true;
            });
        }

        public void Click(string action)
        {
            Gui.Click(action);
            Gui.Idle();
            Gui.Idle();
        }
        #endregion

        #region Plug-ins, monitoring
        /// <summary>Opens the window's menu entry without waiting (a modal window blocks the GUI thread's click).</summary>
        private T OpenWindow<T>() where T : BaseWindow
        {
            string id = GuiDriver.RunOnGui(() => Window(typeof(T).Name).WindowID);
            Gui.Click("ActShowWindow/" + id);
            return WaitFor(() => GuiDriver.RunOnGui(() => WindowManager.getInstance().GuiWindows.OfType<T>().FirstOrDefault(w => w.Visible)));
        }

        /// <summary>Settings -> Plugin Management: its rows as "group/name=checked".</summary>
        public string[] Plugins()
        {
            PluginManagerForm form = OpenWindow<PluginManagerForm>();
            return GuiDriver.RunOnGui(() => ((ListView)Field(form, "listViewPlugins")).Items.Cast<ListViewItem>()
                .Select(i => i.Group.Header + "/" + i.Text + "=" + i.Checked).ToArray());
        }

        /// <summary>Ticks or unticks the plug-in's box in the plug-in management window.</summary>
        public void CheckPlugin(string name, bool check)
        {
            PluginManagerForm form = OpenWindow<PluginManagerForm>();
            GuiDriver.RunOnGui(() => ((ListView)Field(form, "listViewPlugins")).Items.Cast<ListViewItem>().First(i => i.Text == name).Checked = check);
        }

        /// <summary>Settings -> Monitoring: the usage graphs it draws (its check boxes) once its timer has run.</summary>
        public string[] MonitoringGraphs()
        {
            MonitoringForm form = OpenWindow<MonitoringForm>();
            return WaitFor(() => GuiDriver.RunOnGui(() =>
            {
                var boxes = All(form).OfType<CheckBox>().Where(b => b.Checked).Select(b => b.Text).ToArray();
                return boxes.Length > 0 ? boxes : null;
            }));
        }
        #endregion

        #region Project explorer
        private static ProjectExplorerView Explorer => All(Gui.Main).OfType<ProjectExplorerView>().First();
        private static MWTreeView Tree => (MWTreeView)Field(Explorer, "projectTree");

        /// <summary>Texts of the explorer's tree nodes below the branch <paramref name="branch"/>.</summary>
        public string[] Branch(string branch)
        {
            Gui.Idle();
            return GuiDriver.RunOnGui(() => Tree.Nodes.Cast<TreeNode>().First(n => n.Text == branch).Nodes.Cast<TreeNode>().Select(n => n.Text).ToArray());
        }

        /// <summary>Selects the node <paramref name="path"/> ("branch" or "branch/node") in the explorer's tree as a click does.</summary>
        public void Select(string path)
        {
            GuiDriver.RunOnGui(() =>
            {
                TreeNode node = null;
                TreeNodeCollection nodes = Tree.Nodes;
                foreach (string part in path.Split('/'))
                    nodes = (node = nodes.Cast<TreeNode>().First(n => n.Text == part)).Nodes;
                Tree.Focus();
                Tree.ClearSelNodes();
                Tree.SelectNode(node, true);
                return true;
            });
            Thread.Sleep(300); // the explorer's selection timer refreshes its tool strip
            Gui.Idle();
        }

        private static ListView List => (ListView)Field(Explorer, "listView");

        /// <summary>Items of the explorer's list (what the selected tree node holds).</summary>
        public string[] ListItems()
        {
            Thread.Sleep(300);
            Gui.Idle();
            return GuiDriver.RunOnGui(() => List.Items.Cast<ListViewItem>().Select(i => i.Text).ToArray());
        }

        /// <summary>Selects the explorer's list item as a click does and gives the list the focus.</summary>
        public void SelectItem(string text)
        {
            GuiDriver.RunOnGui(() =>
            {
                List.Focus();
                foreach (ListViewItem i in List.Items)
                    i.Selected = i.Text == text;
                return true;
            });
            Thread.Sleep(300);
            Gui.Idle();
        }

        /// <summary>Clicks the entry of the explorer list's context menu; the GUI thread is not waited for (a question may come up).</summary>
        public void Act(string actionID)
        {
            Post(() => GuiActionManager.getInstance().InvokeAliasClick(actionID, ProjectExplorerView.PE_LISTVIEW_CONTEXT_CONTAINER_ID));
        }

        /// <summary>Ends the label edit of the list's selected item with the typed <paramref name="label"/>, as the list does.</summary>
        public bool EndListRename(string label)
        {
            Gui.Idle();
            return GuiDriver.RunOnGui(() =>
            {
                ListViewItem item = List.SelectedItems.Cast<ListViewItem>().Single();
                Call(List, "OnAfterLabelEdit", new LabelEditEventArgs(item.Index, label));
                return true;
            });
        }

        public bool Answer(string button) { return Gui.Answer(button, 3000); }

        /// <summary>The actions the branch offers the explorer (its tool strip and context menu).</summary>
        public string[] BranchActions(string branch)
        {
            return GuiDriver.RunOnGui(() => PEManager.getInstance().ExplorerBranches.First(b => b.DisplayName == branch).MenuItems.Select(m => m.ActionID).ToArray());
        }

        /// <summary>Whether the main menu holds the action (found by the way the menus click it).</summary>
        public bool InMainMenu(string actionID, bool idStartsWith = false)
        {
            return GuiDriver.RunOnGui(() => GuiActionManager.getInstance().InvokeAliasClick(actionID, MainForm.MAIN_MENU_CONTAINER_ID, idStartsWith ? ESearchMode.STARTS_WITH : ESearchMode.EXACT));
        }

        public string Crashes => Gui.Crashes;
        #endregion

        #region Desk lamp
        private static ToolStripSplitButton DeskLampButton()
        {
            return All(Gui.Main).OfType<ToolStrip>().SelectMany(t => t.Items.OfType<ToolStripSplitButton>())
                .FirstOrDefault(i => i.Visible && (i.Tag as ActionItemMetadata)?.ActionID == "ActDeskLamp");
        }

        /// <summary>Waits for the tool strip's desk lamp button (shown once the lamp is found).</summary>
        public bool WaitForDeskLamp()
        {
            return WaitFor(() => GuiDriver.RunOnGui(() => DeskLampButton() != null ? "" : null), 15000) != null;
        }

        /// <summary>Sets the button's brightness slider half way, then presses the button and releases it; the
        /// slider's value and the lamp's brightness while pressed and after the release.</summary>
        public int[] PressDeskLamp(string lampID)
        {
            var lamp = new DeskLamp.DeskLampInstance(false, lampID);
            return GuiDriver.RunOnGui(() =>
            {
                var slider = (TrackBar)((ToolStripControlHost)DeskLampButton().DropDownItems[0]).Control;
                int value = slider.Value = (slider.Minimum + slider.Maximum) / 2;
                GuiActionManager.getInstance().InvokeAliasMouseDown("ActDeskLamp", MainForm.MAIN_STRIP_CONTROL_CONTAINER_ID, EMouseButtons.Left);
                int pressed = lamp.Brightness;
                GuiActionManager.getInstance().InvokeAliasMouseUp("ActDeskLamp", MainForm.MAIN_STRIP_CONTROL_CONTAINER_ID, EMouseButtons.Left);
                return new[] { value, pressed, lamp.Brightness };
            });
        }

        /// <summary>Opens the button's drop-down and clicks the right end of the slider's track (button down and up posted to
        /// the slider as the window system delivers them); the slider's value and the lamp's brightness afterwards. The lamp is
        /// dark and the slider at its maximum before.</summary>
        public int[] ClickDeskLampSlider(string lampID)
        {
            var lamp = new DeskLamp.DeskLampInstance(false, lampID) { Brightness = 0 };
            MethodInfo post = typeof(Form).Assembly.GetType("System.Windows.Forms.XplatUI").GetMethod("PostMessage",
                BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Static, null,
                new[] { typeof(IntPtr), typeof(Form).Assembly.GetType("System.Windows.Forms.Msg"), typeof(IntPtr), typeof(IntPtr) }, null);
            TrackBar slider = GuiDriver.RunOnGui(() =>
            {
                DeskLampButton().ShowDropDown();
                var bar = (TrackBar)((ToolStripControlHost)DeskLampButton().DropDownItems[0]).Control;
                bar.Value = bar.Maximum;
                // drawn, the slider knows where its track and thumb are
                bar.Refresh();
                var point = (IntPtr)((bar.Height / 4 << 16) | (bar.Width - 2));
                post.Invoke(null, new object[] { bar.Handle, 0x201, (IntPtr)1, point });
                post.Invoke(null, new object[] { bar.Handle, 0x202, IntPtr.Zero, point });
                return bar;
            });
            Gui.Idle();
            return GuiDriver.RunOnGui(() => new[] { slider.Value, (int)lamp.Brightness });
        }
        #endregion

        #region Tool tips
        /// <summary>Rests the mouse on the main tool strip's item <paramref name="text"/>: the title of the tip that comes up
        /// (null if none); then moves the mouse off it: whether the tip is gone.</summary>
        public string[] HoverMainStripItem(string text)
        {
            ToolStripItem item = GuiDriver.RunOnGui(() => All(Gui.Main).OfType<ToolStrip>().SelectMany(t => t.Items.Cast<ToolStripItem>()).First(i => i.Visible && i.Text == text));
            Func<Form> tipWindow = () => GuiDriver.RunOnGui(() => Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Visible && f.GetType().Name == "TipWindow"));
            GuiDriver.RunOnGui(() => Call(item, "OnMouseHover", EventArgs.Empty));
            Form tip = WaitFor(tipWindow, 8000);
            string title = tip == null ? null : GuiDriver.RunOnGui(() => ((Skybound.VisualTips.VisualTip)Field(tip, "_tip")).Title);
            GuiDriver.RunOnGui(() => Call(item, "OnMouseLeave", EventArgs.Empty));
            return new[] { title, (tipWindow() == null).ToString() };
        }
        #endregion

        #region Settings window and property grid
        /// <summary>Settings -> Settings: the pages the window lists, as "group/page".</summary>
        public string[] OpenSettings()
        {
            Gui.Click("ActShowSettings");
            SettingsView view = OpenForm<SettingsView>();
            if (view == null)
                return null;
            return GuiDriver.RunOnGui(() => ((ListView)Field(view, "lstSettings")).Items.Cast<ListViewItem>().Select(i => i.Group.Header + "/" + i.Text).ToArray());
        }

        /// <summary>Double-clicks the page <paramref name="page"/> of group <paramref name="group"/>; the rows of its property dialog.</summary>
        public string[] OpenPage(string group, string page)
        {
            SettingsView view = OpenForm<SettingsView>();
            Post(() =>
            {
                ListView list = (ListView)Field(view, "lstSettings");
                list.SelectedItems.Clear();
                list.Items.Cast<ListViewItem>().First(i => i.Group.Header == group && i.Text == page).Selected = true;
                Call(view, "lstSettings_DoubleClick", list, EventArgs.Empty);
            });
            ItemConfig dialog = FilledItemConfig();
            return dialog == null ? null : GuiDriver.RunOnGui(() => Rows(Grid(dialog)).Select(r => r.Key).ToArray());
        }

        /// <summary>The open properties dialog once its grid is filled: it fills under the wait cursor, and a kernel
        /// call on the way lets other GUI work (a test's read) run in between.</summary>
        private static ItemConfig FilledItemConfig()
        {
            ItemConfig dialog = OpenForm<ItemConfig>();
            return dialog == null ? null : WaitFor(() => GuiDriver.RunOnGui(() => dialog.Cursor == Cursors.WaitCursor ? null : dialog));
        }

        private static PropertyGrid Grid(Control dialog)
        {
            return All(dialog).OfType<PropertyGrid>().First();
        }

        /// <summary>The rows the grid shows (depth-indented name=value) with their enumerators.</summary>
        private static List<KeyValuePair<string, PropertyEnumerator>> Rows(PropertyGrid grid)
        {
            grid.ExpandAllProperties(true);
            var rows = new List<KeyValuePair<string, PropertyEnumerator>>();
            Rectangle r;
            for (int y = 1; y < 5000; y = r.Bottom + 1)
            {
                PropertyEnumerator pe = grid.PropertyItemFromPoint(new Point(5, y), out r);
                if (pe.Property == null || r.Height <= 0)
                    break;
                rows.Add(new KeyValuePair<string, PropertyEnumerator>(new string(' ', pe.Depth) + pe.Property.DisplayName + (pe.Property.Value != null ? "=" + pe.Property.Value.DisplayString : ""), pe));
            }
            return rows;
        }

        /// <summary>Types <paramref name="value"/> into the row <paramref name="property"/> of the open property dialog (Enter),
        /// or picks it from the row's list, then presses OK.</summary>
        public void EditAndCommit(string property, string value, bool waitForClose = true)
        {
            ItemConfig dialog = FilledItemConfig();
            // The grid lists its rows once the dialog is laid out.
            WaitFor(() => GuiDriver.RunOnGui(() => Rows(Grid(dialog)).Any(r => r.Key.Trim().StartsWith(property + "=")) ? "" : null), 5000);
            GuiDriver.RunOnGui(() =>
            {
                PropertyGrid grid = Grid(dialog);
                PropertyEnumerator pe = Rows(grid).First(r => r.Key.Trim().StartsWith(property + "=")).Value;
                Rectangle cell = grid.GetItemRect(pe);
                Call(grid, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, cell.Right - 20, cell.Y + cell.Height / 2, 0));
                Control editor = grid.InPlaceControl;
                if (editor is PropInPlaceList)
                {
                    ((PropInPlaceList)editor).RealtimeChange = true;
                    ((PropInPlaceList)editor).SelectedIndex = ((PropInPlaceList)editor).Items.Cast<object>().Select(Convert.ToString).ToList().IndexOf(value);
                }
                else
                {
                    editor.Text = value;
                    typeof(Control).GetMethod("OnKeyDown", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(editor, new object[] { new KeyEventArgs(Keys.Enter) });
                }
                return true;
            });
            Post(() => All(dialog).OfType<Button>().First(b => b.DialogResult == DialogResult.OK).PerformClick());
            if (waitForClose)
                WaitFor(() => GuiDriver.RunOnGui(() => dialog.Visible ? null : ""));
        }

        /// <summary>The title of the message box that comes up; presses its button <paramref name="button"/>.</summary>
        public string AnswerMessage(string button)
        {
            Form box = WaitFor(() => GuiDriver.RunOnGui(() => Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Visible && f.Modal && f.GetType().Name == "MessageBoxForm")));
            string title = box == null ? null : GuiDriver.RunOnGui(() => box.Text);
            Gui.Answer(button, 3000);
            return title;
        }

        /// <summary>Input: a dimmer created in the kernel; its ID.</summary>
        public string CreateDimmer()
        {
            var session = Lumos.GUI.Connection.ConnectionManager.getInstance().GuiSession;
            var dimmer = ((IEnumerable<LumosLIB.Kernel.Devices.DeviceMetadata>)session.getLookupCommand("/DeviceManager/AvailableDevices").execute()).First(m => m.Model == "Dimmer");
            string id = (string)session.getCommandInstance("Kernel", "createDevice").execute(dimmer);
            WaitFor(() => Branch("Devices").Length > 0 ? "" : null);
            return id;
        }

        /// <summary>Opens the properties dialog of the explorer's node <paramref name="node"/> of branch <paramref name="branch"/>, as its Properties entry does.</summary>
        public void OpenProperties(string branch, string node)
        {
            Post(() => ProjectExplorerView.ShowProperties(new[] { PEManager.getInstance().ExplorerBranches.First(b => b.DisplayName == branch).SubNodes.First(n => n.DisplayName == node) }));
            WaitFor(() => OpenForm<ItemConfig>());
        }

        /// <summary>Clicks the "..." of the row <paramref name="property"/> of the open properties dialog (the row's UITypeEditor opens its dialog);
        /// the type of the dialog that comes up.</summary>
        public string OpenValueEditor(string property)
        {
            ItemConfig dialog = FilledItemConfig();
            WaitFor(() => GuiDriver.RunOnGui(() => Rows(Grid(dialog)).Any(r => r.Key.Trim().StartsWith(property)) ? "" : null), 5000);
            var editor = GuiDriver.RunOnGui(() =>
            {
                PropertyGrid grid = Grid(dialog);
                PropertyEnumerator pe = Rows(grid).First(r => r.Key.Trim().StartsWith(property)).Value;
                Rectangle cell = grid.GetItemRect(pe);
                Call(grid, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, cell.Right - 20, cell.Y + cell.Height / 2, 0));
                return (PropInPlaceUITypeEditor)grid.InPlaceControl;
            });
            Post(editor.RunEditor);
            Form opened = WaitFor(() => GuiDriver.RunOnGui(() => Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Visible && f.Modal && !(f is ItemConfig))));
            return opened == null ? null : opened.GetType().Name;
        }

        /// <summary>Picks the colour in the open device colour dialog and presses OK.</summary>
        public void PickDeviceColor(int argb)
        {
            var picker = OpenForm<Lumos.GUI.Controls.ColorPickDialog2.ColorPickDialog2>();
            Post(() =>
            {
                picker.SetSelectedDeviceColor(new org.symefen.lumos.Kernel.Devices.DeviceColor(Color.FromArgb(argb)));
                All(picker).OfType<Button>().First(b => b.DialogResult == DialogResult.OK).PerformClick();
            });
            WaitFor(() => GuiDriver.RunOnGui(() => picker.Visible ? null : ""));
        }

        /// <summary>Saves a blank picture <paramref name="name"/> of the kind <paramref name="type"/> through the GUI's resource manager,
        /// as the picture selector's Import does.</summary>
        public void SavePicture(org.symefen.lumos.Kernel.Resource.EResourceDataType type, string name)
        {
            using (var bmp = new Bitmap(8, 8))
            using (var ms = new System.IO.MemoryStream())
            {
                bmp.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
                Lumos.GUI.Resource.ResourceManager.getInstance().saveResource(type, name, ms.ToArray());
            }
        }

        /// <summary>Selects the picture <paramref name="id"/> in the open picture selector's list and presses OK.</summary>
        public void PickPicture(string id)
        {
            var selector = OpenForm<Lumos.GUI.Windows.Various.PictureSelector>();
            Post(() =>
            {
                All(selector).OfType<ListView>().First().Items.Cast<ListViewItem>().First(i => i.ImageKey == id).Selected = true;
                All(selector).OfType<Button>().First(b => b.DialogResult == DialogResult.OK).PerformClick();
            });
            WaitFor(() => GuiDriver.RunOnGui(() => selector.Visible ? null : ""));
        }

        /// <summary>The images the kernel keeps for its devices.</summary>
        public string[] KernelDeviceImages()
        {
            return Lumos.GUI.Connection.ConnectionManager.getInstance().GuiSession.DeviceManager.GUIDevices
                .Select(d => Convert.ToString(d.getParameter(org.symefen.lumos.Kernel.Devices.DeviceParameter.PARA_DEVICE_IMAGE))).ToArray();
        }

        /// <summary>The rows of the open properties dialog as "name=value shown".</summary>
        public string[] DialogRows()
        {
            ItemConfig dialog = FilledItemConfig();
            return GuiDriver.RunOnGui(() => Rows(Grid(dialog)).Select(r => r.Key.Trim()).ToArray());
        }

        /// <summary>Presses OK in the open properties dialog.</summary>
        public void CommitProperties()
        {
            ItemConfig dialog = FilledItemConfig();
            Post(() => All(dialog).OfType<Button>().First(b => b.DialogResult == DialogResult.OK).PerformClick());
            WaitFor(() => GuiDriver.RunOnGui(() => dialog.Visible ? null : ""));
        }

        /// <summary>The colour (ARGB) the kernel keeps for the device.</summary>
        public int KernelDeviceColor(string id)
        {
            var device = Lumos.GUI.Connection.ConnectionManager.getInstance().GuiSession.DeviceManager.GUIDevices.First(c => c.ID == id);
            return ((org.symefen.lumos.Kernel.Devices.DeviceColor)device.getParameter(org.symefen.lumos.Kernel.Devices.DeviceParameter.PARA_DEVICE_COLOR)).Color.ToArgb();
        }

        /// <summary>Windows -> Stage View -> the menu's new stage view entry (ActAddLiveView); the grid space of the view it adds.</summary>
        public double AddStageView()
        {
            var before = LiveViewManager.getInstance().LiveViews.ToList();
            Gui.Click("ActAddLiveView");
            Gui.Idle();
            return WaitFor(() => GuiDriver.RunOnGui(() => LiveViewManager.getInstance().LiveViews.FirstOrDefault(m => !before.Contains(m)))).GridSpace;
        }

        public void CloseSettings()
        {
            SettingsView view = OpenForm<SettingsView>();
            if (view != null)
                Post(view.Close);
            WaitFor(() => GuiDriver.RunOnGui(() => view == null || !view.Visible ? "" : null));
        }

        public string GuiSetting(string path)
        {
            return Lumos.GUI.Settings.SettingsManager.getInstance().getGuiSetting<string>(path, false);
        }
        #endregion
    }
}
