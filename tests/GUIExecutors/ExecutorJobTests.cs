using System;
using System.IO;
using System.Linq;
using System.Threading;
using Lumos.Tests.GUIProject;
using Xunit;

namespace Lumos.Tests.GUIExecutors
{
    /// <summary>The executor and master jobs, each done through the GUI's own handlers against the kernel stand-in.</summary>
    [Collection("KernelStandIn")]
    public partial class ExecutorJobTests : IClassFixture<ExecutorJobTests.Host>
    {
        /// <summary>
        /// Class fixture: xUnit creates it once for all tests of the class and disposes it, and
        /// with it the GUI and kernel, after the last one.
        /// </summary>
        public sealed class Host : IDisposable
        {
            public readonly GuiWithKernel Run = new GuiWithKernel();
            public void Dispose() { Run.Dispose(); }
        }

        private const string EXECUTORS = ExecutorDriver.EXECUTOR_BRANCH;
        private const string PAGES = ExecutorDriver.PAGE_BRANCH;

        private readonly GuiWithKernel run;
        private readonly ExecutorDriver d;
        private GuiDriver Gui => run.Gui;

        public ExecutorJobTests(Host host)
        {
            run = host.Run;
            // The driver is reached through the running GUI, so its calls act on that GUI's
            // explorer and windows.
            d = run.Driver<ExecutorDriver>();
            // Runs before every test, because the shared GUI still holds the previous test's
            // executors and pages.
            NewProject();
        }

        private void NewProject()
        {
            Assert.True(Gui.NewProject());
            // The summed count is 0 only once both branches are empty, so the test starts from a
            // project with no executors and no pages.
            Wait(() => d.Nodes(EXECUTORS).Length + d.Nodes(PAGES).Length, n => n == 0);
        }

        /// <summary>
        /// Calls f once, then up to 300 more times at 100 ms intervals (about 30 s at most) until
        /// done holds. If it never holds, the last value is still returned, so the caller's Assert
        /// fails and shows what was actually read.
        /// </summary>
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

        /// <summary>
        /// Nodes gives "ID=name" entries; taking the part before the first '=' keeps the ID.
        /// </summary>
        private static string[] Ids(string[] nodes) => nodes.Select(n => n.Split('=')[0]).ToArray();

        /// <summary>Clicks the menu entry and gives the ID of the node it adds to the branch.</summary>
        private string Create(string actionID, string branch, string node = null)
        {
            string[] before = Ids(d.Nodes(branch));
            Assert.True(d.Act(actionID, branch, node));
            // Diffs the IDs against the snapshot taken before the click. Single() throws if no
            // node appeared within the wait or if more than one did.
            return Wait(() => Ids(d.Nodes(branch)).Except(before).ToArray(), n => n.Length > 0).Single();
        }

        private string CreateExecutor() => Create("ActCreateExecutorEB", EXECUTORS);
        private string CreatePage() => Create("ActCreateExecutorPage", PAGES);

        [Fact]
        public void CreateExecutorFromTheExecutorBranchAndOnAPage()
        {
            string first = CreateExecutor();
            Assert.Contains(first + "=Executor 1", d.Nodes(EXECUTORS));

            string page = CreatePage();
            Assert.Empty(d.PageExecutors(page));

            // On the page's node the new executor is added to the page too.
            Assert.True(d.Act("ActCreateExecutorEPN", PAGES, page));
            string[] onPage = Wait(() => d.PageExecutors(page), n => n.Length == 1);
            // The executor created on the page node also appears in the Executor branch, named
            // "Executor 2" because one executor already exists.
            Assert.Contains(onPage.Single() + "=Executor 2", Wait(() => d.Nodes(EXECUTORS), n => n.Length == 2));
        }

