/*
 * Tests the stage view jobs by driving the running GUI and its kernel through drivers, the way a
 * user works with menus, keys, clicks and drops. One Host per class holds the GUI run and its
 * live-view, explorer and settings drivers, and every test shares it. The test constructor runs
 * before each test and resets the project to a single view named "Stage View", which every test
 * builds on. Tests poll with short sleeps, because the explorer, the session and the kernel log
 * catch up only after the GUI acts.
 */
using System;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Lumos.Tests.GUIExplorer;
using Lumos.Tests.GUIProject;
using Lumos.Tests.GUISettings;
using Xunit;

namespace Lumos.Tests.GUILiveView
{
    /// <summary>The stage view jobs: create, open, keep in the project, show/hide options, camera, devices and groups on a view and
    /// what their icons' menus, keys and drops do.</summary>
    [Collection("KernelStandIn")]
    public class LiveViewJobTests : IClassFixture<LiveViewJobTests.Host>
    {
        /// <summary>
        /// xUnit creates this fixture once for the class and disposes it after the last test, so
        /// the GUI process and its drivers outlive single tests.
        /// </summary>
        public sealed class Host : IDisposable
        {
            /// <summary>
            /// Created by the field initializer before the constructor body runs, so crash watching
            /// can start before any driver is made.
            /// </summary>
            public readonly GuiWithKernel Run = new GuiWithKernel();
            public readonly LiveViewDriver LV;
            public readonly ExplorerDriver PE;
            public readonly SettingsDriver Settings;
            public Host()
            {
                // what would reach the crash dialog (Program.Main's handler) is recorded, not left to Mono's exit
                Run.Gui.WatchCrashes();
                // Drivers are fetched only after crash watching is on, so failures while they are
                // made are recorded too.
                LV = Run.Driver<LiveViewDriver>();
                PE = Run.Driver<ExplorerDriver>();
                Settings = Run.Driver<SettingsDriver>();
            }
            public void Dispose() { Run.Dispose(); }
        }

        private readonly GuiWithKernel run;
        private readonly LiveViewDriver lv;
        private readonly ExplorerDriver pe;
        private readonly SettingsDriver settings;
        private GuiDriver Gui => run.Gui;

        /// <summary>
        /// xUnit makes a new instance for each test, so this reset runs before every test: new
        /// project, stage views reset, and exactly one view named "Stage View".
        /// </summary>
        public LiveViewJobTests(Host host)
        {
            run = host.Run;
            lv = host.LV;
            pe = host.PE;
            settings = host.Settings;
            Assert.True(Gui.NewProject());
            pe.ResetStageViews();
            Assert.Equal(new[] { "Stage View" }, WaitViews(1));
        }

        /// <summary>
        /// Polls up to 150 times at 100 ms (about 15 s) and then returns whatever list it reads, so
        /// a failed assertion shows the actual names, not a timeout.
        /// </summary>
        private string[] WaitViews(int count)
        {
            for (int i = 0; i < 150 && lv.StageViews().Length != count; i++)
                Thread.Sleep(100);
            return lv.StageViews();
        }

        [Fact]
        public void AddStageViewFromTheMenuCreatesANewNamedViewInTheExplorer()
        {
            Gui.Click("ActAddLiveView");
            // The added view takes the default name with a numeric suffix, listed after the
            // existing one.
            Assert.Equal(new[] { "Stage View", "Stage View 1" }, WaitViews(2));
            Assert.Equal("Stage View,Stage View 1", pe.WaitTree("Stage View", "Stage View,Stage View 1"));
        }

        [Fact]
        public void OpenStageViewFromTheMenuShowsItsWindow()
        {
            Assert.True(lv.ClickMenuEntry("Stage View"));
            Assert.Equal("Stage View", lv.OpenWindow("Stage View"));
        }

