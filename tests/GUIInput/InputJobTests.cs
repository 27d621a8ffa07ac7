using System;
using System.IO;
using System.Linq;
using System.Threading;
using Lumos.Tests.GUIProject;
using Xunit;

namespace Lumos.Tests.GUIInput
{
    /// <summary>The Input Assignment jobs through the window's own handlers against the kernel stand-in's banks and connection sets.</summary>
    [Collection("KernelStandIn")]
    public class InputJobTests : IClassFixture<InputJobTests.Host>
    {
        /// <summary>
        /// Created once by xUnit before the class's first test and disposed after its last, so the
        /// GUI, the kernel and the MIDI directory are shared by all tests here.
        /// </summary>
        public sealed class Host : IDisposable
        {
            /// <summary>The MIDI port stand-in reads what its input port receives from here (MIDI.in).</summary>
            public readonly string MidiDir = Path.Combine(Path.GetTempPath(), "lumos-midi-" + Guid.NewGuid().ToString("N"));
            /// <summary>
            /// The running GUI with its kernel; the tests use it for the profile path and for
            /// saving, loading, closing and idling the project.
            /// </summary>
            public readonly GuiWithKernel Run;
            public readonly InputDriver Driver;
            /// <summary>
            /// The order matters: the directory exists and DMXSTUB_DIR names it before
            /// GuiWithKernel is constructed, so whatever that start-up launches can already see
            /// where MIDI input comes from.
            /// </summary>
            public Host()
            {
                Directory.CreateDirectory(MidiDir);
                Environment.SetEnvironmentVariable("DMXSTUB_DIR", MidiDir);
                Run = new GuiWithKernel();
                Driver = Run.Driver<InputDriver>();
                // The driver is opened once here, before any test calls it.
                Driver.Open();
            }
            /// <summary>
            /// The GUI and kernel are disposed before the directory is deleted recursively, so
            /// nothing started by them still uses the directory when it goes.
            /// </summary>
            public void Dispose()
            {
                Run.Dispose();
                Directory.Delete(MidiDir, true);
            }
        }

        /// <summary>
        /// The three fields only copy the shared Host's objects, so state left by one test stays in
        /// the GUI until the next constructor resets it.
        /// </summary>
        private readonly GuiWithKernel run;
        private readonly InputDriver d;
        private readonly string midiDir;

        public InputJobTests(Host host)
        {
            midiDir = host.MidiDir;
            run = host.Run;
            d = host.Driver;
            // Runs before every test; asserting it stops a test early if the reset failed, since
            // every tab and row count below assumes an empty project.
            Assert.True(d.NewProject());
        }

        [Fact]
        public void BanksAreAddedAsTabsAndDeletedAfterTheQuestion()
        {
            // Each add names its bank by its position, giving "Bank 1" and then "Bank 2".
            d.Do("tsmiAddBank_Click");
            d.Do("tsmiAddBank_Click");
            Assert.Equal(new[] { "Bank 1", "Bank 2" }, d.WaitTabs(2));
            d.SelectTab(1);
            // Deletes the selected second tab; the true argument goes with the question the delete
            // asks before removing the bank.
            d.Do("tsmiDeleteBank_Click", true);
            Assert.Equal(new[] { "Bank 1" }, d.WaitTabs(1));
            // The last bank is never deleted.
            d.Do("tsmiDeleteBank_Click", true);
            // Read at once rather than waited for, because the expected state is the one already
            // reached.
            Assert.Equal(new[] { "Bank 1" }, d.Tabs());
        }

        [Fact]
        public void ConnectionSetsAreAddedClonedAndDeletedAndSurviveSaveAndLoad()
        {
            d.Do("tsmiAddBank_Click");
            d.WaitTabs(1);
            d.SelectTab(0);
            d.Do("tsmiAddEmptyConnectionset_Click");
            // WaitRows returns the row count it saw, which the assertion compares with the count
            // it waited for.
            Assert.Equal(1, d.WaitRows(1));
            d.SelectAllRows();
            // Clone acts on the selected rows, so selecting all first turns one set into two.
            d.Do("cloneToolStripMenuItem_Click");
            Assert.Equal(2, d.WaitRows(2));

            // A new GUID name per save keeps the zips of different tests apart inside the shared
            // profile.
            string zip = Path.Combine(run.Profile, Guid.NewGuid().ToString("N") + ".zip");
            // On failure, the message d.Forms() reports the windows that are open, for instance a
            // dialog that blocked the save.
            Assert.True(run.Gui.SaveProjectAs(zip), d.Forms());
            Assert.True(d.NewProject());
            Assert.Empty(d.WaitTabs(0));
            Assert.True(run.Gui.LoadProject(zip));
            // Idle is called after loading and before the tabs are read.
            run.Gui.Idle();
            Assert.Equal(new[] { "Bank 1" }, d.WaitTabs(1));
            d.SelectTab(0);
            Assert.Equal(2, d.WaitRows(2));

            d.SelectAllRows();
            d.Do("tsmiDeleteConnectionset_Click");
            Assert.Equal(0, d.WaitRows(0));
        }

