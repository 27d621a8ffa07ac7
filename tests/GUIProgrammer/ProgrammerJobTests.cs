/*
 * Drives the GUI's programmer, presets, item lists, snapshots and control panels, and checks what
 * the GUI tables and the kernel show afterwards. The class fixture starts one GUI with its kernel,
 * and every test in the class shares it. Each test builds a ProgrammerDriver in the GUI's domain
 * and acts through it: clicks, typed text and handlers, with dialogs answered through Gui.Answer.
 * Most of these steps take effect later, on the GUI thread or in the kernel, so the tests poll
 * with Wait and assert on the value it returns. Because state carries over from one test to the
 * next, nearly every test begins with a new project.
 */
using System;
using System.Linq;
using System.Threading;
using Lumos.Tests.GUIProject;
using Xunit;

namespace Lumos.Tests.GUIProgrammer
{
    /// <summary>
    /// The same collection name is on GuiProjectJobTests and GuiExitTests, so xUnit runs these
    /// classes one after another. Parallel runs would clash, because GuiWithKernel sets the
    /// process-wide LUMOS_PROFILE_DIR and PATH.
    /// </summary>
    [Collection("KernelStandIn")]
    public class ProgrammerJobTests : IClassFixture<ProgrammerJobTests.Host>
    {
        /// <summary>
        /// xUnit creates one Host for the whole class and disposes it after the last test. Dispose
        /// exits the GUI, stops the kernel and deletes the temporary profile, including the zip
        /// files that tests save there.
        /// </summary>
        public sealed class Host : IDisposable
        {
            /// <summary>
            /// Construction starts the GUI and connects it to the kernel. If the main window never
            /// shows, it throws, and every test in the class fails.
            /// </summary>
            public readonly GuiWithKernel Run = new GuiWithKernel();
            public void Dispose() { Run.Dispose(); }
        }

        private readonly GuiWithKernel run;
        /// <summary>
        /// The driver is created in the GUI's AppDomain through run.Driver. xUnit builds a new test
        /// class instance for each test, so each test gets a fresh driver that still talks to the
        /// same GUI.
        /// </summary>
        private readonly ProgrammerDriver d;
        private GuiDriver Gui => run.Gui;

        public ProgrammerJobTests(Host host)
        {
            run = host.Run;
            d = run.Driver<ProgrammerDriver>();
        }

        /// <summary>
        /// Gui.NewProject clicks New Project and answers No to any save question. It returns true
        /// only once the project ID has changed, so the tests that follow see the new project.
        /// </summary>
        private void NewProject()
        {
            Assert.True(Gui.NewProject());
        }

        /// <summary>
        /// Calls f once, then up to 300 more times at 100 ms intervals until done holds, which is
        /// about 30 seconds at most. It returns the last value whether or not done was ever met, so
        /// the assertion that follows reports the value actually seen. If done already holds for
        /// the first value, there is no sleep at all.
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

        [Fact]
        public void ItemListsAreCreatedCopiedRenamedAndDeletedInTheProjectExplorer()
        {
            NewProject();
            const string B = ProgrammerDriver.ITEM_LIST_BRANCH;
            // a new project holds the colour panel's default list, which can't be renamed or deleted
            string def = Wait(() => d.Nodes(B), n => n.Length == 1).Single();
            // Tree nodes read as "id=name". The part before '=' is the node id that the rename,
            // copy and delete calls take.
            Assert.EndsWith("=ColorpickerDefault", def);

            // The action is started without waiting for it, because it opens an item-select form.
            // HasItemSelectForm is then polled until that form is up.
            d.ActAsync("ActCreateItemList", B);
            Assert.True(Wait(() => d.HasItemSelectForm, x => x));
            Assert.True(d.SelectItem("GoboList"));
            // The default list stays first, so index 1 is the newly created list once the branch
            // holds two nodes.
            string created = Wait(() => d.Nodes(B), n => n.Length == 2)[1];
            Assert.EndsWith("=GoboList 1", created);
            string id = created.Split('=')[0];

            d.NodeRename(B, id, "Gobos");
            d.NodeCopy(B, id);
            // The copy is made after the rename, so the kernel lists it as "Copy of Gobos" and not
            // as a copy of "GoboList 1".
            Assert.Equal(new[] { "ColorpickerDefault:ColorList:8", "Gobos:GoboList:0", "Copy of Gobos:GoboList:0" }, Wait(() => d.KernelItemLists(), l => l.Length == 3));
            // Assert.True with a message is used so that a failure prints both the tree nodes and
            // the kernel's lists.
            Assert.True(3 == Wait(() => d.Nodes(B), n => n.Length == 3).Length, string.Join(";", d.Nodes(B)) + "|" + string.Join(";", d.KernelItemLists()));

            Assert.True(d.NodeDelete(B, id));
            // Deleting the default list is refused, so after both deletes only the default and the
            // copy remain.
            Assert.False(d.NodeDelete(B, def.Split('=')[0]));
            Assert.Equal(new[] { "ColorpickerDefault:ColorList:8", "Copy of Gobos:GoboList:0" }, Wait(() => d.KernelItemLists(), l => l.Length == 2));
            Assert.Equal(2, Wait(() => d.Nodes(B), n => n.Length == 2).Length);
        }
    