        [Fact]
        public void CreateExecutorPageAndPageSet()
        {
            string page = CreatePage();
            Assert.Contains(page + "=Executor Page 1", d.Nodes(PAGES));
            // A new page has 10 columns in the kernel, and the page set below makes one executor
            // per column.
            Assert.Equal(10, d.KernelColumns(page));

            // A page set fills the page with new executors, one per column.
            Assert.True(d.Act("ActCreateExecutorPageSetEPN", PAGES, page));
            string[] onPage = Wait(() => d.PageExecutors(page), n => n.Length == 10);
            Assert.Equal(10, onPage.Length);
            // Both lists are sorted before comparing, so every executor in the branch must be on
            // the page, in any order.
            Assert.Equal(onPage.OrderBy(x => x), Ids(Wait(() => d.Nodes(EXECUTORS), n => n.Length == 10)).OrderBy(x => x));
        }

        [Fact]
        public void AssignCueListAndExecutorsToAPageReorderAndRemove()
        {
            string a = CreateExecutor(), b = CreateExecutor();
            string page = CreatePage();

            d.DropExecutorsOnPage(page, a, b);
            Assert.Equal(new[] { a, b }, Wait(() => d.PageExecutors(page), n => n.Length == 2));

            // The move call is expected to report false here, and the page order is still expected
            // to change to b, a.
            Assert.False(d.MoveOnPage(page, b, 0));
            Assert.Equal(new[] { b, a }, Wait(() => d.PageExecutors(page), n => n.FirstOrDefault() == b));

            // Removed from the page, the executor stays in the project.
            Assert.Equal("True/False", d.RemoveFromPage(page, b));
            // The "True/False" just checked joins the node's deletability and its delete handler's
            // result: the node can be deleted, the handler gives false, and the executor still
            // leaves the page.
            Assert.Equal(new[] { a }, Wait(() => d.PageExecutors(page), n => n.Length == 1));
            Assert.Contains(b, Ids(d.Nodes(EXECUTORS)));

            // A cue list dropped on an executor is the one it plays; it shows below the executor.
            string list = d.CreateCueList();
            Assert.NotNull(list);
            d.DropCueListOnExecutor(list, a);
            Assert.Equal(list, Wait(() => d.KernelSceneList(a), x => x == list));
            // The cue list shows under the executor as a node with ID executor ID + "#" + cue list
            // ID.
            Assert.Equal(new[] { a + "#" + list }, Wait(() => d.ExecutorSubNodes(a), n => n.Length == 1));
            Assert.True(d.RemoveCueListFromExecutor(a));
            Assert.Null(Wait(() => d.KernelSceneList(a), x => x == null));
            Assert.Empty(Wait(() => d.ExecutorSubNodes(a), n => n.Length == 0));

            // Deleted, it leaves the project and its pages.
            Assert.Equal("True/False", d.DeleteNode(EXECUTORS, a));
            Assert.Equal(new[] { b }, Ids(Wait(() => d.Nodes(EXECUTORS), n => n.Length == 1)));
            // Deleting the executor from the branch also removes it from the page it was on.
            Assert.Empty(Wait(() => d.PageExecutors(page), n => n.Length == 0));
        }

        [Fact]
        public void CopyAndDeleteAnExecutorPage()
        {
            string a = CreateExecutor();
            string page = CreatePage();
            d.DropExecutorsOnPage(page, a);
            Wait(() => d.PageExecutors(page), n => n.Length == 1);

            d.CopyPage(page);
            // The copy is found by its name; the wait ends only when both pages exist and one is
            // named "Copy of Executor Page 1".
            string[] pages = Wait(() => d.Nodes(PAGES), n => n.Length == 2 && n.Any(x => x.EndsWith("=Copy of Executor Page 1")));
            string copy = pages.Single(x => x.EndsWith("=Copy of Executor Page 1")).Split('=')[0];
            Assert.Equal(new[] { a }, Wait(() => d.PageExecutors(copy), n => n.Length == 1));
            Assert.Equal("Copy of Executor Page 1", d.KernelPageName(copy));

            Assert.Equal("True/False", d.DeleteNode(PAGES, page));
            Assert.Equal(new[] { copy }, Ids(Wait(() => d.Nodes(PAGES), n => n.Length == 1)));
            // Deleting the original page leaves the copy and the executor in place.
            Assert.Contains(a, Ids(d.Nodes(EXECUTORS)));
        }