        /// <summary>Registers the source and the sink, adds a bank and drops the source on the sink in its table.</summary>
        private void DropSourceOnSinkInANewBank(string source, string sink)
        {
            d.RegisterSource(source);
            d.RegisterSink(sink);
            d.Do("tsmiAddBank_Click");
            d.WaitTabs(1);
            d.SelectTab(0);
            // Both names must be listed before the drop, which needs the source and the sink to be
            // in the window's lists.
            Assert.True(d.WaitListed(source, sink));
            d.Drop(source, sink);
        }

        [Fact]
        public void DroppingASourceOnASinkConnectsThemAndTheSourcesValuesReachTheSink()
        {
            DropSourceOnSinkInANewBank("Drop.Source", "Drop.Sink");
            Assert.Equal(1, d.WaitRows(1));
            // The value is read back as text: 0.25 arrives at the sink as "0.25".
            d.SetSource("Drop.Source", 0.25);
            Assert.Equal(new[] { "0.25" }, d.WaitSinkValues("Drop.Sink", 1));
        }

        [Fact]
        public void AKeyPressedReachesTheSinkItIsConnectedTo()
        {
            d.RegisterSink("Key.Sink");
            d.Do("tsmiAddBank_Click");
            d.WaitTabs(1);
            d.SelectTab(0);
            // A key becomes a source when it is first pressed.
            d.PressKey(System.Windows.Forms.Keys.K);
            Assert.True(d.WaitListed("Keyboard/K", "Key.Sink"), d.Forms());
            d.Drop("Keyboard/K", "Key.Sink");
            Assert.Equal(1, d.WaitRows(1));
            d.PressKey(System.Windows.Forms.Keys.K);
            // After the drop, one more press yields two sink values, "True" and then "False".
            Assert.Equal(new[] { "True", "False" }, d.WaitSinkValues("Key.Sink", 2));
        }

        /// <summary>Connects the source to the sink in a new bank and shows the connection's graph.</summary>
        private void ShowTheGraphOfANewConnection(string source, string sink)
        {
            DropSourceOnSinkInANewBank(source, sink);
            d.WaitRows(1);
            d.SelectAllRows();
            d.Do("tsbSwitchView_SwitchToGraph_Click");
        }

        [Fact]
        public void TheGraphViewShowsTheConnectionAndItsEdgeIsTakenAwayAndPutBack()
        {
            ShowTheGraphOfANewConnection("Edge.Source", "Edge.Sink");
            // The graph is reported as nodes/edges: the source and the sink with their one edge
            // give "2/1".
            Assert.Equal("2/1", d.GraphShown());

            d.ViewEdge(false);
            Assert.Equal("2/0", d.GraphShown());
            // Sent while the edge is gone, so this value 1 must never reach the sink.
            d.SetSource("Edge.Source", 1);
            d.ViewEdge(true);
            Assert.Equal("2/1", d.GraphShown());
            d.SetSource("Edge.Source", 2);
            // Only the value sent while the edge was there reaches the sink.
            Assert.Equal(new[] { "2" }, d.WaitSinkValues("Edge.Sink", 1));
        }

        [Fact]
        public void ANodeAddedFromTheGraphsMenuPassesTheSourcesValueOnToTheSink()
        {
            ShowTheGraphOfANewConnection("Added.Source", "Added.Sink");
            d.ViewEdge(false);
            // Added with the edge removed, so that the only path to the sink runs through the new
            // node once both Connect calls are made.
            d.AddNode("Pass Through");
            // The node names are expected in name order, which puts "Pass Through" after the two
            // "Added." names.
            Assert.Equal(new[] { "Added.Sink", "Added.Source", "Pass Through" }, d.ViewNodes());
            d.Connect("Added.Source", "Pass Through");
            d.Connect("Pass Through", "Added.Sink");
            // Three nodes and two edges, source to pass-through and pass-through to sink, give
            // "3/2".
            Assert.Equal("3/2", d.GraphShown());
            d.SetSource("Added.Source", 3);
            Assert.Equal(new[] { "3" }, d.WaitSinkValues("Added.Sink", 1));
        }