        [Fact]
        public void AValueSetInDeviceControlShowsInTheProgrammerTableAndIsClearedAndBack()
        {
            NewProject();
            // SetUpGroup returns the group, and Members returns its two devices. These are later
            // selected one at a time.
            string[] devices = d.Members(d.SetUpGroup(2));
            Assert.True(d.ShowDeviceControl());
            Assert.True(d.ShowProgrammer());
            // Waits until Device control has filled its grid for the selection, so that a Dimmer
            // row exists to set a value in.
            Assert.Contains("Dimmer=", string.Join("|", Wait(() => d.DeviceControlRows(), r => r.Any(c => c.StartsWith("Dimmer=")))));

            // the grid may be filled again for the selection once more before the value is taken
            Assert.True(Wait(() => d.SetInDeviceControl("Dimmer", 50.0), ok => ok));
            // Three rows are expected: the group row "Pars: Dimmer=50" and two rows that end in
            // "Dimmer=--> 50". That makes one row per device in the two-device group.
            string[] rows = Wait(() => d.ProgrammerRows(), r => r.Length == 3);
            Assert.Equal(new[] { "Pars: Dimmer=50" }, rows.Take(1));
            Assert.True(2 == rows.Count(r => r.EndsWith("Dimmer=--> 50")), string.Join("|", rows));
            Assert.Contains("Dimmer=50", Wait(() => d.DeviceControlRows(), r => r.Contains("Dimmer=50")));

            // Clearing empties the table. The undo afterwards must bring back all three rows, not
            // only the group row.
            d.ProgrammerAction("ActClearProgrammer");
            Assert.Empty(Wait(() => d.ProgrammerRows(), r => r.Length == 0));
            // without a programmer value the row shows the dimmer's current value
            Assert.Contains("Dimmer=0", Wait(() => d.DeviceControlRows(), r => r.Contains("Dimmer=0")));
            d.ProgrammerAction("ActUndoClearProgrammer");
            Assert.Equal(3, Wait(() => d.ProgrammerRows(), r => r.Length == 3).Length);

            // each device selected alone (a new selection group per click, as on a stage view) takes a value of its own
            d.Select(devices[0]);
            Assert.True(d.SetInProgrammer("Dimmer", 60.0));
            d.Select(devices[1]);
            Assert.True(d.SetInProgrammer("Dimmer", 20.0));
            Assert.Contains("Dimmer=20", Wait(() => d.DeviceControlRows(), r => r.Contains("Dimmer=20")));
            // selected again, the first shows its value; a value set again replaces it (one value per device)
            d.Select(devices[0]);
            Assert.Contains("Dimmer=60", Wait(() => d.DeviceControlRows(), r => r.Contains("Dimmer=60")));
            Assert.True(d.SetInProgrammer("Dimmer", 30.0));
            // Rows are sorted because the order of the device rows is not fixed. Trace: the first
            // device is set to 60, the second to 20, then the first to 30. The 30 replaces the 60,
            // so exactly two rows remain, ending in 20 and 30.
            Assert.Equal(new[] { "RGB Par: Dimmer=20", "RGB Par: Dimmer=30" }, Wait(() => d.ProgrammerRows().OrderBy(r => r).ToArray(), r => r.Length == 2 && r[1].EndsWith("=30")));
        }
    
        [Fact]
        public void AValueTypedAfterAClickOnItsCellInDeviceControlIsTakenForEachNewSelection()
        {
            NewProject();
            string[] pars = d.Members(d.SetUpGroup(2));
            Assert.True(d.ShowDeviceControl());
            // each selection as a click on the stage view makes it
            d.Select(pars[0]);
            // Each selection is followed by a click in the Dimmer cell and typed text. The second
            // device gets 80 after the first got 60.
            Assert.True(d.ClickAndTypeInDeviceControl("Dimmer", "60"));
            d.Select(pars[1]);
            Assert.True(d.ClickAndTypeInDeviceControl("Dimmer", "80"));
            Assert.True(d.ShowProgrammer());
            // Waits for the last typed value, 80, to reach the programmer table, then checks that
            // the first device's 60 is still there as well.
            string rows = string.Join("|", Wait(() => d.ProgrammerRows(), r => r.Any(c => c.EndsWith("Dimmer=80"))));
            Assert.Contains("Dimmer=60", rows);
            Assert.Contains("Dimmer=80", rows);
        }

        [Fact]
        public void APresetAppliedAfterAValueTypedInDeviceControlKeepsItsValue()
        {
            NewProject();
            d.SetUpGroup(1);
            Assert.True(d.ShowPresets());
            Assert.True(d.SetInProgrammer("Dimmer", 70.0));
            // The handler is started asynchronously because it raises a dialog. The dialog is
            // answered with Apply on the next line, and only then is the preset added.
            d.PresetsHandlerAsync("tsbAddPreset_Click");
            Assert.True(Gui.Answer("Apply"));
            Wait(() => d.PresetRows(), r => r.Length == 1);
            Assert.True(d.ShowDeviceControl());
            // The typed 20 now sits in the programmer. Applying the preset afterwards must bring
            // back the preset's 70.
            Assert.True(d.ClickAndTypeInDeviceControl("Dimmer", "20"));
            // applied from the Presets window, a tab beside Device control
            Assert.True(d.ShowPresets());
            Assert.True(d.DoubleClickPreset(0));
            Assert.Contains("Dimmer=70", Wait(() => d.DeviceControlRows(), r => r.Contains("Dimmer=70")));
            // Device control shown again leaves its field without putting back the text typed before
            Assert.True(d.ShowDeviceControl());
            Assert.True(d.ShowProgrammer());
            // Waits until the GUI thread has handled everything queued so far, including the
            // switch of windows, before the table is read.
            Gui.Idle();
            // Two rows are expected: the group row and its single device's row. The group row
            // names the preset in parentheses before the value.
            Assert.Equal("Pars: Dimmer=(Preset 1) 70", Wait(() => d.ProgrammerRows(), r => r.Length == 2 && r[0].Contains("Preset 1"))[0]);
        }

