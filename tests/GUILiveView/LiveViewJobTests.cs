using System;
using System.IO;
using System.Threading;
using Lumos.Tests.GUIExplorer;
using Lumos.Tests.GUIProject;
using Xunit;

namespace Lumos.Tests.GUILiveView
{
    /// <summary>The stage view jobs that need no device: create, open, keep in the project, show/hide options, camera.</summary>
    [Collection("KernelStandIn")]
    public class LiveViewJobTests : IClassFixture<LiveViewJobTests.Host>
    {
        public sealed class Host : IDisposable
        {
            public readonly GuiWithKernel Run = new GuiWithKernel();
            public readonly LiveViewDriver LV;
            public readonly ExplorerDriver PE;
            public Host() { LV = Run.Driver<LiveViewDriver>(); PE = Run.Driver<ExplorerDriver>(); }
            public void Dispose() { Run.Dispose(); }
        }

        private readonly GuiWithKernel run;
        private readonly LiveViewDriver lv;
        private readonly ExplorerDriver pe;
        private GuiDriver Gui => run.Gui;

        public LiveViewJobTests(Host host)
        {
            run = host.Run;
            lv = host.LV;
            pe = host.PE;
            Assert.True(Gui.NewProject());
            pe.ResetStageViews();
            Assert.Equal(new[] { "Stage View" }, WaitViews(1));
        }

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
            Assert.False(lv.HasOption("Stage View 1", "GRID"));
            Assert.True(lv.ActOnView("ActShowGrid", "Stage View 1"));
            Assert.True(lv.HasOption("Stage View 1", "GRID"));

            string zip = Path.Combine(run.Profile, "views.zip");
            Assert.True(Gui.SaveProjectAs(zip));
            Assert.True(Gui.CloseProject());
            Assert.Empty(WaitViews(0));

            Assert.True(Gui.LoadProject(zip));
            Assert.Equal(new[] { "Stage View", "Stage View 1" }, WaitViews(2));
            Assert.True(lv.HasOption("Stage View 1", "GRID"));
            Assert.False(lv.HasOption("Stage View", "GRID"));
        }

        [Fact]
        public void ShowHideOptionsToggleOnTheView()
        {
            Assert.True(lv.ClickMenuEntry("Stage View"));
            Assert.NotNull(lv.OpenWindow("Stage View"));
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
            string home = lv.CameraMatrix("Stage View");
            Assert.NotEqual(home, lv.Scroll("Stage View", 40, 25));
            Assert.True(lv.ActOnView("ActResetView", "Stage View"));
            Assert.Equal(home, lv.CameraMatrix("Stage View"));

            bool shown = lv.NavigationShown("Stage View");
            Assert.True(lv.ActOnView("ActShowNavigation", "Stage View"));
            Assert.Equal(!shown, lv.NavigationShown("Stage View"));
        }

        [Fact]
        public void DevicePastedOntoAStageViewShowsOnItAndSelectAllSelectsItInTheSession()
        {
            string id = pe.MakeDevice();
            string[] devices = null;
            for (int i = 0; i < 150 && (devices == null || devices.Length == 0); i++, Thread.Sleep(100))
                devices = pe.TreeChildren("Devices");
            Assert.True(pe.SelectTree("Devices/" + devices[0]));
            pe.ActAndWait("ActCutContext");
            Assert.True(pe.SelectTree("Stage View/Stage View"));
            pe.ActAndWait("ActPasteContext");
            Assert.Equal(new[] { id }, lv.DevicesOn("Stage View"));
            Assert.Equal(devices[0], pe.WaitTree("Stage View/Stage View", devices[0]));

            Assert.True(lv.ClickMenuEntry("Stage View"));
            Assert.NotNull(lv.OpenWindow("Stage View"));
            Assert.True(lv.ActOnView("ActSelectAll", "Stage View"));
            string[] selected = null;
            for (int i = 0; i < 150 && (selected == null || selected.Length == 0); i++, Thread.Sleep(100))
                selected = lv.SessionSelection();
            Assert.Equal(new[] { id }, selected);
        }
    }
}