        [Fact]
        public void ADeletedNodeIsGoneFromTheGraph()
        {
            ShowTheGraphOfANewConnection("Deleted.Source", "Deleted.Sink");
            d.SelectNode("Deleted.Sink");
            // Deletes the selected sink node, which also takes away its edge, leaving "1/0".
            d.Do("deleteNodeTsmi_Click");
            // the graph view shows the connection's graph anew from the kernel
            d.Do("tsbSwitchView_SwitchToTable_Click");
            d.Do("tsbSwitchView_SwitchToGraph_Click");
            Assert.Equal(new[] { "Deleted.Source" }, d.ViewNodes());
            Assert.Equal("1/0", d.GraphShown());
        }

        [Fact]
        public void ANodeRenamedInItsPropertiesKeepsItsNameInTheProjectFile()
        {
            ShowTheGraphOfANewConnection("Renamed.Source", "Renamed.Sink");
            d.AddNode("Pass Through");
            d.RenameNode("Pass Through", "Fader Path");
            Assert.Equal(new[] { "Fader Path", "Renamed.Sink", "Renamed.Source" }, d.ViewNodes());

            string zip = Path.Combine(run.Profile, Guid.NewGuid().ToString("N") + ".zip");
            Assert.True(run.Gui.SaveProjectAs(zip), d.Forms());
            // Loaded straight over the open project without a NewProject first; the table is shown
            // again and its row selected, so that the graph view reads the loaded connection.
            Assert.True(run.Gui.LoadProject(zip));
            run.Gui.Idle();
            d.Do("tsbSwitchView_SwitchToTable_Click");
            d.WaitTabs(1);
            d.SelectTab(0);
            d.WaitRows(1);
            d.SelectAllRows();
            d.Do("tsbSwitchView_SwitchToGraph_Click");
            Assert.Equal(new[] { "Fader Path", "Renamed.Sink", "Renamed.Source" }, d.ViewNodes());
        }

        [Fact]
        public void AutoPositionPlacesStackedNodesApartAndTheGraphKeepsTheirPlaces()
        {
            ShowTheGraphOfANewConnection("Placed.Source", "Placed.Sink");
            // Puts every node at one place, so the distinct places collapse to one before
            // auto-positioning.
            d.StackNodes();
            Assert.Single(d.NodePlaces().Distinct());
            d.Do("nodeAutoPositionTsmi_Click");
            string[] places = d.NodePlaces();
            // Two nodes placed apart give two distinct places.
            Assert.Equal(2, places.Distinct().Count());
            // A place reported with the suffix "not kept" is one the graph did not keep, and none
            // may have it.
            Assert.DoesNotContain(places, p => p.EndsWith("not kept"));
        }

        [Fact]
        public void ShowTheWholeGraphBringsANodeFarOffIntoTheView()
        {
            ShowTheGraphOfANewConnection("Whole.Source", "Whole.Sink");
            // Moving the sink to (5000, 4000) takes it out of the visible area, leaving only the
            // source in view.
            d.MoveNode("Whole.Sink", 5000, 4000);
            Assert.Equal(new[] { "Whole.Source" }, d.NodesInView());
            d.Do("nodeShowTheWholeGraphTsmi_Click");
            Assert.Equal(new[] { "Whole.Sink", "Whole.Source" }, d.NodesInView());
        }

        [Fact]
        public void TheGraphShowsTheValuesOnItsPorts()
        {
            DropSourceOnSinkInANewBank("Live.Source", "Live.Sink");
            d.WaitRows(1);
            d.SetSource("Live.Source", 0.5);
            d.WaitSinkValues("Live.Sink", 1);
            d.SelectAllRows();
            d.Do("tsbSwitchView_SwitchToGraph_Click");
            // Both ports of the one edge, the source's output and the sink's input, show the
            // value, hence two "0.5" entries.
            Assert.Equal(new[] { "0.5", "0.5" }, d.WaitPortValues("0.5"));
            // a value sent while the graph shows
            d.SetSource("Live.Source", 0.75);
            Assert.Equal(new[] { "0.75", "0.75" }, d.WaitPortValues("0.75"));
        }