        [Fact]
        public void ATypedDimmerAndADefaultColourShowInTheProgrammerTableAndSurviveSaveAndLoad()
        {
            NewProject();
            d.SetUpGroup(1);
            Assert.True(d.ShowDeviceControl());
            // the grid may be filled again for the selection once more before the text is taken
            Assert.True(Wait(() => d.TypeInDeviceControl("Dimmer", "50"), ok => ok));
            // The colour pressed on the colour panel is returned as a string. It is later compared
            // with the kernel's Color value, in the same form.
            string color = d.ColorPressDefault(1);
            // The same predicate serves both for the wait and for the final comparison after the
            // project is loaded again.
            Func<string[], bool> shown = c => c.Contains("Dimmer=50") && c.Any(x => x.StartsWith("Color=R"));
            Assert.True(d.ShowProgrammer());
            string[] cells = Wait(() => d.ProgrammerCellTexts("Pars"), shown);
            Assert.True(shown(cells), string.Join("|", cells));
            Assert.Equal(color, d.KernelValue("Color"));

            // Writing a snapshot raises the count to two. The list already holds one entry, and
            // the new snapshot sits at index 1.
            d.ProgrammerHandler("tsbWriteSnapshot_Click");
            Wait(() => d.Snapshots(), s => s.Length == 2);
            string zip = System.IO.Path.Combine(run.Profile, "typed.zip");
            Assert.True(Gui.SaveProjectAs(zip));
            NewProject();
            // A null result, meaning the wait for the load ran out, is not failed here. The
            // snapshot wait and the cell comparison that follow show whether the load took effect.
            Assert.True(Gui.LoadProject(zip) ?? true);
            Wait(() => d.Snapshots(), s => s.Length == 2);
            // Picking the saved snapshot fills the programmer again. Its cells must then equal the
            // cells read before the save.
            Assert.True(d.PickSnapshot(1));
            Assert.True(d.ShowProgrammer());
            Assert.Equal(cells, Wait(() => d.ProgrammerCellTexts("Pars"), shown));
        }

        [Fact]
        public void TheProgrammerIsStoredAsPresetWhichIsRenamedAppliedCopiedAndDeleted()
        {
            NewProject();
            d.SetUpGroup(1);
            Assert.True(d.ShowProgrammer());
            Assert.True(d.ShowPresets());
            Assert.True(d.SetInProgrammer("Dimmer", 70.0));
            // Two rows, the group and its one device, show that the dimmer reached the programmer
            // before it is stored.
            Wait(() => d.ProgrammerRows(), r => r.Length == 2);

            d.PresetsHandlerAsync("tsbAddPreset_Click");
            Assert.True(Gui.Answer("Apply"));
            // Preset rows read "name|groups|properties". Here that is the default name, the group
            // Pars, and its Dimmer.
            Assert.Equal(new[] { "Preset 1|Pars|Dimmer" }, Wait(() => d.PresetRows(), r => r.Length == 1));
            Assert.True(d.RenamePreset(0, "Half"));
            Assert.Equal(new[] { "Half|Pars|Dimmer" }, Wait(() => d.PresetRows(), r => r.Length == 1 && r[0].StartsWith("Half")));

            d.ProgrammerAction("ActClearProgrammer");
            Wait(() => d.ProgrammerRows(), r => r.Length == 0);
            // The programmer was cleared first, so the dimmer shown afterwards can only come from
            // applying the renamed preset.
            Assert.True(d.DoubleClickPreset(0));
            Assert.Equal("Pars: Dimmer=(Half) 70", Wait(() => d.ProgrammerRows(), r => r.Length == 2)[0]);

            Assert.Equal(new[] { "Ctrl+C", "Ctrl+V" }, d.CopyPasteShortcuts());
            Assert.True(d.SelectPreset(0));
            // Copy and paste work on the selected preset. The paste adds "Copy of Half" as a
            // second row.
            d.PresetsHandlerAsync("bCopyPreset_Click");
            d.PresetsHandlerAsync("bPastePreset_Click");
            Assert.Equal("Copy of Half|Pars|Dimmer", Wait(() => d.PresetRows(), r => r.Length == 2)[1]);
            Assert.True(d.RenamePreset(1, null));
            Assert.True(d.SelectPreset(1));
            // Deletes the selected copy, at index 1, so only the original Half remains.
            d.PresetsHandlerAsync("bDeletePreset_Click");
            Assert.Equal(new[] { "Half|Pars|Dimmer" }, Wait(() => d.PresetRows(), r => r.Length == 1));
        }
    
