/*
 * Runs the cue-list jobs end to end against one GUI with its kernel, which all tests of the class
 * share through the Host fixture. xUnit makes a new class instance per test, so the constructor
 * opens a new project before each test. That is why a first list is always named "Cuelist 1". The
 * tests act through driver proxies living in the GUI's domain. The GUI updates only when the
 * kernel's messages arrive, so nearly every check polls with Wait until the expected text appears.
 * It then asserts on the last value seen, so a failure shows what the GUI really held.
 */
using System;
using System.IO;
using System.Threading;
using Lumos.Tests.GUIExplorer;
using Lumos.Tests.GUIProgrammer;
using Lumos.Tests.GUIProject;
using Xunit;

namespace Lumos.Tests.GUICueLists
{
    /// <summary>The cue-list jobs through the GUI's own entries against the kernel stand-in.</summary>
    [Collection("KernelStandIn")]
    public class CueListJobTests : IClassFixture<CueListJobTests.Host>
    {
        /// <summary>
        /// Created once for the class and disposed after its last test, so the GUI starts only
        /// once.
        /// </summary>
        public sealed class Host : IDisposable
        {
            public readonly GuiWithKernel Run = new GuiWithKernel();
            public readonly CueListDriver Lists;

            public Host()
            {
                Lists = Run.Driver<CueListDriver>();
            }

            public void Dispose() { Run.Dispose(); }
        }

        private readonly GuiWithKernel run;
        private readonly CueListDriver d;
        private GuiDriver Gui => run.Gui;

        public CueListJobTests(Host host)
        {
            run = host.Run;
            d = host.Lists;
            NewProject();
        }

        private void NewProject()
        {
            Assert.True(Gui.NewProject());
        }

        /// <summary>
        /// Calls f at least once, then every 100 ms until done holds or the time is up; it returns
        /// the last value rather than failing. With the default 30000 ms, that is roughly 300
        /// polls.
        /// </summary>
        private static T Wait<T>(Func<T> f, Func<T, bool> done, int ms = 30000)
        {
            T t = f();
            for (DateTime end = DateTime.UtcNow.AddMilliseconds(ms); !done(t) && DateTime.UtcNow < end; t = f())
                Thread.Sleep(100);
            return t;
        }

        private static string Wait(Func<string> f, string expected)
        {
            // The strings are compared ordinally with ==; the joined names and rows are compared
            // whole, so an extra entry also fails.
            return Wait(f, t => t == expected);
        }

        /// <summary>A list made from the explorer's cue-list branch, opened in the main window.</summary>
        private string OpenNewList()
        {
            Assert.True(d.ExplorerAction("Cuelists", "ActCreateScenelist"));
            // The whole branch must read "Cuelist 1", which holds only in a project that has no
            // other lists.
            Assert.Equal("Cuelist 1", Wait(() => d.NodesUnder("Cuelists"), "Cuelist 1"));
            d.DoubleClickNode("Cuelists", "Cuelist 1");
            Assert.Equal("main", Wait(() => d.Window("Cuelist 1"), "main"));
            return "Cuelist 1";
        }

        /// <summary>Stores the programmer as a new cue from the window's Store drop-down, answering the filter dialog; waits for the cue's row (it comes with the kernel's message).</summary>
        private void StoreCue(string list, string entry)
        {
            // An empty grid gives "", which Split would turn into one empty element;
            // RemoveEmptyEntries makes that 0 instead.
            Func<int> count = () => d.Rows(list).Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries).Length;
            int rows = count();
            // Strip only posts the click, so the filter dialog can be answered from here.
            d.Strip(list, entry);
            Assert.True(Gui.Answer("Apply"));
            Gui.Idle();
            Assert.Equal(rows + 1, Wait(count, n => n == rows + 1));
        }

        private void SaveAndLoad()
        {
            // A unique name inside the run's profile keeps the saves of different tests apart.
            string zip = Path.Combine(run.Profile, Guid.NewGuid().ToString("N") + ".zip");
            Assert.True(Gui.SaveProjectAs(zip));
            // Loading into a new project means the checks that follow see only what the file
            // brought back.
            NewProject();
            Assert.True(Gui.LoadProject(zip));
            Gui.Idle();
        }

        [Fact]
        public void CreateCuelistFromExplorerAndMenuSurvivesSaveAndLoad()
        {
            Assert.True(d.ExplorerAction("Cuelists", "ActCreateScenelist"));
            Assert.Equal("Cuelist 1", Wait(() => d.NodesUnder("Cuelists"), "Cuelist 1"));
            // With toolStrip false, the action is invoked right away and its result is returned.
            Assert.True(d.MainAction("ActAddSceneList", false));
            // ListNames is sorted, so the order of creation doesn't matter.
            Assert.Equal("Cuelist 1|Cuelist 2", Wait(() => d.ListNames, "Cuelist 1|Cuelist 2"));
            SaveAndLoad();
            Assert.Equal("Cuelist 1|Cuelist 2", Wait(() => d.NodesUnder("Cuelists"), "Cuelist 1|Cuelist 2"));
        }