        [Fact]
        public void ExecutorWindowShowsPagesSwitchesThemAndPlaysItsExecutors()
        {
            string a = CreateExecutor(), b = CreateExecutor();
            string one = CreatePage(), two = CreatePage();
            d.DropExecutorsOnPage(one, a, b);
            d.DropExecutorsOnPage(two, b);
            Wait(() => d.PageExecutors(one), n => n.Length == 2);
            string list = d.CreateCueList();
            d.AddCue(list);
            d.DropCueListOnExecutor(list, a);
            // The cue list holds one cue before the window is opened, so Go has something to play.
            Assert.Equal(1, Wait(() => d.KernelSceneCount(a), n => n == 1));

            Assert.True(d.Open("Lumos.GUI.Windows.ExecutorPanel.ExecutorView"));
            Assert.Equal(new[] { one, two }, Wait(() => d.WindowPages, n => n.Length == 2));
            d.SelectWindowPage(0);
            Assert.Equal(one, Wait(() => d.SelectedPage, x => x == one));
            // Strips are read from their name labels, in the order of the selected page.
            Assert.Equal(new[] { "1 Executor 1", "2 Executor 2" }, Wait(() => d.Strips, n => n.Length == 2));

            // Fader and held buttons reach the kernel's executor.
            d.MoveStripFader(0, 500);
            // The test expects 500 on the strip's track bar to reach the kernel as 0.5.
            Assert.Equal(0.5, Wait(() => d.KernelFader(a), v => v == 0.5));
            d.PressStripButton(0, "Flash", false);
            // KernelButtons lists Flash, Swop, Stomp, Button1 to Button4 as 1 or 0, so
            // "1,0,0,0,0,0,0" is Flash held.
            Assert.Equal("1,0,0,0,0,0,0", Wait(() => d.KernelButtons(a), x => x.StartsWith("1")));
            d.PressStripButton(0, "Flash", true);
            d.PressStripButton(0, "3", false);
            // Flash was released first, so only the sixth place, Button3, is set.
            Assert.Equal("0,0,0,0,0,1,0", Wait(() => d.KernelButtons(a), x => x == "0,0,0,0,0,1,0"));
            d.PressStripButton(0, "3", true);

            // Go plays the executor's cue list.
            d.ClickStripButton(0, "Go");
            // Waits until the cue list's index is no longer -1.
            Assert.NotEqual(-1, Wait(() => d.CueListIndex(list), i => i != -1));

            // "next" switches to the second page and makes it the session's selected page.
            d.NextPage(true);
            Assert.Equal(two, Wait(() => d.SelectedPage, x => x == two));
            // Page two holds only executor b, so one strip remains.
            Assert.Equal(new[] { "2 Executor 2" }, Wait(() => d.Strips, n => n.Length == 1));
            d.NextPage(false);
            Assert.Equal(one, Wait(() => d.SelectedPage, x => x == one));
        }

        [Fact]
        public void StoreProgrammerToAnExecutor()
        {
            string a = CreateExecutor();
            string page = CreatePage();
            d.DropExecutorsOnPage(page, a);
            Wait(() => d.PageExecutors(page), n => n.Length == 1);
            Assert.Null(d.KernelSceneList(a));
            // Hides the Executor window first, so its showing later comes from the store mode.
            Assert.False(d.ExecutorWindowShown(true));

            // Store mode "Add to Executor" opens the Executor window; a click on an executor's name stores there.
            Assert.True(d.StoreToExecutorMode());
            Assert.True(Wait(() => d.ExecutorWindowShown(false), v => v));
            Assert.Equal(new[] { page }, Wait(() => d.WindowPages, n => n.Length == 1));
            d.SelectWindowPage(0);
            Wait(() => d.Strips, n => n.Length == 1);

            // The click is queued without waiting because it brings up a dialog, which the next
            // line answers with "Apply".
            d.ClickStripName(0);
            Assert.True(Gui.Answer("Apply"));
            // Storing to an executor with no cue list gives it one, holding the single stored cue.
            string list = Wait(() => d.KernelSceneList(a), x => x != null);
            Assert.NotNull(list);
            Assert.Equal(1, Wait(() => d.KernelSceneCount(a), n => n == 1));
        }