        [Fact]
        public void ProgrammerSnapshotsAreWrittenLoadedAndClearedAndTheFadeIsSet()
        {
            NewProject();
            d.SetUpGroup(1);
            Assert.True(d.ShowProgrammer());
            Assert.True(d.SetInProgrammer("Dimmer", 30.0));
            Wait(() => d.ProgrammerRows(), r => r.Length == 2);

            d.ProgrammerHandler("tsbWriteSnapshot_Click");
            // The snapshot list holds one entry before the write, so the written snapshot is at
            // index 1.
            string[] snapshots = Wait(() => d.Snapshots(), s => s.Length == 2);
            Assert.StartsWith("Snapshot ", snapshots[1]);
            d.ProgrammerAction("ActClearProgrammer");
            Wait(() => d.ProgrammerRows(), r => r.Length == 0);
            // The programmer was cleared before the pick, so the "Dimmer=30" seen afterwards comes
            // from the snapshot.
            Assert.True(d.PickSnapshot(1));
            Assert.Equal("Pars: Dimmer=30", Wait(() => d.ProgrammerRows(), r => r.Length == 2)[0]);
            d.ProgrammerHandler("tsbClearSnapshots_Click");
            // Clearing the snapshots leaves one entry in the list, not none.
            Assert.Single(Wait(() => d.Snapshots(), s => s.Length == 1));

            // the fade of the programmer, typed in the value box of the fade view
            d.FadeView();
            string zero = Wait(() => d.ValueBox, f => f != "");
            d.TypeInValueBox("2.5");
            Assert.Equal("2.5", Wait(() => d.ValueBox, f => f == "2.5"));
            Assert.NotEqual("2.5", zero);
            // The kernel reports its fade as the same text that was typed.
            Assert.Equal("2.5", d.KernelFade);
        }
    
        /// <summary>A new project whose programmer holds the group's dimmer at <paramref name="dimmer"/>, stored as a preset (the presets window's Add).</summary>
        private void NewProjectWithAPresetOfTheProgrammer(double dimmer)
        {
            NewProject();
            d.SetUpGroup(1);
            Assert.True(d.ShowProgrammer());
            Assert.True(d.ShowPresets());
            Assert.True(d.SetInProgrammer("Dimmer", dimmer));
            // Two rows, the group and its one device, show the value was taken before the preset
            // is added from it.
            Wait(() => d.ProgrammerRows(), r => r.Length == 2);
            d.PresetsHandlerAsync("tsbAddPreset_Click");
            Assert.True(Gui.Answer("Apply"));
            Wait(() => d.PresetRows(), r => r.Length == 1);
        }

        [Fact]
        public void APresetOfASingleDeviceIsListedAfterTheSelectionChanged()
        {
            NewProject();
            string group = d.SetUpGroup(1);
            string device = d.Members(group)[0];
            // The device is selected alone rather than through its group, so the new preset lists
            // "Selection" as its group.
            d.Select(device);
            Assert.True(d.ShowPresets());
            Assert.True(d.SetInProgrammer("Dimmer", 70.0));
            d.PresetsHandlerAsync("tsbAddPreset_Click");
            Assert.True(Gui.Answer("Apply"));
            Assert.Equal(new[] { "Preset 1|Selection|Dimmer" }, Wait(() => d.PresetRows(), r => r.Length == 1));
            Assert.True(d.RenamePreset(0, "Single"));
            // the device alone is a temporary group; the selection changes twice, and the rows are read again from the saved project
            d.Select(device);
            // Selecting the group again after the lone device moves the selection away from the
            // temporary group before the project is saved.
            d.Select(group);
            string zip = System.IO.Path.Combine(run.Profile, "single.zip");
            Assert.True(Gui.SaveProjectAs(zip));
            NewProject();
            // The new project starts with no presets, so the row found after the load comes from
            // the saved file.
            Assert.True(Gui.LoadProject(zip) ?? true);
            Assert.True(d.ShowPresets());
            Assert.Equal(new[] { "Single|Selection|Dimmer" }, Wait(() => d.PresetRows(), r => r.Length == 1));
        }

        [Fact]
        public void PresetsItemListsAndSnapshotsSurviveSaveAndLoad()
        {
            NewProjectWithAPresetOfTheProgrammer(40.0);
            Assert.True(d.RenamePreset(0, "Forty"));
            d.ProgrammerHandler("tsbWriteSnapshot_Click");
            string snapshot = Wait(() => d.Snapshots(), s => s.Length == 2)[1];
            // Adds a PositionList item list beside the default one, so the kernel holds two lists
            // when the project is saved.
            d.ActAsync("ActCreateItemList", ProgrammerDriver.ITEM_LIST_BRANCH);
            Assert.True(Wait(() => d.HasItemSelectForm, x => x));
            Assert.True(d.SelectItem("PositionList"));
            Wait(() => d.KernelItemLists(), l => l.Length == 2);

            string zip = System.IO.Path.Combine(run.Profile, "programmer.zip");
            Assert.True(Gui.SaveProjectAs(zip));
            NewProject();
            // A new project has no presets. This shows that the "Forty" row after the load is read
            // back from the file.
            Assert.Empty(Wait(() => d.PresetRows(), r => r.Length == 0));
            Assert.True(Gui.LoadProject(zip) ?? true);

            Assert.Equal(new[] { "Forty|Pars|Dimmer" }, Wait(() => d.PresetRows(), r => r.Length == 1));
            Assert.Equal(new[] { "ColorpickerDefault:ColorList:8", "PositionList 1:PositionList:0" }, Wait(() => d.KernelItemLists(), l => l.Length == 2));
            // Both sides skip their first entry, so only the written snapshot is compared. The
            // left side, {"", snapshot}.Skip(1), is just the snapshot's name.
            Assert.Equal(new[] { "", snapshot }.Skip(1), Wait(() => d.Snapshots(), s => s.Length == 2).Skip(1));
        }
    