        [Fact]
        public void OpenCuelistFromMenuAndExplorer()
        {
            Assert.True(d.MainAction("ActAddSceneList", false));
            Assert.Equal("Cuelist 1", Wait(() => d.ListNames, "Cuelist 1"));
            string id = d.ListID("Cuelist 1");
            // the menu entry comes with the menu made again after the list's message
            Assert.True(Wait(() => d.MainAction("ActShowSceneList/" + id, false), r => r));
            Assert.Equal("main", Wait(() => d.Window("Cuelist 1"), "main"));
        }

        [Fact]
        public void EditCuesInTheCuelistWindow()
        {
            string list = OpenNewList();
            StoreCue(list, "Insert from Programmer");
            // a store goes to the selected cue, and the new cue is selected
            StoreCue(list, "Insert from Programmer");
            // Rows show the cue number and then the name in grid order: the second cue, numbered
            // 2, sits above cue 1.
            Assert.Equal("2 Cue 2|1 Cue 1", Wait(() => d.Rows(list), "2 Cue 2|1 Cue 1"));
            d.Strip(list, "Renumber");
            // Renumber numbers the rows from the top: the cue named "Cue 2" becomes 1.
            Assert.Equal("1 Cue 2|2 Cue 1", Wait(() => d.Rows(list), "1 Cue 2|2 Cue 1"));
            // Column 4 is the name column, which Rows also reads; the value is set straight into
            // the cell.
            d.EditCell(list, 1, 4, "Intro");
            Assert.Equal("1 Cue 2|2 Intro", Wait(() => d.Rows(list), "1 Cue 2|2 Intro"));
            // Row 0 ("1 Cue 2") is selected, so Delete removes it; "Intro" keeps number 2, and the
            // sum scene then gets 3.
            d.SelectRow(list, 0);
            d.Strip(list, "Delete");
            Assert.Equal("2 Intro", Wait(() => d.Rows(list), "2 Intro"));
            d.Strip(list, "Add Sum Scene");
            Assert.Equal("2 Intro|3 Sum", Wait(() => d.Rows(list), "2 Intro|3 Sum"));
            SaveAndLoad();
            // The window isn't open after loading, so it is opened again from the explorer before
            // the rows are read.
            d.DoubleClickNode("Cuelists", list);
            Assert.Equal("2 Intro|3 Sum", Wait(() => d.Rows(list), "2 Intro|3 Sum"));
        }

        /// <summary>The group "Pars" (one par) selected, with the programmer's dimmer at the value.</summary>
        private ProgrammerDriver Programmer(double dimmer)
        {
            var programmer = run.Driver<ProgrammerDriver>();
            programmer.SetUpGroup(1);
            Assert.True(programmer.SetInProgrammer("Dimmer", dimmer));
            return programmer;
        }

        [Fact]
        public void InsertAPresetACuelistAndAnAudioFileAsCues()
        {
            // The preset is stored at 30 and the programmer is then set to 70, so the checks below
            // can tell the preset's cue from the programmer's.
            ProgrammerDriver programmer = Programmer(30.0);
            Assert.True(programmer.ShowPresets());
            programmer.PresetsHandlerAsync("tsbAddPreset_Click");
            Assert.True(Gui.Answer("Apply"));
            Assert.Single(Wait(() => programmer.KernelPresets(), p => p.Length == 1));
            Assert.True(programmer.SetInProgrammer("Dimmer", 70.0));
            string list = OpenNewList();
            StoreCue(list, "Insert from Programmer");
            Assert.Equal("1 Cue 1", Wait(() => d.Rows(list), "1 Cue 1"));
            // dropped on a cue the preset goes before it, dropped below the cues after the last one
            Assert.True(Wait(() => d.DropPreset(list, "Preset 1", 0), r => r));
            Assert.Equal("2 Preset 1|1 Cue 1", Wait(() => d.Rows(list), "2 Preset 1|1 Cue 1"));
            Assert.Equal("Dimmer=30", d.CueValues(list, 0));
            Assert.Equal("Dimmer=70", d.CueValues(list, 1));
            d.DropPreset(list, "Preset 1", -1);
            Assert.Equal("2 Preset 1|1 Cue 1|3 Preset 1", Wait(() => d.Rows(list), "2 Preset 1|1 Cue 1|3 Preset 1"));
            // a list's cues go into one cue, later cues winning
            d.InsertList(list, list);
            d.InsertAudio(list, "intro.wav");
            Assert.Equal("2 Preset 1|1 Cue 1|3 Preset 1|4 Cuelist 1|5 intro.wav", Wait(() => d.Rows(list), "2 Preset 1|1 Cue 1|3 Preset 1|4 Cuelist 1|5 intro.wav"));
            // The inserted list held the cues Preset 1 (30), Cue 1 (70) and Preset 1 (30); the
            // last one wins, giving 30.
            Assert.Equal("Dimmer=30", d.CueValues(list, 3));
            // The audio cue carries no device values, so it joins to an empty string.
            Assert.Equal(string.Empty, d.CueValues(list, 4));
        }