        [Fact]
        public void TheTableShowsEachConnectionsSourceAndSink()
        {
            DropSourceOnSinkInANewBank("Table.Source", "Table.Sink");
            d.WaitRows(1);
            // The cells are read as shown: the active flag "True", an empty name cell, the source,
            // an empty cell and then the sink.
            Assert.Equal(new[] { "True", "", "Table.Source", "", "Table.Sink" }, d.RowCells(0));
        }

        [Fact]
        public void TheSourceFilterListsOnlyTheSourcesNamedByItsWords()
        {
            d.RegisterSource("Filter.Fader");
            d.RegisterSource("Filter.Button");
            d.RegisterSink("Filter.Sink");
            Assert.True(d.WaitListed("Filter.Button", "Filter.Sink"));
            // The lower-case word "fader" still matches "Filter.Fader", and the filter waits until
            // 1 source is listed out of the two given.
            Assert.Equal(new[] { "Filter.Fader" }, d.FilterSources("fader", 1, "Filter.Fader", "Filter.Button"));
            d.Do("tsbClearFilterInput_Click");
            // Clearing the filter lists both sources again, in the order they were registered.
            Assert.Equal(new[] { "Filter.Fader", "Filter.Button" }, d.WaitSourcesListed(2, "Filter.Fader", "Filter.Button"));
        }

        [Fact]
        public void AColumnHiddenFromTheColumnsMenuIsHiddenAndShownAgain()
        {
            // Each click toggles the column, so two clicks bring it back to visible.
            d.Click("tsmiOutputColumnVisible");
            Assert.False(d.ColumnVisible("columnOutput"));
            d.Click("tsmiOutputColumnVisible");
            Assert.True(d.ColumnVisible("columnOutput"));
        }

        [Fact]
        public void AConnectionSetMovedToAnotherBankIsListedThere()
        {
            d.Do("tsmiAddBank_Click");
            d.Do("tsmiAddBank_Click");
            d.WaitTabs(2);
            d.SelectTab(0);
            d.Do("tsmiAddEmptyConnectionset_Click");
            d.WaitRows(1);
            d.SelectAllRows();
            // Moves the selected set out of the first bank, which leaves that bank's table empty.
            d.MoveToBank("Bank 2");
            Assert.Equal(0, d.WaitRows(0));
            d.SelectTab(1);
            Assert.Equal(1, d.WaitRows(1));
        }

        [Fact]
        public void ADisabledConnectionSetPassesNoValueUntilEnabledAgain()
        {
            DropSourceOnSinkInANewBank("ActiveSet.Source", "ActiveSet.Sink");
            d.WaitRows(1);
            d.SelectAllRows();
            // Deactivates the selected connection set; the value 1 sent while it is off must not
            // reach the sink, only the 2 sent afterwards.
            d.CheckConnectionSetsActive(false);
            d.SetSource("ActiveSet.Source", 1);
            d.CheckConnectionSetsActive(true);
            d.SetSource("ActiveSet.Source", 2);
            Assert.Equal(new[] { "2" }, d.WaitSinkValues("ActiveSet.Sink", 1));
        }

        [Fact]
        public void AConnectionSetRenamedInItsCellKeepsItsNameInTheProjectFile()
        {
            d.Do("tsmiAddBank_Click");
            d.WaitTabs(1);
            d.SelectTab(0);
            d.Do("tsmiAddEmptyConnectionset_Click");
            d.WaitRows(1);
            // Column 1 is the set's name cell, the same index read back after loading.
            d.EditCell(0, 1, "Faders");

            string zip = Path.Combine(run.Profile, Guid.NewGuid().ToString("N") + ".zip");
            Assert.True(run.Gui.SaveProjectAs(zip), d.Forms());
            Assert.True(d.NewProject());
            Assert.True(run.Gui.LoadProject(zip));
            run.Gui.Idle();
            d.WaitTabs(1);
            d.SelectTab(0);
            d.WaitRows(1);
            Assert.Equal("Faders", d.RowCells(0)[1]);
        }

        [Fact]
        public void TheBankMenuNamesItsItems()
        {
            // The bank drop-down's items in menu order.
            Assert.Equal(new[] { "Add", "Delete", "Rename", "Clone", "Active" }, d.MenuTexts("tssbBank"));
        }

