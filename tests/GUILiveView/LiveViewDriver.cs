using System;
using System.Collections;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Lumos.GUI.Actions;
using Lumos.GUI.Connection;
using Lumos.GUI.Facade.GUISession;
using Lumos.GUI.Facade.Scene.Preset;
using Lumos.GUI.Windows;
using Lumos.GUI.Windows.LiveView;
using Lumos.Tests.GUIExplorer;
using Lumos.Tests.GUIProject;
using LumosLIB.Kernel.Devices;
using Microsoft.Xna.Framework;
using org.symefen.lumos.Kernel.PropertyValue.Attachable;
using org.symefen.lumos.XNAViews.StageView;

namespace Lumos.Tests.GUILiveView
{
    /// <summary>
    /// Does the stage view jobs in the GUI's domain the way the menus and the stage view's own tool strip do them
    /// (GuiActionManager.InvokeAliasClick on the main menu or on the view's container, whose ID is the view's ID)
    /// and reads back the live view manager's metadata and the open windows.
    /// </summary>
    public sealed class LiveViewDriver : MarshalByRefObject
    {
        public override object InitializeLifetimeService() { return null; }

        private static GuiDriver Gui => GuiDriver.Current;

        private static LiveViewMetadata Meta(string name)
        {
            return LiveViewManager.getInstance().LiveViews.FirstOrDefault(m => m.Name == name);
        }

        public string[] StageViews()
        {
            return LiveViewManager.getInstance().LiveViews.OrderBy(m => m.OrderIndex).Select(m => m.Name).ToArray();
        }

        public string ID(string name) { return Meta(name)?.LiveViewID; }

        /// <summary>The open stage view window of <paramref name="name"/> (its title), or null.</summary>
        public string OpenWindow(string name)
        {
            return ExplorerDriver.WaitFor(() => GuiDriver.RunOnGui(() => Application.OpenForms.Cast<Form>().SelectMany(f => new Control[] { f }.Concat(ExplorerDriver.All(f))).OfType<LiveStageView>()
                .FirstOrDefault(v => v.Visible && v.Metadata.Name == name)?.Text), 10000);
        }

        /// <summary>Clicks the action of the stage view <paramref name="name"/>'s own container (its tool strip and menus).</summary>
        public bool ActOnView(string actionID, string name)
        {
            string id = ID(name);
            // The user works in the view: it is the active one.
            GuiDriver.RunOnGui(() => { View(name).Activate(); MakeActive(name); return true; });
            Gui.Idle();
            bool done = GuiDriver.RunOnGui(() => GuiActionManager.getInstance().InvokeAliasClick(actionID, id));
            Gui.Idle();
            return done;
        }

        public bool HasOption(string name, string option)
        {
            return Meta(name).HasOption((ELiveViewOptions)Enum.Parse(typeof(ELiveViewOptions), option));
        }

        private static LiveStageView View(string name)
        {
            return Application.OpenForms.Cast<Form>().SelectMany(f => new Control[] { f }.Concat(ExplorerDriver.All(f))).OfType<LiveStageView>().First(v => v.Metadata.Name == name);
        }