        [Fact]
        public void ExecutorAndPagePropertiesAreKeptAndAnEmptyNameIsRefused()
        {
            string a = CreateExecutor();
            string page = CreatePage();

            d.Rename(EXECUTORS, a, "Front wash");
            Assert.Equal("Front wash", Wait(() => d.KernelExecutorName(a), x => x == "Front wash"));
            Assert.Contains(a + "=Front wash", Wait(() => d.Nodes(EXECUTORS), n => n.Contains(a + "=Front wash")));
            Assert.False(d.SetProperty(EXECUTORS, a, "Name", ""));
            // The refused empty name leaves the kernel's name unchanged.
            Assert.Equal("Front wash", d.KernelExecutorName(a));

            d.Rename(PAGES, page, "Songs");
            Assert.Equal("Songs", Wait(() => d.KernelPageName(page), x => x == "Songs"));
            Assert.True(d.SetProperty(PAGES, page, "Column Count", 4));
            Assert.Equal(4, d.KernelColumns(page));
            Assert.False(d.SetProperty(PAGES, page, "Column Count", 0));
            // A column count of 0 is refused, and the earlier 4 stays.
            Assert.Equal(4, d.KernelColumns(page));
            // The text "3" goes through the parameter type's converter, as the property grid does.
            Assert.True(d.SetProperty(PAGES, page, "UIOrderIndex", "3"));
            Assert.Equal(3, d.PageOrder(page));
        }

        /// <summary>Waits until the Master window shows the strip text.</summary>
        private void ShowsMaster(string strip)
        {
            string[] shown = Wait(() => d.Masters, m => m.Contains(strip));
            // On failure, the message lists every strip text that was shown.
            Assert.True(shown.Contains(strip), strip + " is not among " + string.Join(";", shown));
        }

        /// <summary>A grand master strip as the Master window writes it (percent as the culture writes it).</summary>
        private static string Grand(double value) => "GRANDMASTER=" + value.ToString("P0");

        [Fact]
        public void MasterWindowSetsTheGrandGroupSpeedAndParameterMasters()
        {
            Assert.True(d.Open("Lumos.GUI.Windows.Master.Master"));
            Wait(() => d.Masters, m => m.Any(x => x.StartsWith("GRANDMASTER=")));
            d.MoveMasterFader("GRANDMASTER", 1000);
            // Fader 1000 shows as 100 percent, formatted by the current culture, as Grand does.
            ShowsMaster(Grand(1));

            d.MoveMasterFader("GRANDMASTER", 250);
            Assert.Equal(0.25, Wait(() => d.KernelGrandMaster, v => v == 0.25));
            ShowsMaster(Grand(0.25));
            d.PressMasterButton("GRANDMASTER", "Black", true);
            // Pressing and releasing Black leaves the kernel's grand master at 0.25.
            Assert.Equal(0.25, d.KernelGrandMaster);

            ShowsMaster("SpeedMaster1=120BPM");
            d.PressMasterButton("SpeedMaster1", "Double", true);
            ShowsMaster("SpeedMaster1=240BPM");
            // At 240 BPM the speed master's fader is expected at 400.
            Assert.Equal(400, Wait(() => d.MasterFader("SpeedMaster1"), v => v == 400));
            d.PressMasterButton("SpeedMaster1", "Half", true);
            d.PressMasterButton("SpeedMaster1", "Half", true);
            ShowsMaster("SpeedMaster1=60BPM");
            d.MoveMasterFader("SpeedMaster1", 500);
            // Two Half presses take 240 down to 60 BPM; moving the fader to 500 then shows 300
            // BPM.
            ShowsMaster("SpeedMaster1=300BPM");

            // A device group whose "Group Master" is set gets a group master strip.
            string group = Create("ActCreateDeviceGroup", "Device Groups");
            Assert.True(d.SetProperty("Device Groups", group, "Group Master", true));
            // A new group master strip starts at 100 percent.
            ShowsMaster(group + "=" + 1.0.ToString("P0"));
            d.MoveMasterFader(group, 400);
            // Fader 400 reaches the kernel as 0.4.
            Assert.Equal(0.4, Wait(() => d.KernelGroupMaster(group), v => v == 0.4));
            ShowsMaster(group + "=" + 0.4.ToString("P0"));

            ShowsMaster("ParameterMaster1=1.00");
            d.PressMasterButton("ParameterMaster1", "Double", true);
            ShowsMaster("ParameterMaster1=2.00");
            d.MoveMasterFader("ParameterMaster1", 250);
            // The parameter master reads 1.00, 2.00 after Double, and 0.50 with the fader at 250.
            ShowsMaster("ParameterMaster1=0.50");
        }

