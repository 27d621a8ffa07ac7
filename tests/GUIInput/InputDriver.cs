using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Lumos.GUI;
using Lumos.GUI.Facade.Input;
using Lumos.GUI.Input.v2;
using Lumos.GUI.MIDI;
using Lumos.GUI.Windows;
using Lumos.GUI.Windows.InputLayer.v2;
using Lumos.Tests.GUIProject;
using LumosLIB.Kernel;
using LumosLIB.XNA;
using org.symefen.lumos.Kernel.Input.v2;
using org.symefen.lumos.XNAViews.InputView;

namespace Lumos.Tests.GUIInput
{
    /// <summary>Does the Input Assignment jobs in the GUI's domain through the window's own handlers and reads back its tabs and rows.</summary>
    public sealed class InputDriver : MarshalByRefObject
    {
        public override object InitializeLifetimeService() { return null; }

        private static GuiDriver Gui => GuiDriver.Current;

        private static InputLayerForm Form => WindowManager.getInstance().GuiWindows.OfType<InputLayerForm>().First();

        private static T Field<T>(string name) => (T)typeof(InputLayerForm).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Form);

        /// <summary>Calls a handler of the window (a menu item's click) on the GUI thread without waiting.</summary>
        private static void Post(string handler) => Gui.Main.BeginInvoke(new Action(() =>
            typeof(InputLayerForm).GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(Form, new object[] { null, EventArgs.Empty })));

        private static T Wait<T>(Func<T> f, Func<T, bool> done)
        {
            T t = f();
            for (int i = 0; i < 300 && !done(t); i++)
            {
                Thread.Sleep(100);
                t = f();
            }
            return t;
        }

        public bool NewProject() => Gui.NewProject();

        /// <summary>Windows -> Input Assignment (ActShowWindow/&lt;id&gt;).</summary>
        public void Open()
        {
            Gui.Click("ActShowWindow/" + GuiDriver.RunOnGui(() => Form.WindowID));
            Gui.Idle();
        }

        /// <summary>The bank tabs' texts.</summary>
        public string[] Tabs() => GuiDriver.RunOnGui(() => Field<TabControl>("tcBanks").TabPages.Cast<TabPage>().Select(t => t.Text).ToArray());

        public void SelectTab(int index) => GuiDriver.RunOnGui(() => Field<TabControl>("tcBanks").SelectedIndex = index);

        /// <summary>The connection rows the table shows for the selected bank.</summary>
        public int Rows() => GuiDriver.RunOnGui(() => Field<DataGridView>("ldgvEditor").Rows.Count);

        /// <summary>Runs the handler and waits until the GUI thread is idle; "Yes" answers a question that comes up.</summary>
        public void Do(string handler, bool answerYes = false)
        {
            Post(handler);
            if (answerYes)
                Gui.Answer("Yes", 5000);
            Gui.Idle();
        }

        public void SelectAllRows() => GuiDriver.RunOnGui(() =>
        {
            foreach (DataGridViewRow row in Field<DataGridView>("ldgvEditor").Rows)
                row.Selected = true;
            return true;
        });

        public string Forms() => GuiDriver.RunOnGui(() => string.Join(",", Application.OpenForms.Cast<Form>().Where(f => f.Visible).Select(f => f.GetType().Name + ":" + f.Text)));

        public int WaitRows(int n) => Wait(Rows, r => r == n);

        public string[] WaitTabs(int n) => Wait(Tabs, t => t.Length == n);
    
        /// <summary>A sink as a softdesk control registers it: it keeps the values it is given.</summary>
        private sealed class TestSink : AbstractInputSink
        {
            public readonly List<object> Values = new List<object>();
            public TestSink(string id) : base(id, id, new ParameterCategory("Test")) { }
            public override EWellKnownInputType AutoGraphIOType => EWellKnownInputType.Any;
            public override object Min => null;
            public override object Max => null;
            public override bool UpdateValue(object newValue) { lock (Values) Values.Add(newValue); return true; }
        }

        private sealed class TestSource : AbstractInputSource
        {
            public TestSource(string id) : base(id, id, new ParameterCategory("Test")) { AutofireChangedEvent = true; }
            public override EWellKnownInputType AutoGraphIOType => EWellKnownInputType.Any;
            public override object Min => null;
            public override object Max => null;
        }

        private static readonly Dictionary<string, TestSink> sinks = new Dictionary<string, TestSink>();
        private static readonly Dictionary<string, TestSource> sources = new Dictionary<string, TestSource>();