        [Fact]
        public void ABankRenamedInTheDialogKeepsItsNameInTheProjectFile()
        {
            d.Do("tsmiAddBank_Click");
            d.WaitTabs(1);
            d.SelectTab(0);
            // RenameBank goes through the rename dialog, and the tab shows the new name at once.
            d.RenameBank("Drums");
            Assert.Equal(new[] { "Drums" }, d.Tabs());

            string zip = Path.Combine(run.Profile, Guid.NewGuid().ToString("N") + ".zip");
            Assert.True(run.Gui.SaveProjectAs(zip), d.Forms());
            Assert.True(d.NewProject());
            Assert.True(run.Gui.LoadProject(zip));
            run.Gui.Idle();
            Assert.Equal(new[] { "Drums" }, d.WaitTabs(1));
        }

        [Fact]
        public void AClonedBankHoldsTheConnectionSetsOfTheBank()
        {
            d.Do("tsmiAddBank_Click");
            d.WaitTabs(1);
            d.SelectTab(0);
            d.Do("tsmiAddEmptyConnectionset_Click");
            d.WaitRows(1);
            // Cloning the selected bank copies its single connection set into the new second tab.
            d.Do("cloneBankToolStripMenuItem_Click");
            Assert.Equal(2, d.WaitTabs(2).Length);
            d.SelectTab(1);
            Assert.Equal(1, d.WaitRows(1));
        }

        [Fact]
        public void ADisabledBankPassesNoValueUntilEnabledAgain()
        {
            DropSourceOnSinkInANewBank("ActiveBank.Source", "ActiveBank.Sink");
            d.WaitRows(1);
            // Switches the bank off through its menu check, so the value 1 sent while it is off is
            // dropped.
            d.Check("tsmiEnableDisableBank", false);
            d.SetSource("ActiveBank.Source", 1);
            d.Check("tsmiEnableDisableBank", true);
            d.SetSource("ActiveBank.Source", 2);
            Assert.Equal(new[] { "2" }, d.WaitSinkValues("ActiveBank.Sink", 1));
        }

        [Fact]
        public void BanksKeepTheOrderTheirTabsWereDraggedTo()
        {
            d.Do("tsmiAddBank_Click");
            d.Do("tsmiAddBank_Click");
            d.WaitTabs(2);
            // Drags the second tab to the front, so "Bank 2" comes first; the bank added next is
            // numbered 3 and placed last.
            d.MoveTab(1, 0);
            // adding a bank lays the tabs out anew in the banks' order
            d.Do("tsmiAddBank_Click");
            Assert.Equal(new[] { "Bank 2", "Bank 1", "Bank 3" }, d.WaitTabs(3));
        }

        [Fact]
        public void MidiRuleSetsAreSavedWithTheProjectAndLoadedWithIt()
        {
            d.AddRuleSet("Controller");
            string zip = Path.Combine(run.Profile, Guid.NewGuid().ToString("N") + ".zip");
            Assert.True(run.Gui.SaveProjectAs(zip), d.Forms());
            // The GUI's resource manager keeps MidiSettings.xml in its own profile (GUI/Config), not in the project file.
            Assert.True(File.Exists(Path.Combine(run.Profile, "GUI", "Config", "MidiSettings.xml")));
            // Closing rather than starting a new project, so the rule sets must drop to none
            // before the load restores them.
            Assert.True(run.Gui.CloseProject());
            Assert.Empty(d.WaitRuleSets(0));
            Assert.True(run.Gui.LoadProject(zip));
            Assert.Equal(new[] { "Controller" }, d.WaitRuleSets(1));
        }

        [Fact]
        public void TheMidiConsoleListsThePortsAndShowsTheMessagesAPortReceives()
        {
            Assert.Equal(new[] { "In/0  MIDI In (stand-in)", "Out/0  MIDI Out (stand-in)" }, d.OpenMidiConsole());
            // written beside it and moved in whole: the port takes the file as soon as it is there
            File.WriteAllText(Path.Combine(midiDir, "MIDI.part"), "90 3C 7F\n");
            File.Move(Path.Combine(midiDir, "MIDI.part"), Path.Combine(midiDir, "MIDI.in"));
            string[] messages = d.WaitMidiMessages(1);
            Assert.Single(messages);
            // The line "90 3C 7F" is shown as status 90 on channel 1, 3C as 60 and 7F as 127.
            Assert.EndsWith("In/0  90 ch1 60 127", messages[0]);
        }
    }
}