        [Fact]
        public void StageViewsTheirNamesAndOptionsSurviveSaveAndLoad()
        {
            Gui.Click("ActAddLiveView");
            WaitViews(2);
            Assert.True(lv.ClickMenuEntry("Stage View 1"));
            Assert.NotNull(lv.OpenWindow("Stage View 1"));
            // A new view starts without GRID, so finding it after the reload proves it was stored.
            Assert.False(lv.HasOption("Stage View 1", "GRID"));
            Assert.True(lv.ActOnView("ActShowGrid", "Stage View 1"));
            Assert.True(lv.HasOption("Stage View 1", "GRID"));

            // The file is written into the run's profile directory.
            string zip = Path.Combine(run.Profile, "views.zip");
            Assert.True(Gui.SaveProjectAs(zip));
            Assert.True(Gui.CloseProject());
            // Closing must empty the view list, so the two views seen later can only come from the
            // saved file.
            Assert.Empty(WaitViews(0));

            Assert.True(Gui.LoadProject(zip));
            Assert.Equal(new[] { "Stage View", "Stage View 1" }, WaitViews(2));
            Assert.True(lv.HasOption("Stage View 1", "GRID"));
            // Options belong to each view: the default view must not pick up the grid set on
            // "Stage View 1".
            Assert.False(lv.HasOption("Stage View", "GRID"));
        }

        [Fact]
        public void ShowHideOptionsToggleOnTheView()
        {
            Assert.True(lv.ClickMenuEntry("Stage View"));
            Assert.NotNull(lv.OpenWindow("Stage View"));
            // DEVICE_NAME is on by default, so ActShowDevName turning it off shows that the action
            // toggles rather than sets.
            Assert.True(lv.HasOption("Stage View", "DEVICE_NAME"));
            Assert.True(lv.ActOnView("ActShowDevName", "Stage View"));
            Assert.False(lv.HasOption("Stage View", "DEVICE_NAME"));
            Assert.True(lv.ActOnView("ActShowSelNumber", "Stage View"));
            Assert.True(lv.HasOption("Stage View", "SEL_NUMBER"));
        }

        [Fact]
        public void CameraResetAndNavigationOverlay()
        {
            Assert.True(lv.ClickMenuEntry("Stage View"));
            Assert.NotNull(lv.OpenWindow("Stage View"));
            // The camera matrix is compared as a string: scrolling by 40,25 must change it and the
            // reset must restore exactly the same text.
            string home = lv.CameraMatrix("Stage View");
            Assert.NotEqual(home, lv.Scroll("Stage View", 40, 25));
            Assert.True(lv.ActOnView("ActResetView", "Stage View"));
            Assert.Equal(home, lv.CameraMatrix("Stage View"));

            // The overlay is checked relative to its current state, because the action flips it
            // whatever the default is.
            bool shown = lv.NavigationShown("Stage View");
            Assert.True(lv.ActOnView("ActShowNavigation", "Stage View"));
            Assert.Equal(!shown, lv.NavigationShown("Stage View"));
        }

        [Fact]
        public void DevicePastedOntoAStageViewShowsOnItAndSelectAllSelectsItInTheSession()
        {
            string id = pe.MakeDevice();
            string[] devices = null;
            // Sleeping in the loop's iterator means a sleep follows each empty read, up to 150
            // tries.
            for (int i = 0; i < 150 && (devices == null || devices.Length == 0); i++, Thread.Sleep(100))
                devices = pe.TreeChildren("Devices");
            Assert.True(pe.SelectTree("Devices/" + devices[0]));
            // Cut from Devices and paste onto the view's explorer node puts the device on that
            // view.
            pe.ActAndWait("ActCutContext");
            Assert.True(pe.SelectTree("Stage View/Stage View"));
            pe.ActAndWait("ActPasteContext");
            // The view lists the ID returned by MakeDevice, while the explorer shows the same tree
            // entry under the view's node.
            Assert.Equal(new[] { id }, lv.DevicesOn("Stage View"));
            Assert.Equal(devices[0], pe.WaitTree("Stage View/Stage View", devices[0]));

            Assert.True(lv.ClickMenuEntry("Stage View"));
            Assert.NotNull(lv.OpenWindow("Stage View"));
            // Select All on the view has to reach the session selection, which is polled because
            // it arrives later.
            Assert.True(lv.ActOnView("ActSelectAll", "Stage View"));
            string[] selected = null;
            for (int i = 0; i < 150 && (selected == null || selected.Length == 0); i++, Thread.Sleep(100))
                selected = lv.SessionSelection();
            Assert.Equal(new[] { id }, selected);
        }