        [Fact]
        public void ManualBeatSetsTheIntervalAndTheLampBlinksOnEachBeat()
        {
            Assert.True(d.Open("Lumos.GUI.Windows.BeatForm"));
            // Enter turns 120 BPM into an interval: 60000 / 120 = 500 ms, and the box shows both
            // values.
            Assert.Equal("500 ms / 120 bpm", d.TypeBpm("120"));
            // While the beat is off, the lamp must not light within 1.5 s.
            Assert.False(d.BeatLit(1500));

            d.EnableBeat(true);
            Assert.True(d.BeatLit(3000));
            // Turning the beat off stops it before the next test, which uses the same shared GUI.
            d.EnableBeat(false);
        }

        [Fact]
        public void ExecutorsPagesAndMastersSurviveSaveAndLoad()
        {
            string a = CreateExecutor(), b = CreateExecutor();
            string page = CreatePage();
            d.DropExecutorsOnPage(page, a, b);
            Wait(() => d.PageExecutors(page), n => n.Length == 2);
            d.MoveOnPage(page, b, 0);
            Wait(() => d.PageExecutors(page), n => n.FirstOrDefault() == b);
            d.Rename(EXECUTORS, a, "Saved");
            Wait(() => d.KernelExecutorName(a), x => x == "Saved");
            Assert.True(d.Open("Lumos.GUI.Windows.Master.Master"));
            Wait(() => d.Masters, m => m.Any(x => x.StartsWith("GRANDMASTER=")));
            d.MoveMasterFader("GRANDMASTER", 600);
            Wait(() => d.KernelGrandMaster, v => v == 0.6);

            // The project file goes into the run's profile folder.
            string zip = Path.Combine(run.Profile, "executors.zip");
            Assert.True(Gui.SaveProjectAs(zip));
            // The wait returns the last read, so the assertion fails if a dialog is still open
            // after polling.
            Assert.False(Wait(() => d.DialogOpen, open => !open));
            d.MoveMasterFader("GRANDMASTER", 100);
            // The grand master is moved away from the saved 0.6, so reading 0.6 after loading
            // shows it came from the file.
            Wait(() => d.KernelGrandMaster, v => v == 0.1);
            Assert.True(Gui.CloseProject());

            Assert.True(Gui.LoadProject(zip));
            Assert.Equal(new[] { page }, Ids(Wait(() => d.Nodes(PAGES), n => n.Length == 1)));
            // The order b, a set before saving must survive the load.
            Assert.Equal(new[] { b, a }, Wait(() => d.PageExecutors(page), n => n.Length == 2));
            Assert.Contains(a + "=Saved", Wait(() => d.Nodes(EXECUTORS), n => n.Length == 2));
            Assert.Equal(0.6, d.KernelGrandMaster);
            ShowsMaster(Grand(0.6));
        }
    }
}
