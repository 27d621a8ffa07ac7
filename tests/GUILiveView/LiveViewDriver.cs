using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Lumos.GUI.Actions;
using Lumos.GUI.Windows.LiveView;
using Lumos.Tests.GUIExplorer;
using Lumos.Tests.GUIProject;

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
            GuiDriver.RunOnGui(() => { View(name).Activate(); return true; });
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

        private static org.symefen.lumos.XNAViews.Modules.Camera Camera(string name)
        {
            LiveStageView view = View(name);
            var control = (org.symefen.lumos.XNAViews.StageView.StageView)typeof(LiveStageView)
                .GetProperty("LiveViewControl", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(view, null);
            return control.Camera;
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