        /// <summary>
        /// Menu entry, then window: the window of a view is only looked for after the menu opened
        /// it.
        /// </summary>
        private void OpenView()
        {
            Assert.True(lv.ClickMenuEntry("Stage View"));
            Assert.NotNull(lv.OpenWindow("Stage View"));
        }

        [Fact]
        public void TheViewsPropertiesFromItsMenuEditItsGridSpace()
        {
            OpenView();
            lv.ContextClick("Stage View", "ActShowProperties");
            Assert.NotNull(lv.PropertiesDialog());
            settings.EditAndCommit("GridSpace", "25");
            // The text "25" entered in the dialog comes back from the view as a number.
            Assert.Equal(25.0, lv.GridSpace("Stage View"));
        }

        [Fact]
        public void TheViewsBackgroundIsAnImageOfTheKernelsResourcesNamedInItsProperties()
        {
            // The picture is first saved as image data among the kernel's resources, so the name
            // typed into Background refers to an existing resource.
            settings.SavePicture(org.symefen.lumos.Kernel.Resource.EResourceDataType.IMAGE_DATA, "stage.png");
            OpenView();
            lv.ContextClick("Stage View", "ActShowProperties");
            Assert.NotNull(lv.PropertiesDialog());
            settings.EditAndCommit("Background", "stage.png");
            Assert.Equal("stage.png", lv.Background("Stage View"));
        }

        [Fact]
        public void AGroupsPropertiesOpenFromItsIconsMenuAndSetItsNumber()
        {
            string group = lv.MakeGroup("Front Wash");
            OpenView();
            Assert.True(lv.PutOn("Stage View", group));
            Assert.NotEmpty(lv.SelectIcons("Stage View", group));
            // The group is passed as the target icon, so the entry comes from that icon's menu and
            // not from the view's.
            lv.ContextClick("Stage View", lv.GroupBranchAction("ActShowProperties"), group);
            Assert.NotNull(lv.PropertiesDialog());
            settings.EditAndCommit("Group Number", "7");
            // The group number is read back as an unsigned value.
            Assert.Equal(7u, lv.GroupNumber(group, 7));
        }

        [Fact]
        public void CtrlCAndCtrlVCopyTheProgrammerValuesOfOneGroupToAnother()
        {
            string front = lv.MakeGroup("Front"), back = lv.MakeGroup("Back");
            OpenView();
            Assert.True(lv.PutOn("Stage View", front));
            Assert.True(lv.PutOn("Stage View", back));
            Assert.NotEmpty(lv.SelectIcons("Stage View", front));
            lv.SetInProgrammer("Dimmer", 70.0);
            Assert.Equal("70", lv.ProgrammerValue("Dimmer", "70"));
            // Ctrl+C on the view copies the programmer values of the selected group, here Dimmer
            // at 70.
            lv.CtrlKey("Stage View", Keys.C);

            Assert.NotEmpty(lv.SelectIcons("Stage View", back));
            // Selecting the other group shows its own value of 0, so the later 70 can only come
            // from the paste.
            Assert.Equal("0", lv.ProgrammerValue("Dimmer", "0"));
            lv.CtrlKey("Stage View", Keys.V);
            Assert.Equal("70", lv.ProgrammerValue("Dimmer", "70"));
        }

        [Fact]
        public void AnEffectDroppedOnAGroupsIconIsAttachedToTheChosenProperty()
        {
            string group = lv.MakeGroup("Front");
            OpenView();
            Assert.True(lv.PutOn("Stage View", group));
            // Dropping an effect on the icon opens a menu of the group's properties, and the test
            // picks Dimmer.
            string[] menu = lv.DropEffectOnIcon("Stage View", group);
            Assert.Contains("Dimmer", menu);
            lv.ClickDropMenu("Stage View", "Dimmer");
            Assert.NotEmpty(lv.EffectOn(group, "Dimmer"));
        }

        [Fact]
        public void APresetDroppedOnAGroupsIconIsInvokedOnItWhole()
        {
            string group = lv.MakeGroup("Front");
            OpenView();
            Assert.True(lv.PutOn("Stage View", group));
            Assert.NotEmpty(lv.SelectIcons("Stage View", group));
            lv.SetInProgrammer("Dimmer", 40.0);
            Assert.Equal("40", lv.ProgrammerValue("Dimmer", "40"));
            // Storing the preset also clears the programmer, and the following check of 0 proves
            // that the later 40 comes from the preset.
            string preset = lv.StorePresetAndClear();
            Assert.Equal("0", lv.ProgrammerValue("Dimmer", "0"));

            string[] menu = lv.DropPresetOnIcon("Stage View", group, preset);
            // "All" is the first entry of the drop menu and applies the whole preset to the group.
            Assert.Equal("All", menu[0]);
            lv.ClickDropMenu("Stage View", "All");
            Assert.Equal("40", lv.ProgrammerValue("Dimmer", "40"));
        }

