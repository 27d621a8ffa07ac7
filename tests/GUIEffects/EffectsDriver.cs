using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Lumos.GUI;
using Lumos.GUI.Connection;
using Lumos.GUI.Windows;
using Lumos.GUI.Windows.Attachable;
using Lumos.GUI.Windows.EffectOszillograph;
using Lumos.Tests.GUIProject;
using LumosLIB.GUI.Facade;
using LumosLIB.Kernel.Devices;
using org.symefen.lumos.Kernel.PropertyValue.Attachable;

namespace Lumos.Tests.GUIEffects
{
    /// <summary>
    /// Does the effect jobs in the GUI's domain through the handlers of the Effects and Filters window and the
    /// Effect Visualizer (their list, menu, drop and tool strip handlers), and reads back what they show.
    /// </summary>
    public sealed class EffectsDriver : MarshalByRefObject
    {
        public override object InitializeLifetimeService() { return null; }

        private static T OnGui<T>(Func<T> f) { return GuiDriver.RunOnGui(f); }

        private static object Field(object target, string name)
        {
            return target.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(target);
        }

        private static object Call(object target, string name, params object[] args)
        {
            return target.GetType().GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(target, args);
        }

        private static bool Wait(Func<bool> done)
        {
            for (int i = 0; i < 200; i++)
            {
                if (OnGui(done))
                    return true;
                Thread.Sleep(100);
            }
            return false;
        }

        private static T Window<T>() where T : Lumos.GUI.BaseWindow.BaseWindow
        {
            return WindowManager.getInstance().GuiWindows.OfType<T>().First();
        }

        /// <summary>Input: a dimmer patched in the kernel and selected by this GUI's programmer session.</summary>
        public string SelectDimmer()
        {
            var session = ConnectionManager.getInstance().GuiSession;
            var dimmer = ((IEnumerable<DeviceMetadata>)session.getLookupCommand("/DeviceManager/AvailableDevices").execute()).First(m => m.Model == "Dimmer");
            string id = (string)session.getCommandInstance("Kernel", "createDevice").execute(dimmer);
            string name = ConnectionManager.getInstance().ProgrammerSession.Name;
            session.getCommandInstance("Kernel", "createSelectedDeviceGroup").execute(name, new[] { id }, null);
            return id;
        }

        #region Effects and Filters window
        private static AttachableView View => Window<AttachableView>();

        private static Dictionary<string, ListView> Lists => (Dictionary<string, ListView>)Field(View, "attachableViews");

        /// <summary>Shows the window; its tabs with their items ("tab: item, item").</summary>
        public string[] ShowAttachables()
        {
            OnGui(() => { WindowManager.getInstance().ShowWindow(View); return true; });
            Wait(() => Lists.Count > 0);
            return Tabs();
        }

        public string[] Tabs()
        {
            return OnGui(() => Lists.OrderBy(l => l.Key).Select(l => l.Key + ": " + string.Join(", ", l.Value.Items.Cast<ListViewItem>().Select(i => i.Text).OrderBy(t => t))).ToArray());
        }

        public bool WaitForTabs(params string[] tabs)
        {
            return Wait(() => Lists.OrderBy(l => l.Key).Select(l => l.Key + ": " + string.Join(", ", l.Value.Items.Cast<ListViewItem>().Select(i => i.Text).OrderBy(t => t))).SequenceEqual(tabs));
        }

        private static ListViewItem Select(string tab, string item)
        {
            ListView lv = Lists[tab];
            lv.SelectedItems.Clear();
            ListViewItem it = lv.Items.Cast<ListViewItem>().First(i => i.Text == item);
            it.Selected = true;
            it.Focused = true;
            return it;
        }

        /// <summary>Double-clicks the item and clicks the property in the menu that comes up.</summary>
        public void ApplyToProperty(string tab, string item, string property)
        {
            OnGui(() =>
            {
                ListViewItem it = Select(tab, item);
                Call(View, "attachableListView_MouseDoubleClick", Lists[tab], new MouseEventArgs(MouseButtons.Left, 2, it.Bounds.X + 1, it.Bounds.Y + 1, 0));
                var menu = (ContextMenuStrip)Field(View, "cmsProperties");
                ToolStripItem entry = menu.Items.Cast<ToolStripItem>().First(i => i.Text == property);
                menu.Close();
                entry.PerformClick();
                return true;
            });
        }