        [Fact]
        public void APresetIsChangedFromTheProgrammer()
        {
            NewProjectWithAPresetOfTheProgrammer(20.0);
            Assert.True(d.RenamePreset(0, null));
            Assert.True(d.SelectPreset(0));

            // replace with the programmer's colour only: the dimmer leaves the preset
            d.ProgrammerAction("ActClearProgrammer");
            Wait(() => d.ProgrammerRows(), r => r.Length == 0);
            // The programmer holds only a colour, Red = 1, so replacing the preset leaves Color as
            // its only property.
            Assert.True(d.SetInProgrammer("Color", new org.symefen.lumos.Kernel.PropertyType.LumosColor { Red = 1 }));
            Wait(() => d.ProgrammerRows(), r => r.Length == 2);
            d.PresetsHandlerAsync("tsbReplacePreset_Click");
            Assert.True(Gui.Answer("Apply"));
            Assert.Equal(new[] { "Preset 1|Pars|Color" }, Wait(() => d.PresetRows(), r => r.Length == 1 && r[0].EndsWith("Color")));

            // append the dimmer, then subtract the colour again
            Assert.True(d.SetInProgrammer("Dimmer", 20.0));
            // Append adds the programmer's dimmer to the preset's colour, giving "Color, Dimmer".
            d.PresetsHandlerAsync("tsbAppendPreset_Click");
            Assert.True(Gui.Answer("Apply"));
            Assert.Equal(new[] { "Preset 1|Pars|Color, Dimmer" }, Wait(() => d.PresetRows(), r => r[0].EndsWith("Dimmer")));
            d.ProgrammerAction("ActClearProgrammer");
            Wait(() => d.ProgrammerRows(), r => r.Length == 0);
            // The colour subtracted is Green = 1, while the preset holds Red = 1. Color still
            // leaves the preset, which shows that subtract removes the property whatever its
            // value.
            Assert.True(d.SetInProgrammer("Color", new org.symefen.lumos.Kernel.PropertyType.LumosColor { Green = 1 }));
            d.PresetsHandlerAsync("tsbSubtractPreset_Click");
            Assert.True(Gui.Answer("Apply"));
            Assert.Equal(new[] { "Preset 1|Pars|Dimmer" }, Wait(() => d.PresetRows(), r => r[0].EndsWith("|Dimmer")));
        }

        [Fact]
        public void EditPresetInProgrammerLeavesOnlyThePresetsValues()
        {
            NewProjectWithAPresetOfTheProgrammer(70.0);

            // Both the dimmer and the colour are now set in the programmer, on top of the preset's
            // 70.
            Assert.True(d.SetInProgrammer("Dimmer", 20.0));
            Assert.True(d.SetInProgrammer("Color", new org.symefen.lumos.Kernel.PropertyType.LumosColor { Red = 1 }));
            Assert.Contains("Color=", string.Join("|", Wait(() => d.ProgrammerRows(), r => r[0].Contains("Color="))));
            Assert.True(d.SelectPreset(0));
            d.PresetsHandlerAsync("editInProgrammerLumosToolStripMenuItem_Click");
            // Editing the preset in the programmer replaces its contents. The colour disappears,
            // and the dimmer goes from the typed 20 back to the preset's 70.
            string[] rows = Wait(() => d.ProgrammerRows(), r => !r[0].Contains("Color="));
            Assert.StartsWith("Pars: Dimmer=", rows[0]);
            Assert.EndsWith("70", rows[0]);
        }