        [Fact]
        public void AVisualCopyOfADevicesIconIsMadeAndDeleted()
        {
            string device = lv.MakeDevice("RGB Par");
            OpenView();
            Assert.True(lv.PutOn("Stage View", device));
            Assert.NotEmpty(lv.SelectIcons("Stage View", device));
            // Both actions work on the selected icon: creating adds one alias, deleting brings the
            // count back to zero.
            Assert.True(lv.ActOnView("ActCreateVisualCopy", "Stage View"));
            Assert.Equal(1, lv.Aliases("Stage View", device));
            Assert.True(lv.ActOnView("ActDeleteVisualCopy", "Stage View"));
            Assert.Equal(0, lv.Aliases("Stage View", device));
        }

        [Fact]
        public void ADevicesProcedureRunsFromItsIconsMenu()
        {
            string head = lv.MakeDevice("Moving Head");
            OpenView();
            Assert.True(lv.PutOn("Stage View", head));
            Assert.NotEmpty(lv.SelectIcons("Stage View", head));
            // The entry is a sub-entry of the procedure menu, named after the device's procedure.
            lv.ContextClick("Stage View", "ActCallProcedure/Lamp On", head);
            // Waits up to 10 s for the kernel log to report the run before asserting.
            for (int i = 0; i < 100 && !Gui.LastKernelLog.Contains("ran the procedure Lamp On"); i++)
                Thread.Sleep(100);
            Assert.Contains("ran the procedure Lamp On", Gui.LastKernelLog);
        }

        [Fact]
        public void DoubleClickingASelectedIconOpensTheProgrammerOfTheSelection()
        {
            string device = lv.MakeDevice("RGB Par");
            OpenView();
            Assert.True(lv.PutOn("Stage View", device));
            Assert.NotEmpty(lv.SelectIcons("Stage View", device));
            lv.DoubleClick("Stage View", device);
            for (int i = 0; i < 100 && !Gui.LastKernelLog.Contains("opened the programmer of " + device); i++)
                Thread.Sleep(100);
            Assert.Contains("opened the programmer of " + device, Gui.LastKernelLog);
        }

        [Fact]
        public void AClickSelectsAnIconWhichIsDraggedUnlessPositionsAreLockedFromTheViewsMenu()
        {
            string device = lv.MakeDevice("RGB Par");
            OpenView();
            Assert.True(lv.PutOn("Stage View", device));
            // A drag with zero offset is a plain click, which selects the device in the session,
            // and the returned start position is kept for comparison.
            System.Drawing.PointF start = lv.DragIcon("Stage View", device, 0, 0);
            string[] selected = null;
            for (int i = 0; i < 150 && (selected == null || selected.Length == 0); i++, Thread.Sleep(100))
                selected = lv.SessionSelection();
            Assert.Equal(new[] { device }, selected);

            System.Drawing.PointF moved = lv.DragIcon("Stage View", device, 40, 0);
            // A 40-pixel drag to the right must move the icon more than 10 pixels along X and
            // leave Y unchanged, and the message shows both points.
            Assert.True(moved.X > start.X + 10 && moved.Y == start.Y, start + " -> " + moved);

            // With no icon selected, ActLockIcon comes from the view's own menu.
            Assert.Empty(lv.SelectIcons("Stage View"));
            Assert.False(lv.HasOption("Stage View", "LOCK_ICON_POSITON"));
            lv.ContextClick("Stage View", "ActLockIcon");
            // Lets the GUI process the menu click before the option is read.
            Gui.Idle();
            Assert.True(lv.HasOption("Stage View", "LOCK_ICON_POSITON"));
            // Once positions are locked, the same drag leaves the icon where the previous drag put
            // it.
            Assert.Equal(moved, lv.DragIcon("Stage View", device, 40, 0));
        }
    }
}