        /// <summary>The device IDs the kernel gives for the effect on the property of the programmer's selected group.</summary>
        public string[] EffectVectors(string property)
        {
            var session = ConnectionManager.getInstance().GuiSession;
            var group = session.SelectedDeviceGroup;
            string propertyID = group.GUIProperties.First(p => p.Name == property).ID;
            return (string[])session.getCommandInstance("Kernel", "getEffectVectorsFromProgrammer").execute(ConnectionManager.getInstance().ProgrammerSession.Name, group.ID, propertyID, null);
        }

        /// <summary>Drops a parameter bag of the effect onto the Saved tab.</summary>
        public void DropOnSaved(string effect, double speed, double amplitude)
        {
            OnGui(() =>
            {
                var meta = (AttachableMetadata)Lists["Effect"].Items.Cast<ListViewItem>().First(i => i.Text == effect).Tag;
                var bag = new AttachableParameterBag(meta);
                bag.SetParameter("Speed", speed);
                bag.SetParameter("Amplitude", amplitude);
                var tabs = (TabControl)Field(View, "attachableTabControl");
                tabs.SelectedTab = tabs.TabPages.Cast<TabPage>().First(t => t.Text == "Saved");
                var data = new DataObject(typeof(AttachableParameterBag).ToString(), bag);
                Call(View, "attachableTabControl_DragDrop", tabs, new DragEventArgs(data, 0, 0, 0, DragDropEffects.Link, DragDropEffects.Link));
                return true;
            });
        }

        /// <summary>Renames the saved item as the list's label edit ends.</summary>
        public void RenameSaved(string item, string name)
        {
            OnGui(() =>
            {
                ListViewItem it = Select("Saved", item);
                Call(View, "attachableListView_AfterLabelEdit", Lists["Saved"], new LabelEditEventArgs(it.Index, name));
                return true;
            });
        }

        /// <summary>Selects the saved item and clicks Delete.</summary>
        public void DeleteSaved(string item)
        {
            OnGui(() =>
            {
                Select("Saved", item);
                ((ToolStripItem)Field(View, "tsmiDelete")).PerformClick();
                return true;
            });
        }

        /// <summary>Selects the saved item and clicks Edit; sets the parameter in the dialog and closes it with OK.</summary>
        public bool EditSaved(string item, string parameter, double value)
        {
            GuiDriver.Current.Main.BeginInvoke(new Action(() =>
            {
                Select("Saved", item);
                ((ToolStripItem)Field(View, "tsmiEdit")).PerformClick();
            }));
            ItemConfig config = null;
            Wait(() => (config = Application.OpenForms.OfType<ItemConfig>().FirstOrDefault(f => f.Visible)) != null);
            if (config == null)
                return false;
            // the dialog fills its grid once it is shown
            Func<System.Collections.IList> wrappers = () => (System.Collections.IList)Field(config, "_wrappers");
            Wait(() => wrappers().Count == ((List<IConfigurable>)Field(config, "config")).Single().ConfigParameters.Count());
            Thread.Sleep(1000);
            GuiDriver.Current.Idle();
            OnGui(() =>
            {
                // as the dialog's grid sets a value, then its OK button
                foreach (object w in wrappers())
                    if (((global::LumosLIB.Kernel.GenericParameter)w.GetType().GetProperty("Property").GetValue(w)).Name == parameter)
                        w.GetType().GetProperty("Value").SetValue(w, value);
                ((Button)Field(config, "buttonOK")).PerformClick();
                return true;
            });
            GuiDriver.Current.Idle();
            return true;
        }
        #endregion

        #region Device control's Effects tab
        private static Lumos.GUI.Windows.PropertyGridView DeviceControl => Window<Lumos.GUI.Windows.PropertyGridView>();