        [Fact]
        public void InsertFromProgrammerTakesTheValuesOfEarlierSelections()
        {
            var programmer = run.Driver<ProgrammerDriver>();
            string group = programmer.SetUpGroup(2);
            string[] devices = programmer.Members(group);
            // values set on two selections of devices (each a temporary group), then the group is selected
            programmer.Select(devices);
            Assert.True(programmer.SetInProgrammer("Dimmer", 60.0));
            programmer.Select(devices[0]);
            Assert.True(programmer.SetInProgrammer("Dimmer", 30.0));
            programmer.Select(group);
            string list = OpenNewList();
            StoreCue(list, "Insert from Programmer");
            // There is one entry per device: the second device keeps 60, and the first device's
            // later 30 replaces only its own value.
            Assert.Equal("Dimmer=60,Dimmer=30", d.CueValues(list, 0));
        }

        [Fact]
        public void CuesKeepTheirValuesAndTimesThroughSaveAndLoad()
        {
            Programmer(70.0);
            string list = OpenNewList();
            StoreCue(list, "Insert from Programmer");
            Assert.Equal("1 Cue 1", Wait(() => d.Rows(list), "1 Cue 1"));
            // a fade typed in the grid (seconds)
            d.TypeInCell(list, 0, 5, "2");
            Assert.Equal("2s", Wait(() => d.Fade(list, 0), "2s"));
            SaveAndLoad();
            d.DoubleClickNode("Cuelists", list);
            Assert.Equal("1 Cue 1", Wait(() => d.Rows(list), "1 Cue 1"));
            Assert.Equal("Dimmer=70", d.CueValues(list, 0));
            Assert.Equal("2s", d.Fade(list, 0));
        }

        [Fact]
        public void RunCuelistShowsStateAndProgress()
        {
            string list = OpenNewList();
            StoreCue(list, "Insert from Programmer");
            StoreCue(list, "Insert from Programmer");
            Assert.Equal("2 Cue 2|1 Cue 1", Wait(() => d.Rows(list), "2 Cue 2|1 Cue 1"));
            // Row 1 is "1 Cue 1", the lower row, and it gets a 3000 ms fade.
            d.SetFade(list, 1, 3000);
            d.Strip(list, "Go");
            // State reads as state and index: the first Go plays index 0, the second plays index
            // 1.
            Assert.Equal("PLAYING 0", Wait(() => d.State(list), "PLAYING 0"));
            d.Strip(list, "Go");
            Assert.Equal("PLAYING 1", Wait(() => d.State(list), "PLAYING 1"));
            // the second cue fades for 3 s: its progress cell shows the fade, then the cue is done
            Assert.EndsWith("%", Wait(() => d.Progress(list, 1), p => p != null && p.EndsWith("%")));
            Assert.Equal("PREPARE:", Wait(() => d.Progress(list, 1), "PREPARE:"));
            d.Strip(list, "Back");
            Assert.Equal("PLAYING 0", Wait(() => d.State(list), "PLAYING 0"));
            d.Strip(list, "Stop");
            // Stop leaves no current cue, so the index reads -1.
            Assert.Equal("STOPPED -1", Wait(() => d.State(list), "STOPPED -1"));
            Assert.Equal("NONE:", Wait(() => d.Progress(list, 0), "NONE:"));
        }

        [Fact]
        public void StopAllCuelistsFromTheToolbar()
        {
            string list = OpenNewList();
            StoreCue(list, "Insert from Programmer");
            Assert.Equal("1 Cue 1", Wait(() => d.Rows(list), "1 Cue 1"));
            d.Strip(list, "Go");
            Assert.Equal("PLAYING 0", Wait(() => d.State(list), "PLAYING 0"));
            // For the tool strip, MainAction returns true once the click is posted, so the stop is
            // checked by polling.
            Assert.True(d.MainAction("ActStopAllCuelists", true));
            Assert.Equal("STOPPED -1", Wait(() => d.State(list), "STOPPED -1"));
        }