        [Fact]
        public void APresetIsAppliedByOnePropertyAndWholeWhenNotOnlyOnTheSelectedDevices()
        {
            NewProject();
            d.SetUpGroup(1);
            Assert.True(d.ShowProgrammer());
            Assert.True(d.ShowPresets());
            Assert.True(d.SetInProgrammer("Dimmer", 70.0));
            Assert.True(d.SetInProgrammer("Color", new org.symefen.lumos.Kernel.PropertyType.LumosColor { Red = 1 }));
            Wait(() => d.ProgrammerRows(), r => r[0].Contains("Color=") && r[0].Contains("Dimmer="));
            d.PresetsHandlerAsync("tsbAddPreset_Click");
            Assert.True(Gui.Answer("Apply"));
            Wait(() => d.PresetRows(), r => r.Length == 1);
            d.ProgrammerAction("ActClearProgrammer");
            Wait(() => d.ProgrammerRows(), r => r.Length == 0);

            // Apply > Property > Dimmer: the preset's dimmer alone on the selected group
            Assert.True(d.SelectPreset(0));
            // With the group selected, the Apply > Property menu lists the preset's properties,
            // two in total, including Dimmer.
            Assert.Contains("Dimmer", Wait(() => d.ApplyPropertyItems(), i => i.Length == 2));
            d.ApplyProperty("Dimmer");
            Assert.Equal("Pars: Dimmer=(Preset 1) 70", Wait(() => d.ProgrammerRows(), r => r.Length == 2)[0]);

            // not only on the selected devices: Apply puts the whole preset on its own groups
            d.OnlyOnSelectedDevices(false);
            // With "only on selected devices" off, no per-property items are offered. Apply then
            // puts the whole preset on its own groups.
            Assert.Empty(Wait(() => d.ApplyPropertyItems(), i => i.Length == 0));
            d.PresetsHandlerAsync("tssbApply_ButtonClick");
            Assert.Contains("Color=", Wait(() => d.ProgrammerRows(), r => r[0].Contains("Color="))[0]);

            // only on the selected devices, a preset of a colour per par: each selected par takes its own, a dimmer (without colour) none
            string dimmer = d.Members(d.SetUpDevices("Dimmer", "Dimmers", 1))[0];
            string[] pars = d.Members(d.SetUpGroup(2));
            d.OnlyOnSelectedDevices(true);
            d.Select(pars[0]);
            Assert.True(d.SetInProgrammer("Color", new org.symefen.lumos.Kernel.PropertyType.LumosColor { Red = 1 }));
            d.Select(pars[1]);
            Assert.True(d.SetInProgrammer("Color", new org.symefen.lumos.Kernel.PropertyType.LumosColor { Blue = 1 }));
            d.PresetsHandlerAsync("tsbAddPreset_Click");
            Assert.True(Gui.Answer("Apply"));
            Wait(() => d.PresetRows(), r => r.Length == 2);
            d.ProgrammerAction("ActClearProgrammer");
            Wait(() => d.ProgrammerRows(), r => r.Length == 0);
            // Selects both pars and the dimmer together, so the preset is applied to a mixed
            // selection.
            d.Select(pars[0], pars[1], dimmer);
            Assert.True(d.SelectPreset(1));
            // Only Color is offered, because the second preset stores nothing but colours.
            Assert.Equal(new[] { "Color" }, Wait(() => d.ApplyPropertyItems(true), i => i.Length == 1));
            d.PresetsHandlerAsync("tssbApply_ButtonClick");
            // Sorted, the rows are the blue par, then the red par. Each par gets back its own
            // colour, and the dimmer device adds no row.
            Assert.Equal(new[] { "RGB Par: Color=(Preset 2) R0 G0 B1", "RGB Par: Color=(Preset 2) R1 G0 B0" },
                Wait(() => d.ProgrammerRows().OrderBy(r => r).ToArray(), r => r.Length == 2));
        }

        [Fact]
        public void PresetsShowInTheExplorerInAFolderPerProperty()
        {
            NewProject();
            d.SetUpGroup(1);
            Assert.True(d.ShowPresets());
            Assert.True(d.SetInProgrammer("Dimmer", 70.0));
            d.PresetsHandlerAsync("tsbAddPreset_Click");
            Assert.True(Gui.Answer("Apply"));
            // The explorer driver is created in the same GUI domain, so it sees the preset that
            // was just added.
            var pe = run.Driver<Lumos.Tests.GUIExplorer.ExplorerDriver>();
            Assert.Equal("Preset 1", pe.WaitTree("Presets/Dimmer", "Preset 1"));
            Assert.True(pe.SelectTree("Presets/Dimmer"));
            // detail columns: the preset's groups and properties
            Assert.Equal("Preset 1|Pars|Dimmer", Assert.Single(pe.ListRows()));
            // the branch's help links to the presets window
            d.HidePresets();
            // The presets window is hidden first, so that the help link has to be the thing that
            // shows it again.
            Assert.False(d.PresetsVisible);
            Assert.True(pe.SelectTree("Presets"));
            pe.ClickHelpLink("Preset");
            Assert.True(Wait(() => d.PresetsVisible, v => v));
        }

        [Fact]
        public void UpdateWritesTheProgrammerIntoThePlayingCueThatHoldsItsValue()
        {
            NewProject();
            d.SetUpGroup(1);
            Assert.True(d.SetInProgrammer("Dimmer", 70.0));
            // Update is not possible while no playing cue holds the programmer's value.
            Assert.False(d.UpdatePossible);
            // Plays the programmer as a cue and returns the list whose cue values are then read.
            string list = d.PlayProgrammerAsCue();
            Assert.Equal("70", Wait(() => d.CueValues(list), v => v == "70"));
            Assert.True(Wait(() => d.UpdatePossible, p => p));

            Assert.True(d.SetInProgrammer("Dimmer", 30.0));
            // Update writes the programmer's new 30 into the playing cue that held 70.
            Assert.True(d.MainStripClick("ActUpdate"));
            Assert.Equal("30", Wait(() => d.CueValues(list), v => v == "30"));
        }

        [Fact]
        public void SelectedProgrammerValuesAreDeletedByDelAndDeleteSelection()
        {
            NewProject();
            d.SetUpGroup(2);
            Assert.True(d.ShowProgrammer());
            d.ValueView(); // values are deleted in the value view
            Assert.True(d.SetInProgrammer("Dimmer", 50.0));
            Assert.True(d.SetInProgrammer("Color", new org.symefen.lumos.Kernel.PropertyType.LumosColor { Red = 1 }));
            // Three rows, the group and its two devices, each holding both a dimmer and a colour.
            Wait(() => d.ProgrammerRows(), r => r.Length == 3 && r.All(x => x.Contains("Color=") && x.Contains("Dimmer=")));

            // Del on the second device's dimmer: only that device loses it
            Assert.True(d.SelectProgrammerCell("Pars", 1, "Dimmer"));
            d.ProgrammerDeleteKey();
            string[] rows = Wait(() => d.ProgrammerRows(), r => r.Length == 3 && !r[2].Contains("Dimmer="));
            Assert.DoesNotContain("Dimmer=", rows[2]);
            Assert.Contains("Dimmer=", rows[1]);
            Assert.Contains("Color=", rows[2]);

            // Delete Selection on the group's colour: the colour leaves the programmer
            Assert.True(d.SelectProgrammerCell("Pars", -1, "Color"));
            d.ProgrammerHandler("tsbDeleteSelection_Click");
            rows = Wait(() => d.ProgrammerRows(), r => !string.Join("|", r).Contains("Color="));
            Assert.DoesNotContain("Color=", string.Join("|", rows));
            Assert.Contains("Dimmer=", rows[0]);
        }