        private static IEnumerable<VisualHint.SmartPropertyGrid.Property> EffectGridProperties(string grid = "effectPropertyGrid")
        {
            return ((IEnumerable<VisualHint.SmartPropertyGrid.Property>)typeof(VisualHint.SmartPropertyGrid.PropertyGrid)
                .GetMethod("AllProperties", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(Field(DeviceControl, grid), null)).ToList();
        }

        /// <summary>Opens Device control from the Windows menu and its Effects tab; waits for the grid to show the row <paramref name="row"/> (name=value).</summary>
        public bool ShowEffectsTab(string row, string tab = "tpEffects", string grid = "effectPropertyGrid")
        {
            string id = OnGui(() => DeviceControl.WindowID);
            GuiDriver.Current.Click("ActShowWindow/" + id);
            OnGui(() =>
            {
                var tabs = (TabControl)Field(DeviceControl, "tabControl1");
                tabs.SelectedTab = (TabPage)Field(DeviceControl, tab);
                return true;
            });
            return Wait(() => Rows(grid).Contains(row));
        }

        /// <summary>The rows of the Effects tab's grid as "name=value" (value left out where the row has none).</summary>
        public string[] EffectTabRows()
        {
            return OnGui(() => Rows());
        }

        private static string[] Rows(string grid = "effectPropertyGrid")
        {
            return EffectGridProperties(grid).Select(c => c.DisplayName + (c.Value != null ? "=" + Convert.ToString(c.Value.GetValue(), System.Globalization.CultureInfo.InvariantCulture) : "")).ToArray();
        }

        /// <summary>Drags the effect from the Effects and Filters window over the property's row of Device control's Properties tab and drops it there if the row takes it.</summary>
        public void DropOnDeviceControl(string effect, string property)
        {
            OnGui(() =>
            {
                var grid = (VisualHint.SmartPropertyGrid.PropertyGrid)Field(DeviceControl, "detailPropertyGrid");
                System.Drawing.Rectangle r = grid.GetItemRect(grid.FindProperty(EffectGridProperties("detailPropertyGrid").First(c => c.DisplayName == property).Id));
                System.Drawing.Point at = grid.PointToScreen(new System.Drawing.Point(r.X + r.Width / 2, r.Y + r.Height / 2));
                var e = new DragEventArgs(new DataObject(typeof(AttachableMetadata).ToString(), Select("Effect", effect).Tag), 0, at.X, at.Y, DragDropEffects.Copy | DragDropEffects.Link, DragDropEffects.None);
                Call(grid, "OnDragOver", e);
                return e.Effect == DragDropEffects.Link && Call(grid, "OnDragDrop", e) == null;
            });
        }

        /// <summary>Selects the row in the Effects tab and presses Delete; the rows of the Effects and the Properties tab after.</summary>
        public string[] DeleteInEffectsTab(string row)
        {
            OnGui(() =>
            {
                var grid = (VisualHint.SmartPropertyGrid.PropertyGrid)Field(DeviceControl, "effectPropertyGrid");
                grid.SelectProperty(grid.FindProperty(EffectGridProperties().First(c => c.DisplayName == row).Id));
                return Call(grid, "OnKeyUp", new KeyEventArgs(Keys.Delete));
            });
            Wait(() => !Rows().Concat(Rows("detailPropertyGrid")).Contains(row + "="));
            return OnGui(() => Rows().Concat(Rows("detailPropertyGrid")).ToArray());
        }

        /// <summary>Enters the value into the parameter's row of the Effects tab (the grid's edit path).</summary>
        public bool SetInEffectsTab(string parameter, object value)
        {
            return OnGui(() => EffectGridProperties().First(c => c.DisplayName == parameter && c.Value != null).Value.SetValue(value));
        }

        /// <summary>Lowest and highest point of the curve the kernel computes for the effect on the property of the selected group in this GUI's programmer.</summary>
        public double[] ProgrammerCurve(string property)
        {
            var session = ConnectionManager.getInstance().GuiSession;
            var group = session.SelectedDeviceGroup;
            string propertyID = group.GUIProperties.First(p => p.Name == property).ID;
            var graph = (org.symefen.lumos.Kernel.PropertyValue.EffectVisalizationData.EffectGraphData)session.getCommandInstance("Kernel", "getEffectGraphFromProgrammer")
                .execute(100, ConnectionManager.getInstance().ProgrammerSession.Name, group.ID, propertyID, null);
            double[] values = graph.Values.Single();
            return new[] { values.Min(), values.Max() };
        }
        #endregion

        #region Effect Visualizer
        private static EffectOszillographView Visualizer => Window<EffectOszillographView>();

        /// <summary>Shows the visualizer and picks the effect in its list (mode Attachable or SavedAttachable); the curve's lowest and highest value and its number of points.</summary>
        public double[] Visualize(string mode, string effect)
        {
            return OnGui(() =>
            {
                var view = Visualizer;
                WindowManager.getInstance().ShowWindow(view);
                var visualize = (ToolStripDropDownButton)Field(view, "tsddVisualize");
                Call(view, "tsddVisualize_DropDownItemClicked", visualize, new ToolStripItemClickedEventArgs(visualize.DropDownItems.Cast<ToolStripItem>().First(i => i.Text == mode)));
                var combo = (ToolStripComboBox)Field(view, "tscbEffect");
                combo.SelectedIndex = combo.Items.IndexOf(effect);
                var curve = ((global::LumosControls.Controls.EffectOszillograph)Field(view, "effectOszillograph1")).Curves.Single();
                return new[] { curve.Min(), curve.Max(), curve.Length, curve.Distinct().Count() };
            });
        }
        #endregion
    }
}