        [Fact]
        public void StoreProgrammerAsNewCueCreatesAndOpensTheMainCuelist()
        {
            // no dialog: for a list without "update with fixture action" the filter is asked for only with Shift
            Assert.True(d.MainAction("ActAddCue", true));
            Assert.Equal("main", Wait(() => d.Window("Cuelist 1"), "main"));
            Assert.Equal("1 Cue 1", Wait(() => d.Rows("Cuelist 1"), "1 Cue 1"));
        }

        [Fact]
        public void CopyAndDeleteCuelistInTheExplorer()
        {
            string list = OpenNewList();
            StoreCue(list, "Insert from Programmer");
            d.CopyNode("Cuelists", list);
            // The copy is named "Copy of Cuelist 1" and sorts before the original.
            Assert.Equal("Copy of Cuelist 1|Cuelist 1", Wait(() => d.NodesUnder("Cuelists"), "Copy of Cuelist 1|Cuelist 1"));
            d.DoubleClickNode("Cuelists", "Copy of Cuelist 1");
            Assert.Equal("1 Cue 1", Wait(() => d.Rows("Copy of Cuelist 1"), "1 Cue 1"));
            d.DeleteNode("Cuelists", list);
            Assert.Equal("Copy of Cuelist 1", Wait(() => d.NodesUnder("Cuelists"), "Copy of Cuelist 1"));
            Assert.Equal("Copy of Cuelist 1", d.ListNames);
        }

        [Fact]
        public void CuelistOptionsAreKeptAndChecked()
        {
            string list = OpenNewList();
            d.SetProperty(list, "Priority", (sbyte)5);
            Assert.Equal("5", Wait(() => d.Property(list, "Priority"), "5"));
            // an intensity out of 0..1 is refused and the old value stays
            d.SetProperty(list, "Intensity", 2.0);
            // The refused value leaves the old 1 in place, so this is read once without polling.
            Assert.Equal("1", d.Property(list, "Intensity"));
            SaveAndLoad();
            Assert.Equal("5", Wait(() => d.Property(list, "Priority"), "5"));
        }

        [Fact]
        public void CuelistGroupsTakeListsByDragAndDropAndAreCopiedAndDeleted()
        {
            Assert.True(d.ExplorerAction("Cuelists", "ActCreateScenelist"));
            Assert.True(d.ExplorerAction("Cuelists", "ActCreateScenelist"));
            Assert.Equal("Cuelist 1|Cuelist 2", Wait(() => d.NodesUnder("Cuelists"), "Cuelist 1|Cuelist 2"));
            Assert.True(d.ExplorerAction("Cuelist Groups", "ActCreateScenelistGroup"));
            Assert.Equal("Cuelist Group 1", Wait(() => d.NodesUnder("Cuelist Groups"), "Cuelist Group 1"));
            // Both list nodes are dropped in one call.
            d.DropOnGroup("Cuelist Group 1", "Cuelist 1", "Cuelist 2");
            Assert.Equal("Cuelist 1|Cuelist 2", Wait(() => d.NodesUnder("Cuelist Groups", "Cuelist Group 1"), "Cuelist 1|Cuelist 2"));
            // removed from the group through the explorer's Delete: its node leaves the tree
            var pe = run.Driver<ExplorerDriver>();
            Assert.True(pe.SelectTree("Cuelist Groups/Cuelist Group 1/Cuelist 2"));
            pe.Act("ActDeleteContext");
            Assert.True(Gui.Answer("Yes"));
            // After Yes, a reference-error window comes up and is closed with Yes as well.
            Assert.True(pe.CloseForm("ReferenceErrorScreen", System.Windows.Forms.DialogResult.Yes));
            Assert.Equal("Cuelist 1", pe.WaitTree("Cuelist Groups/Cuelist Group 1", "Cuelist 1"));
            d.SetGroupIntelligent("Cuelist Group 1", "Stage");
            Assert.Equal("Stage", Wait(() => d.GroupIntelligent("Cuelist Group 1"), "Stage"));
            // The copy takes the members and the intelligent setting; both are checked after a
            // save and load.
            d.CopyNode("Cuelist Groups", "Cuelist Group 1");
            Assert.Equal("Copy of Cuelist Group 1|Cuelist Group 1", Wait(() => d.GroupNames, "Copy of Cuelist Group 1|Cuelist Group 1"));
            SaveAndLoad();
            Assert.Equal("Cuelist 1", Wait(() => d.NodesUnder("Cuelist Groups", "Copy of Cuelist Group 1"), "Cuelist 1"));
            Assert.Equal("Stage", d.GroupIntelligent("Copy of Cuelist Group 1"));
            // Deleting the original group leaves only its copy.
            d.DeleteNode("Cuelist Groups", "Cuelist Group 1");
            Assert.Equal("Copy of Cuelist Group 1", Wait(() => d.GroupNames, "Copy of Cuelist Group 1"));
        }
    }
}