        private static StageView Control(string name)
        {
            return (StageView)typeof(LiveStageView).GetProperty("LiveViewControl", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(View(name), null);
        }

        private static org.symefen.lumos.XNAViews.Modules.Camera Camera(string name)
        {
            return Control(name).Camera;
        }

        private static void Call(object target, string method, params object[] args)
        {
            typeof(Control).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(target, args);
        }

        private static ISessionFacade Session => ConnectionManager.getInstance().GuiSession;

        /// <summary>Set-up through the kernel's commands: a group <paramref name="groupName"/> of one new RGB par; its ID.</summary>
        public string MakeGroup(string groupName)
        {
            var par = ((IEnumerable)Session.getLookupCommand("/DeviceManager/AvailableDevices").execute()).OfType<DeviceMetadata>().First(m => m.Model == "RGB Par");
            string device = (string)Session.getCommandInstance("Kernel", "createDevice").execute(par);
            string group = (string)Session.getCommandInstance("Kernel", "createDeviceGroup").execute();
            Session.getCommandInstance("Kernel", "addDeviceToDeviceGroup").execute(group, new[] { device });
            Session.DeviceManager.GUIDeviceGroups.First(g => g.ID == group).Name = groupName;
            return group;
        }

        /// <summary>Set-up: the device or group on the open stage view, as a drop from the explorer puts it there; false if its icon doesn't come.</summary>
        public bool PutOn(string name, string id)
        {
            GuiDriver.RunOnGui(() => Session.GetDeviceByID(id) != null ? Meta(name).AddDevice(new LiveViewDeviceMetadata(id)) : Meta(name).AddDeviceGroup(new LiveViewDeviceGroupMetadata(id)));
            return ExplorerDriver.WaitFor(() => GuiDriver.RunOnGui(() => Control(name).Icons.Any(i => i.ID == id) ? "" : null), 10000) != null;
        }

        /// <summary>Set-up through the kernel's commands: a new device of the model; its ID.</summary>
        public string MakeDevice(string model)
        {
            var definition = ((IEnumerable)Session.getLookupCommand("/DeviceManager/AvailableDevices").execute()).OfType<DeviceMetadata>().First(m => m.Model == model);
            return (string)Session.getCommandInstance("Kernel", "createDevice").execute(definition);
        }

        /// <summary>
        /// Makes the open view the dock panel's active content, as clicking into it does on Windows: DockPanelSuite 3.1.1 follows the
        /// active window through a Windows focus hook that it leaves off under Mono, where no window becomes active.
        /// </summary>
        private static void MakeActive(string name)
        {
            var panel = Lumos.GUI.WindowManager.getInstance().MainFormWindow.DockPanel;
            object focus = panel.GetType().GetField("m_focusManager", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(panel);
            focus.GetType().GetField("m_activeContent", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(focus, View(name));
        }

        /// <summary>The visual copies (aliases) of the device's icon that the view keeps.</summary>
        public int Aliases(string name, string deviceID)
        {
            return GuiDriver.RunOnGui(() => Meta(name).Devices.First(d => d.DeviceID == deviceID).Aliases.Count);
        }

        /// <summary>Selects the icons as a click does; the view hands its selection to the session, whose devices are waited for.</summary>
        public string[] SelectIcons(string name, params string[] ids)
        {
            string[] devices = GuiDriver.RunOnGui(() =>
            {
                StageView c = Control(name);
                c.DeselectAll();
                // one by one, in the order given, as Ctrl+clicks add them
                foreach (string id in ids)
                    c.SelectIcons(c.Icons.Where(i => i.ID == id).ToArray());
                return ids.SelectMany(id => Session.GetDeviceGroupByID(id)?.GUIDevices.Select(d => d.ID) ?? new[] { id }).ToArray();
            });
            ExplorerDriver.WaitFor(() => SessionSelection().OrderBy(d => d).SequenceEqual(devices.OrderBy(d => d)) ? "" : null, 15000);
            return SessionSelection();
        }

        /// <summary>
        /// Right-clicks the open view (the view shows the icon menu when icons are selected, else its own menu) and clicks the
        /// menu's entry; not waited for, as a dialog may come up.
        /// </summary>
        public void ContextClick(string name, string actionID, string iconID = null)
        {
            bool icons = GuiDriver.RunOnGui(() =>
            {
                MakeActive(name);
                var p = iconID == null ? new System.Drawing.Point(5, 5) : IconPoint(Control(name), iconID);
                Call(Control(name), "OnMouseClick", new MouseEventArgs(MouseButtons.Right, 1, p.X, p.Y, 0));
                return Control(name).SelectedIcons.Any();
            });
            string container = icons ? LiveViewManager.ICON_CONTEXT_CONTAINER_ID : LiveViewManager.LIVEVIEW_CONTEXT_CONTAINER_ID;
            var menu = (ContextMenuStrip)GuiActionManager.getInstance().getActionContainerProviderContainer(LiveViewManager.getInstance(), container);
            Gui.Main.BeginInvoke(new Action(() =>
            {
                menu.Close();
                GuiActionManager.getInstance().InvokeAliasClick(actionID, container);
            }));
        }

        /// <summary>The ID of the explorer's device group branch's action <paramref name="actionID"/> as the menus list it.</summary>
        public string GroupBranchAction(string actionID)
        {
            return "ActBranchItem#" + PEManager.getInstance().ExplorerBranches.First(b => b.GetType().Name == "DeviceGroupBranch").ID + "#" + actionID;
        }

        /// <summary>Double-clicks the icon: the mouse is put on it, as the view reads the icon under the cursor.</summary>
        public void DoubleClick(string name, string iconID)
        {
            GuiDriver.RunOnGui(() =>
            {
                StageView c = Control(name);
                Cursor.Position = c.PointToScreen(IconPoint(c, iconID));
                Call(c, "OnDoubleClick", EventArgs.Empty);
                return true;
            });
        }

        /// <summary>Presses the left button on the icon, moves the mouse by (dx, dy) and lets go, through the view's mouse handlers;
        /// the icon's location afterwards.</summary>
        public System.Drawing.PointF DragIcon(string name, string iconID, int dx, int dy)
        {
            return GuiDriver.RunOnGui(() =>
            {
                StageView c = Control(name);
                System.Drawing.Point p = IconPoint(c, iconID);
                Call(c, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, p.X, p.Y, 0));
                Call(c, "OnMouseMove", new MouseEventArgs(MouseButtons.Left, 0, p.X + dx, p.Y + dy, 0));
                Call(c, "OnMouseUp", new MouseEventArgs(MouseButtons.Left, 1, p.X + dx, p.Y + dy, 0));
                return c.Icons.First(i => i.ID == iconID).Location;
            });
        }

        /// <summary>Presses Ctrl+<paramref name="key"/> in the open view.</summary>
        public void CtrlKey(string name, Keys key)
        {
            GuiDriver.RunOnGui(() => { Call(Control(name), "OnKeyDown", new KeyEventArgs(Keys.Control | key)); return true; });
            Gui.Idle();
        }

        /// <summary>
        /// Drags <paramref name="data"/> (under <paramref name="format"/>) over the icon and drops it there, through the view's own drag
        /// handlers; the entries of the menu that comes up, or null if the view refused the drag.
        /// </summary>
        public string[] DropEffectOnIcon(string name, string iconID)
        {
            return DropOnIcon(name, iconID, typeof(AttachableMetadata).ToString(), Effect());
        }

        public string[] DropPresetOnIcon(string name, string iconID, string presetID)
        {
            return DropOnIcon(name, iconID, typeof(PresetMetadata).ToString(), new PresetMetadata(presetID));
        }

        private static string[] DropOnIcon(string name, string iconID, string format, object data)
        {
            return GuiDriver.RunOnGui(() =>
            {
                StageView c = Control(name);
                System.Drawing.Point p = c.PointToScreen(IconPoint(c, iconID));
                var e = new DragEventArgs(new DataObject(format, data), 0, p.X, p.Y, DragDropEffects.All, DragDropEffects.None);
                Call(c, "OnDragOver", e);
                if (e.Effect == DragDropEffects.None)
                    return null;
                Call(c, "OnDragDrop", e);
                return DropMenu(name).Items.OfType<ToolStripMenuItem>().Select(i => i.Text).ToArray();
            });
        }

        /// <summary>The middle of the icon in the view's client coordinates.</summary>
        private static System.Drawing.Point IconPoint(StageView c, string iconID)
        {
            System.Drawing.RectangleF b = c.Icons.First(i => i.ID == iconID).Bounds;
            var v = Vector2.Transform(new Vector2(b.X + b.Width / 2, b.Y + b.Height / 2), c.TransformMatrix);
            return new System.Drawing.Point((int)v.X, (int)v.Y);
        }

        private static ContextMenuStrip DropMenu(string name)
        {
            return (ContextMenuStrip)ExplorerDriver.Field(View(name), "cmsDragDrop");
        }

        /// <summary>Clicks the entry of the drop menu.</summary>
        public void ClickDropMenu(string name, string entry)
        {
            GuiDriver.RunOnGui(() => { DropMenu(name).Items.OfType<ToolStripMenuItem>().First(i => i.Text == entry).PerformClick(); return true; });
        }

        /// <summary>The first effect the kernel offers (as the effects window lists it).</summary>
        private static AttachableMetadata Effect()
        {
            return ((IEnumerable)Session.getLookupCommand("/AttachableManager/AvailableAttachables").execute()).OfType<AttachableMetadata>().First();
        }

        /// <summary>Device IDs that have the effect on the group's property in the programmer (the kernel's answer).</summary>
        public string[] EffectOn(string groupID, string property)
        {
            string propertyID = Session.GetDeviceGroupByID(groupID).GUIProperties.First(p => p.Name == property).ID;
            return (string[])Session.getCommandInstance("Kernel", "getEffectVectorsFromProgrammer").execute(ConnectionManager.getInstance().ProgrammerSession.Name, groupID, propertyID, null);
        }

        /// <summary>Sets the programmer value of the session's selected group's property (what the property panels write).</summary>
        public void SetInProgrammer(string property, object value)
        {
            GuiDriver.RunOnGui(() => { Session.SelectedDeviceGroup.GUIProperties.First(c => c.Name == property).ProgrammerValue = value; return true; });
        }

        /// <summary>The programmer value of the session's selected group's property (its current value while none is set), waited for (at most 10 s) until it is <paramref name="expected"/>.</summary>
        public string ProgrammerValue(string property, string expected)
        {
            Func<string> value = () =>
            {
                var group = Session.SelectedDeviceGroup;
                return Session.getProgrammerValue(group.ID, group.GUIProperties.First(c => c.Name == property).ID)?.GUIValue?.ToString();
            };
            ExplorerDriver.WaitFor(() => value() == expected ? "" : null, 10000);
            return value();
        }

        /// <summary>The kernel's number of the group, waited for (at most 10 s) until it is <paramref name="expected"/>.</summary>
        public uint GroupNumber(string groupID, uint expected)
        {
            Func<uint> number = () => Session.DeviceManager.GUIDeviceGroups.First(g => g.ID == groupID).Number;
            ExplorerDriver.WaitFor(() => number() == expected ? "" : null, 10000);
            return number();
        }

        /// <summary>Set-up through the kernel's commands: the programmer stored as a new preset, then cleared; the preset's ID.</summary>
        public string StorePresetAndClear()
        {
            string programmer = ConnectionManager.getInstance().ProgrammerSession.Name;
            string id = (string)Session.getCommandInstance("Kernel", "addProgrammerPreset").execute(programmer, null);
            Session.getCommandInstance("Kernel", "clearProgrammer").execute(programmer);
            return id;
        }

        /// <summary>The visible properties dialog's title, waited for.</summary>
        public string PropertiesDialog()
        {
            return ExplorerDriver.WaitFor(() => GuiDriver.RunOnGui(() => Application.OpenForms.OfType<ItemConfig>().FirstOrDefault(f => f.Visible)?.Text), 10000);
        }

        public object GridSpace(string name)
        {
            return GuiDriver.RunOnGui(() => Meta(name).GridSpace);
        }

        /// <summary>The image the open view draws as its background, or null.</summary>
        public string Background(string name)
        {
            return GuiDriver.RunOnGui(() => Control(name).Background);
        }

        /// <summary>Whether the camera's navigation overlay shows in the open view.</summary>
        public bool NavigationShown(string name)
        {
            return GuiDriver.RunOnGui(() => Camera(name).ShowCameraControlOverlay);
        }

        /// <summary>Scrolls the open view's camera as dragging with the mouse does; the camera's matrix (translation) after it.</summary>
        public string Scroll(string name, float x, float y)
        {
            GuiDriver.RunOnGui(() => { Camera(name).DoScroll(x, y, false); return true; });
            return CameraMatrix(name);
        }

        public string CameraMatrix(string name)
        {
            return GuiDriver.RunOnGui(() => { var m = Camera(name).TransformMatrix; return m.M41 + "," + m.M42 + "," + m.M11; });
        }

        /// <summary>IDs of the devices on the stage view.</summary>
        public string[] DevicesOn(string name)
        {
            return Meta(name).Devices.Select(d => d.DeviceID).ToArray();
        }

        /// <summary>IDs of the devices in the session's selected device group (the kernel's answer).</summary>
        public string[] SessionSelection()
        {
            var group = Lumos.GUI.Connection.ConnectionManager.getInstance().GuiSession.SelectedDeviceGroup;
            return group == null ? new string[0] : group.GUIDevices.Select(d => d.ID).ToArray();
        }

        /// <summary>Clicks the main menu's entry of the stage view (Windows -> Stage View -> name); false if the menu has none.</summary>
        public bool ClickMenuEntry(string name)
        {
            string id = ID(name);
            // The menu is rebuilt once the project's load has ended.
            return ExplorerDriver.WaitFor(() => GuiDriver.RunOnGui(() => GuiActionManager.getInstance().InvokeAliasClick("ActShowWindow/" + id, Lumos.GUI.MainForm.MAIN_MENU_CONTAINER_ID)) ? "" : null, 10000) != null;
        }
    }
}