        public void RegisterSink(string id) => GuiDriver.RunOnGui(() => InputManager.getInstance().RegisterSink(sinks[id] = new TestSink(id)));

        public void RegisterSource(string id) => GuiDriver.RunOnGui(() => InputManager.getInstance().RegisterSource(sources[id] = new TestSource(id)));

        public void SetSource(string id, object value) => GuiDriver.RunOnGui(() => sources[id].CurrentValue = value);

        public string[] WaitSinkValues(string id, int n) => Wait(() => { lock (sinks[id].Values) return sinks[id].Values.Select(Convert.ToString).ToArray(); }, v => v.Length >= n);

        /// <summary>Fills the trees again (as opening the window does) and waits until both elements are listed.</summary>
        public bool WaitListed(string sourceId, string sinkId)
        {
            for (int i = 0; i < 60; i++)
            {
                if (i % 10 == 0)
                {
                    Gui.Main.BeginInvoke(new Action(() => typeof(InputLayerForm).GetMethod("FillEverything", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(Form, null)));
                    Gui.Idle();
                }
                if (GuiDriver.RunOnGui(() => Node("treeViewInput", sourceId) != null && Node("treeViewOutput", sinkId) != null))
                    return true;
                Thread.Sleep(500);
            }
            return false;
        }

        private static TreeNode Node(string tree, string id) =>
            Field<TreeView>(tree).Nodes.Cast<TreeNode>().SelectMany(Flatten).FirstOrDefault(n => (n.Tag as IInputElement)?.ID == id);

        private static IEnumerable<TreeNode> Flatten(TreeNode n) => new[] { n }.Concat(n.Nodes.Cast<TreeNode>().SelectMany(Flatten));

        /// <summary>Drops the source's node of the input tree on the sink's node of the output tree.</summary>
        public void Drop(string sourceId, string sinkId)
        {
            GuiDriver.RunOnGui(() =>
            {
                TreeView output = Field<TreeView>("treeViewOutput");
                TreeNode target = Node("treeViewOutput", sinkId);
                target.EnsureVisible();
                Point p = output.PointToScreen(new Point(target.Bounds.X + 2, target.Bounds.Y + target.Bounds.Height / 2));
                var data = new DataObject(typeof(IInputSource).ToString(), Node("treeViewInput", sourceId).Tag);
                typeof(InputLayerForm).GetMethod("treeViewOutput_DragDrop", BindingFlags.NonPublic | BindingFlags.Instance)
                    .Invoke(Form, new object[] { output, new DragEventArgs(data, 0, p.X, p.Y, DragDropEffects.Link, DragDropEffects.Link) });
                return true;
            });
            Gui.Idle();
        }

        private static InputViewControl GraphView => Field<InputViewControl>("_graphControl");

        /// <summary>The nodes and edges the graph view shows ("nodes/edges"), or null when the table shows.</summary>
        public string GraphShown() => GuiDriver.RunOnGui(() =>
            Field<DataGridView>("ldgvEditor").Parent != null || GraphView.ConnectionSet == null ? null : GraphView.ConnectionSet.Nodes.Count + "/" + GraphView.ConnectionSet.Edges.Count);

        private static Edge removed;

        /// <summary>The view takes its edge away (as dragging its end off a port does) or puts it back: the view's EdgeDeleting/EdgeAdding.</summary>
        public void ViewEdge(bool add) => GuiDriver.RunOnGui(() =>
        {
            Edge edge = add ? removed : removed = GraphView.ConnectionSet.Edges.First();
            typeof(InputLayerForm).GetMethod(add ? "_graphControl_EdgeAdding" : "_graphControl_EdgeDeleting", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(Form, new object[] { GraphView, new EdgeEventArgs(edge) });
            return true;
        });

        private static Node ViewNode(string name) => GraphView.ConnectionSet.Nodes.First(n => n.Name == name);

        /// <summary>The view connects the first output port of the node <paramref name="from"/> to the first input port of <paramref name="to"/>, as dragging from port to port does.</summary>
        public void Connect(string from, string to) => GuiDriver.RunOnGui(() =>
        {
            var edge = new Edge((OutputPort)ViewNode(from).OutputHub.Ports.First(), (InputPort)ViewNode(to).InputHub.Ports.First(), GraphView.LineFactory);
            typeof(InputLayerForm).GetMethod("_graphControl_EdgeAdding", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(Form, new object[] { GraphView, new EdgeEventArgs(edge) });
            return true;
        });

        /// <summary>Clicks the node type <paramref name="type"/> in the Add menu of the graph's context menu (once the window has listed the kernel's types).</summary>
        public void AddNode(string type)
        {
            ToolStripItem item = Wait(() => GuiDriver.RunOnGui(() => Field<ToolStripMenuItem>("addNodeTsmi").DropDownItems.Cast<ToolStripItem>().FirstOrDefault(i => i.Text == type)), i => i != null);
            Gui.Main.BeginInvoke(new Action(item.PerformClick));
            Gui.Idle();
        }

        /// <summary>The names of the nodes the graph view shows, sorted.</summary>
        public string[] ViewNodes() => GuiDriver.RunOnGui(() => GraphView.ConnectionSet.Nodes.Select(n => n.Name).OrderBy(n => n).ToArray());

        /// <summary>Selects only the node <paramref name="name"/> in the graph view, as clicking it does.</summary>
        public void SelectNode(string name) => GuiDriver.RunOnGui(() =>
        {
            foreach (Node n in GraphView.ConnectionSet.Nodes)
                n.Selected = n.Name == name;
            return true;
        });

        /// <summary>Moves every node of the view to the same place, as dragging them does.</summary>
        public void StackNodes() => GuiDriver.RunOnGui(() =>
        {
            foreach (Node n in GraphView.ConnectionSet.Nodes)
                n.Position = new Microsoft.Xna.Framework.Vector2(10, 10);
            return true;
        });

        /// <summary>The places of the nodes in the view (x,y), and whether the graph keeps each node's place.</summary>
        public string[] NodePlaces() => GuiDriver.RunOnGui(() =>
        {
            var graph = (IGraphFacade)GraphView.ConnectionSet.Tag;
            return GraphView.ConnectionSet.Nodes.Select(n => n.Position.X + "," + n.Position.Y + (Equals(graph.getPositionForNode((GraphNodeID)n.ID), n.Position.ToPoint()) ? "" : " not kept")).ToArray();
        });

        /// <summary>Selects the node, clicks Properties in the graph's context menu and sets the name in the dialog, then OK.</summary>
        public void RenameNode(string node, string name)
        {
            SelectNode(node);
            Post("nodePropertiesTsmi_Click");
            // the dialog fills its grid (name and position) once it is shown
            var dialog = Wait(() => GuiDriver.RunOnGui(() => Application.OpenForms.OfType<ItemConfig>().FirstOrDefault(f => f.Visible && f.Cursor != Cursors.WaitCursor
                && ((System.Collections.IList)typeof(ItemConfig).GetField("_wrappers", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(f)).Count == 2)), f => f != null);
            GuiDriver.RunOnGui(() =>
            {
                foreach (object w in (System.Collections.IList)typeof(ItemConfig).GetField("_wrappers", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(dialog))
                    if (((GenericParameter)w.GetType().GetProperty("Property").GetValue(w)).Name == GenericParameter.PARA_NAME)
                        w.GetType().GetProperty("Value").SetValue(w, name);
                Gui.Main.BeginInvoke(new Action(((Button)typeof(ItemConfig).GetField("buttonOK", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(dialog)).PerformClick));
                return true;
            });
            Wait(() => GuiDriver.RunOnGui(() => dialog.Visible), v => !v);
            // the view takes the new name when the kernel tells that the node's parameter changed
            Wait(ViewNodes, v => v.Contains(name));
        }

        /// <summary>Clicks the menu item (a field of the window) on the GUI thread and waits until the GUI is idle.</summary>
        public void Click(string item)
        {
            ToolStripItem i = GuiDriver.RunOnGui(() => Field<ToolStripItem>(item));
            Gui.Main.BeginInvoke(new Action(i.PerformClick));
            Gui.Idle();
        }

        /// <summary>The texts of the menu items in the drop-down (a field of the window), separators left out.</summary>
        public string[] MenuTexts(string dropDown) => GuiDriver.RunOnGui(() => Field<ToolStripDropDownItem>(dropDown).DropDownItems.OfType<ToolStripMenuItem>().Select(i => i.Text).ToArray());

        /// <summary>Clicks the bank's entry in the Move menu of the connection sets.</summary>
        public void MoveToBank(string bank)
        {
            ToolStripItem i = GuiDriver.RunOnGui(() => Field<ToolStripMenuItem>("tsmiMoveConnectionset").DropDownItems.Cast<ToolStripItem>().First(c => c.Text == bank));
            Gui.Main.BeginInvoke(new Action(i.PerformClick));
            Gui.Idle();
        }

        public bool ColumnVisible(string column) => GuiDriver.RunOnGui(() => Field<DataGridViewColumn>(column).Visible);

        /// <summary>The texts of the cells of the table's row.</summary>
        public string[] RowCells(int row) => GuiDriver.RunOnGui(() => Field<DataGridView>("ldgvEditor").Rows[row].Cells.Cast<DataGridViewCell>().Select(c => Convert.ToString(c.Value)).ToArray());

        /// <summary>Types the text into the cell of the table's row, as editing the cell does.</summary>
        public void EditCell(int row, int column, string text)
        {
            GuiDriver.RunOnGui(() => Field<DataGridView>("ldgvEditor").Rows[row].Cells[column].Value = text);
            Gui.Idle();
        }

        /// <summary>Types the text into the filter box above the sources, once the window's refresh of the sources has run.</summary>
        public void FilterSources(string text)
        {
            // A refresh fills the tree from a pool thread and gives no sign of its end: one still running when the
            // filter is typed can fill the tree after the filter's own fill.
            Wait(() => GuiDriver.RunOnGui(() => Field<System.Threading.Tasks.Task>("_inputSourceRefreshTask") == null), done => done);
            Gui.Idle();
            Thread.Sleep(1000);
            GuiDriver.RunOnGui(() => Field<ToolStripTextBox>("tstbFilterInput").Text = text);
            Gui.Idle();
        }

        /// <summary>
        /// Types the filter and answers which of the sources the tree lists once it lists <paramref name="n"/> of them. The
        /// window's searches overlap (a fill begun before the filter can end after the filter's own): when the tree doesn't
        /// show the filtered list, a space is typed after the words, as a user would, and the filter runs again.
        /// </summary>
        public string[] FilterSources(string text, int n, params string[] ids)
        {
            FilterSources(text);
            string[] listed = null;
            for (int i = 0; i < 300 && (listed = GuiDriver.RunOnGui(() => ids.Where(id => Node("treeViewInput", id) != null).ToArray())).Length != n; i++)
            {
                Thread.Sleep(100);
                if (i % 50 == 49)
                    GuiDriver.RunOnGui(() => Field<ToolStripTextBox>("tstbFilterInput").Text = i % 100 == 49 ? text + " " : text);
            }
            return listed;
        }

        /// <summary>Which of the sources the input tree lists, once it lists them.</summary>
        public string[] WaitSourcesListed(int n, params string[] ids) =>
            Wait(() => GuiDriver.RunOnGui(() => ids.Where(id => Node("treeViewInput", id) != null).ToArray()), l => l.Length == n);

        /// <summary>Checks or unchecks the menu item (a field of the window), as clicking it does.</summary>
        public void Check(string item, bool check)
        {
            GuiDriver.RunOnGui(() => Field<ToolStripMenuItem>(item).Checked = check);
            Gui.Idle();
        }

        /// <summary>Checks or unchecks Enable of the connection-set menu and waits until the GUI is told of the first selected
        /// set's change: the rows write back what they are told, so a later change must not come before it.</summary>
        public void CheckConnectionSetsActive(bool active)
        {
            IGraphFacade graph = GuiDriver.RunOnGui(() =>
            {
                DataGridViewRow row = Field<DataGridView>("ldgvEditor").SelectedRows[0];
                return (IGraphFacade)row.GetType().GetProperty("Graph").GetValue(row);
            });
            var told = new ManualResetEventSlim();
            EventHandler handler = (s, e) => told.Set();
            graph.ActiveChanged += handler;
            Check("tsmiEnableDisableConnectionset", active);
            told.Wait(10000);
            graph.ActiveChanged -= handler;
        }

        /// <summary>Clicks Rename of the bank menu and enters the name in the dialog, then OK.</summary>
        public void RenameBank(string name)
        {
            Post("tsmiRenameBank_Click");
            var dialog = Wait(() => GuiDriver.RunOnGui(() => Application.OpenForms.OfType<TextInputForm>().FirstOrDefault(f => f.Visible)), f => f != null);
            GuiDriver.RunOnGui(() =>
            {
                dialog.InputText = name;
                Gui.Main.BeginInvoke(new Action(((Button)dialog.AcceptButton).PerformClick));
                return true;
            });
            Wait(() => GuiDriver.RunOnGui(() => dialog.Visible), v => !v);
            Gui.Idle();
        }

        /// <summary>Drags the bank's tab to another place among the tabs.</summary>
        public void MoveTab(int from, int to)
        {
            GuiDriver.RunOnGui(() =>
            {
                TabControl tabs = Field<TabControl>("tcBanks");
                TabPage page = tabs.TabPages[from];
                tabs.TabPages.RemoveAt(from);
                tabs.TabPages.Insert(to, page);
                typeof(InputLayerForm).GetMethod("tcBanks_TabsReorder", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(Form, new object[] { tabs, EventArgs.Empty });
                return true;
            });
            Gui.Idle();
        }

        /// <summary>Moves the node of the graph view to the place, as dragging it does.</summary>
        public void MoveNode(string name, float x, float y) => GuiDriver.RunOnGui(() => ViewNode(name).Position = new Microsoft.Xna.Framework.Vector2(x, y));

        /// <summary>The names of the nodes that lie whole inside the graph view as its camera shows them, sorted.</summary>
        public string[] NodesInView() => GuiDriver.RunOnGui(() =>
        {
            var m = GraphView.Camera.TransformMatrix;
            return GraphView.ConnectionSet.Nodes.Where(n =>
            {
                var a = Microsoft.Xna.Framework.Vector2.Transform(new Microsoft.Xna.Framework.Vector2(n.BoundingRectangle.Left, n.BoundingRectangle.Top), m);
                var b = Microsoft.Xna.Framework.Vector2.Transform(new Microsoft.Xna.Framework.Vector2(n.BoundingRectangle.Right, n.BoundingRectangle.Bottom), m);
                return a.X >= -1 && a.Y >= -1 && b.X <= GraphView.Width + 1 && b.Y <= GraphView.Height + 1;
            }).Select(n => n.Name).OrderBy(n => n).ToArray();
        });

        /// <summary>The values the ports of the graph view show, once each shows <paramref name="value"/>.</summary>
        public string[] WaitPortValues(string value) =>
            Wait(() => GuiDriver.RunOnGui(() => GraphView.ConnectionSet.Ports.Select(p => p.PreviewValue).ToArray()), v => v.All(p => p == value));

        /// <summary>Adds a MIDI rule set (the first commit has no window that makes one).</summary>
        public void AddRuleSet(string name) => MIDIManager.getInstance().MidiInfo.RuleSets.Add(new RuleSet(name));

        public string[] WaitRuleSets(int n) => Wait(() => MIDIManager.getInstance().MidiInfo.RuleSets.Select(c => c.Name).ToArray(), r => r.Length == n);

        private static Lumos.GUI.Windows.MidiConsole.MidiConsole Console => WindowManager.getInstance().GuiWindows.OfType<Lumos.GUI.Windows.MidiConsole.MidiConsole>().First();

        private static string[] ListItems(string list) => GuiDriver.RunOnGui(() =>
            ((ListBox)typeof(Lumos.GUI.Windows.MidiConsole.MidiConsole).GetField(list, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Console)).Items.Cast<object>().Select(Convert.ToString).ToArray());

        /// <summary>Windows -> MIDI Console; the ports it lists.</summary>
        public string[] OpenMidiConsole()
        {
            Gui.Click("ActShowWindow/" + GuiDriver.RunOnGui(() => Console.WindowID));
            Gui.Idle();
            return ListItems("lbPorts");
        }

        public string[] WaitMidiMessages(int n) => Wait(() => ListItems("lbMessages"), m => m.Length >= n);

        /// <summary>
        /// Presses and releases the key in the main window: its key-down and key-up messages are posted into the
        /// program's message loop, as the window system delivers them (under Mono's X11 driver without a window
        /// manager, SendKeys reaches no window).
        /// </summary>
        public void PressKey(Keys key)
        {
            MethodInfo post = typeof(Form).Assembly.GetType("System.Windows.Forms.XplatUI").GetMethod("PostMessage",
                BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Static, null,
                new[] { typeof(IntPtr), typeof(Form).Assembly.GetType("System.Windows.Forms.Msg"), typeof(IntPtr), typeof(IntPtr) }, null);
            GuiDriver.RunOnGui(() =>
            {
                foreach (int msg in new[] { 0x100, 0x101 })
                    post.Invoke(null, new object[] { Gui.Main.Handle, msg, (IntPtr)(int)key, IntPtr.Zero });
                return true;
            });
            Gui.Idle();
        }
    }
}