        [Fact]
        public void TheFilterSetsFilteredOutputAndClearFilterAllAndBlindIsChosenInTheMenu()
        {
            NewProject();
            d.SetUpGroup(1);
            Assert.True(d.ShowProgrammer());
            d.ValueView();
            Assert.True(d.SetInProgrammer("Dimmer", 50.0));
            Assert.True(d.SetInProgrammer("Color", new org.symefen.lumos.Kernel.PropertyType.LumosColor { Red = 1 }));
            Wait(() => d.ProgrammerRows(), r => r.Length == 2 && r[0].Contains("Color=") && r[0].Contains("Dimmer="));

            // the filter lists the programmer's properties as the kernel keeps them
            d.ProgrammerHandlerAsync("tsbFilter_Click");
            // The filter dialog lists entries as "property:checked". After the call, Color is
            // unchecked and Dimmer checked. Applying then gives filtered output with the filter
            // on.
            Assert.Equal(new[] { "Color:False", "Dimmer:True" }, d.FilterList(1, "Color"));
            Assert.True(Gui.Answer("Apply"));
            Assert.Equal("Filtered|True", Wait(() => d.OutputModeShown, m => m == "Filtered|True"));
            d.ProgrammerHandlerAsync("tsbFilter_Click");
            // Opening the dialog again shows the same checks. Cancel then leaves the filter as it
            // was.
            Assert.Equal(new[] { "Color:False", "Dimmer:True" }, d.FilterList(1, null));
            Assert.True(Gui.Answer("Cancel"));

            d.ProgrammerHandler("tsbClearFilter_Click");
            // Clearing the filter returns the output to All with the filter flag off.
            // ActOutputBlind then switches to Blind.
            Assert.Equal("All|False", Wait(() => d.OutputModeShown, m => m == "All|False"));
            d.ProgrammerAction("ActOutputBlind");
            Assert.Equal("Blind|False", Wait(() => d.OutputModeShown, m => m == "Blind|False"));
        }

        [Fact]
        public void TheFogButtonShowsForAFogMachineInTheGlobalFogAndIsPressedWithTheChosenState()
        {
            NewProject();
            d.SetUpFogMachine(false);
            Assert.False(d.FogShown(true, 5000));
            d.SetUpFogMachine(true);
            Assert.True(d.FogShown(true, 30000));
            // Pressing with no chosen state returns an empty string. Pressing with "TurnOn"
            // returns that state.
            Assert.Equal("", d.PressFog(null));
            Assert.Equal("TurnOn", d.PressFog("TurnOn"));
            // A new project has no fog machine, so the button is no longer shown.
            NewProject();
            Assert.False(d.FogShown(false, 30000));
        }

        [Fact]
        public void TheBeamPanelsZoomSliderSetsTheProgrammerValueOfTheSelectedGroup()
        {
            NewProject();
            d.SetUpHeads(2);
            Assert.True(d.ShowLensPanel());
            Assert.True(d.ShowProgrammer());
            Assert.True(d.LensZoomToEnd());
            // the programmer window in front (the panels share its place): the table refreshes while it shows
            Assert.Equal("Heads: Zoom=100", Wait(() => d.ProgrammerRows(), r => r.Length == 3)[0]);
        }

        [Fact]
        public void AClickOnThePositionPadSetsPanAndTiltOfAMovingHeadWithNoneInTheProgrammer()
        {
            NewProject();
            d.SetUpHeads(1);
            Assert.True(d.ShowPositionPanel());
            string clicked = d.PositionPadClick();
            Assert.NotEqual("", clicked);
            // The kernel's Position must equal the text the pad click returned.
            Assert.Equal(clicked, Wait(() => d.KernelValue("Position"), v => v == clicked));
            ProgrammerShows("Heads", "Position");
            // a position typed in Device control in the form it shows
            Assert.True(d.ShowDeviceControl());
            Assert.True(Wait(() => d.TypeInDeviceControl("Position", "100/50"), ok => ok));
            Assert.Equal("100/50", Wait(() => d.KernelValue("Position"), v => v == "100/50"));
        }

        /// <summary>The programmer window in front shows the group's value of the property (the GUI has taken the kernel's change).</summary>
        private void ProgrammerShows(string group, string property)
        {
            Assert.True(d.ShowProgrammer());
            // Row 0 is the group row. Two rows mean the group has exactly one device.
            string row = Wait(() => d.ProgrammerRows(), r => r.Length == 2 && r[0].Contains(" " + property + "="))[0];
            Assert.StartsWith(group + ":", row);
            Assert.Contains(" " + property + "=", row);
        }

        [Fact]
        public void EachPickOnTheColourPanelsHsvDiscSetsTheProgrammerColourOfTheSelectedGroup()
        {
            NewProject();
            d.SetUpGroup(1);
            string picked = d.ColorPickRim(true);
            Assert.Equal(picked, Wait(() => d.KernelValue("Color"), v => v == picked));
            // A second pick on the disc's other rim point must give a different colour, and the
            // kernel must follow it.
            string second = d.ColorPickRim(false);
            Assert.NotEqual(picked, second);
            Assert.Equal(second, Wait(() => d.KernelValue("Color"), v => v == second));
            ProgrammerShows("Pars", "Color");
            // a pick in Device control's colour drop-down closes it and sets the colour
            Assert.True(d.ShowDeviceControl());
            Assert.False(d.PickInDeviceControlDropDown("Color"));
            // The drop-down pick must change the colour away from the second disc pick.
            Assert.NotEqual(second, Wait(() => d.KernelValue("Color"), v => v != second));
            // a group whose only colour is its pixel matrix takes the pick on every cell
            d.SetUpDevices("Pixel Wash", "Washes", 1);
            // The expected cell is "ff" followed by the lower-cased pick. For example, a pick
            // "12AB34" gives "ff12ab34". Each row holds three such cells, and the two rows are
            // joined with ';'.
            string cell = "ff" + d.ColorPickRim(true, "_matrixFacade").ToLowerInvariant();
            string cells = cell + "," + cell + "," + cell;
            Assert.Equal(cells + ";" + cells, Wait(() => d.KernelValue("Matrix"), v => v.StartsWith(cell)));
        }

        [Fact]
        public void TheGoboPanelSetsTheGoboAndItsRotationOfTheSelectedGroup()
        {
            NewProject();
            d.SetUpDevices("Profile Spot", "Spots", 1);
            Assert.True(d.GoboPressAndRotate("Star"));
            Assert.Equal("Star", Wait(() => d.KernelValue("Gobo"), v => v == "Star"));
            // A single press and rotate sets both the gobo, Star, and its rotation, 100.
            Assert.Equal("100", Wait(() => d.KernelValue("Gobo Rotation"), v => v == "100"));
            ProgrammerShows("Spots", "Gobo Rotation");
            // Device control shows the values
            Assert.True(d.ShowDeviceControl());
            string[] rows = Wait(() => d.DeviceControlRows(), r => r.Contains("Gobo=Star") && r.Contains("Gobo Rotation=100"));
            // The row check is repeated with Assert.True so that a failure prints all the rows.
            Assert.True(rows.Contains("Gobo=Star") && rows.Contains("Gobo Rotation=100"), string.Join("|", rows));
            // a gobo picked from Device control's list reaches the programmer table as a gobo
            Assert.True(Wait(() => d.TypeInDeviceControl("Gobo", "Dots"), ok => ok));
            Assert.True(d.ShowProgrammer());
            Assert.Contains("Gobo=Dots", Wait(() => d.ProgrammerCellTexts("Spots"), c => c.Contains("Gobo=Dots")));
        }

        [Fact]
        public void TheMatrixPanelPaintsTheProgrammerMatrixOfTheSelectedGroup()
        {
            NewProject();
            d.SetUpDevices("Pixel Wash", "Washes", 1);
            Assert.True(d.MatrixPaintFirstCell());
            // the panel paints on the matrix's current value
            Assert.Equal("Blue,Black,Black;Black,Black,Black", Wait(() => d.KernelValue("Matrix"), v => v.StartsWith("Blue")));
            ProgrammerShows("Washes", "Matrix");
        }

        [Fact]
        public void TheRadialMatrixPanelSetsTheProgrammerRadixOfTheSelectedGroup()
        {
            NewProject();
            d.SetUpDevices("Pixel Wash", "Washes", 1);
            Assert.True(d.RadixPressCentre());
            Assert.Equal("1;0,0,0,0,0,0,0,0", Wait(() => d.KernelValue("Radial Matrix"), v => v.StartsWith("1")));
            ProgrammerShows("Washes", "Radial Matrix");
        }

        [Fact]
        public void TheBladesPanelMovesABladeOfTheSelectedGroupInTheProgrammer()
        {
            NewProject();
            d.SetUpDevices("Profile Spot", "Spots", 1);
            Assert.True(d.BladesPushTop());
            // The regex checks that the first blade's first value moved off 0 to a decimal such as
            // "0.25/0;0/0;0/0;0/0", while every other blade stays "0/0".
            Assert.Matches(@"^0\.\d+/0;0/0;0/0;0/0$", Wait(() => d.KernelValue("Blades"), v => !v.StartsWith("0/")));
            ProgrammerShows("Spots", "Blades");
        }

        [Fact]
        public void HighlightBlackoutAndFreezeAreSwitchedFromTheMainToolStrip()
        {
            // No new project is made first. The three output flags must all start False in the
            // shared GUI.
            Assert.Equal("False|False|False", d.KernelOutputState);
            Assert.True(d.MainStripClick("ActHighlight"));
            Assert.True(d.MainStripClick("ActBlackout"));
            Assert.True(d.MainStripClick("ActFreeze"));
            Assert.Equal("True|True|True", Wait(() => d.KernelOutputState, x => x == "True|True|True"));
            Assert.True(d.MainStripClick("ActBlackout"));
            // The second flag is the only one that turned back to False after the second Blackout
            // click, so it is the blackout flag. The other two flags stay True.
            Assert.Equal("True|False|True", Wait(() => d.KernelOutputState, x => x == "True|False|True"));
        }
    }
}
