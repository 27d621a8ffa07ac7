/*
 * Tests that drive the project explorer of a running GUI through ExplorerDriver. They select
 * nodes, run explorer actions and answer dialogs, then check the tree's texts and the stage views'
 * order. ExplorerJobTests shares one Host (GUI plus driver) across all its facts, but its
 * constructor opens a new project before each fact, so every fact starts with one stage view.
 * ExplorerConnectTests builds its own GUIs to check what a second GUI shows.
 * ExplorerImageListTests checks LazyImageList on its own, with an in-memory resource manager and
 * no GUI.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Lumos.Tests.GUIProject;
using org.symefen.lumos.Kernel.Resource;
using Xunit;

namespace Lumos.Tests.GUIExplorer
{
    /// <summary>The project explorer's jobs, on the branches the GUI fills itself (stage views, settings).</summary>
    [Collection("KernelStandIn")]
    public class ExplorerJobTests : IClassFixture<ExplorerJobTests.Host>
    {
        /// <summary>
        /// xUnit creates this fixture once for the class and disposes it after the class's last
        /// fact, so the GUI started by Run serves every fact; PE is the explorer driver obtained
        /// from that run.
        /// </summary>
        public sealed class Host : IDisposable
        {
            public readonly GuiWithKernel Run = new GuiWithKernel();
            public readonly ExplorerDriver PE;
            public Host() { PE = Run.Driver<ExplorerDriver>(); }
            public void Dispose() { Run.Dispose(); }
        }

        /// <summary>
        /// The branch and the default stage view share this text, so a path such as SV + "/Stage
        /// View" means the branch, then the view node inside it.
        /// </summary>
        private const string SV = "Stage View";
        private readonly GuiWithKernel run;
        private readonly ExplorerDriver pe;
        private GuiDriver Gui => run.Gui;

        /// <summary>
        /// xUnit makes a new instance for every fact, so NewProject runs once per fact while the
        /// Host stays the same.
        /// </summary>
        public ExplorerJobTests(Host host)
        {
            run = host.Run;
            pe = host.PE;
            NewProject();
        }

        /// <summary>A new project, with one stage view.</summary>
        private void NewProject()
        {
            Assert.True(Gui.NewProject());
            // Stage views come from the GUI's own settings, not from the project, so they are
            // reduced to the single default view before each fact.
            pe.ResetStageViews();
            // WaitTree returns the last text it saw (after at most 180 tries), so a mismatch on
            // timeout shows what the tree held instead.
            Assert.Equal("Stage View", pe.WaitTree(SV, "Stage View"));
        }

        [Fact]
        public void BrowseShowsBranchesTheListOfTheSelectedOneAndItsHelp()
        {
            // A null path lists the top-level branches.
            Assert.Contains(SV, pe.TreeChildren(null));
            Assert.Contains("Project Settings", pe.TreeChildren(null));
            Assert.True(pe.SelectTree(SV));
            // The row is the name followed by two counts; for a new view both are 0, matching the
            // Devices and Device Groups columns checked next, and only the first three columns are
            // compared.
            Assert.Equal(new[] { "Stage View|0|0" }, pe.ListRows());
            Assert.Equal(new[] { "Name", "Devices", "Device Groups" }, pe.ListColumns().Take(3).ToArray());
            Assert.Contains("all stage views in your project", pe.HelpText);

            // The view-mode and refresh actions live in the edit tool strip's container, not the
            // default tree context menu; ListViewMode reads back the View enum's name.
            pe.ActAndWait("ActViewLarge", Lumos.GUI.Windows.ProjectExplorerView.PE_EDIT_TOOLSTRIP_CONTAINER_ID);
            Assert.Equal("LargeIcon", pe.ListViewMode);
            pe.ActAndWait("ActRefresh", Lumos.GUI.Windows.ProjectExplorerView.PE_EDIT_TOOLSTRIP_CONTAINER_ID);
            Assert.Equal("Stage View", pe.WaitTree(SV, "Stage View"));
        }

        [Fact]
        public void RenameInPlaceRenamesTheStageViewAndRefusesAnEmptyName()
        {
            // BeginRename retries selection and the Rename action up to 10 times, because a late
            // focus change can stop the label edit from starting.
            Assert.True(pe.BeginRename(SV + "/Stage View"));
            Assert.True(pe.EndRename("Front"));
            Assert.Equal("Front", pe.WaitTree(SV, "Front"));
            Assert.Equal(new[] { "Front" }, pe.StageViews());

            Assert.True(pe.BeginRename(SV + "/Front"));
            // EndRename reports only that the edit ended; the blank name must leave both the
            // manager's name and the tree node as "Front".
            Assert.True(pe.EndRename("  "));
            Assert.Equal(new[] { "Front" }, pe.StageViews());
            Assert.Equal("Front", pe.WaitTree(SV, "Front"));
        }

        /// <summary>
        /// Adds through the main window's action, not the explorer; the new view is named "Stage
        /// View 1", as the callers expect.
        /// </summary>
        private void AddStageView(string expectedTree)
        {
            Gui.Click("ActAddLiveView");
            Assert.Equal(expectedTree, pe.WaitTree(SV, expectedTree));
        }

        [Fact]
        public void DeleteAsksFirstAndRemovesTheStageView()
        {
            AddStageView("Stage View,Stage View 1");
            Assert.True(pe.SelectTree(SV + "/Stage View 1"));
            // Act does not wait for the GUI thread because the confirmation is modal;
            // DialogCaption finds that dialog by its "No" button and returns the message text.
            pe.Act("ActDeleteContext");
            Assert.Equal("Delete Item Stage View 1?", pe.DialogCaption("No"));
            Assert.True(Gui.Answer("No"));
            Gui.Idle();
            // Answering No must leave both views in the manager.
            Assert.Equal(new[] { "Stage View", "Stage View 1" }, pe.StageViews());

            // Same steps as above, answered Yes this time, so the view goes from both the tree and
            // the manager.
            Assert.True(pe.SelectTree(SV + "/Stage View 1"));
            pe.Act("ActDeleteContext");
            Assert.True(Gui.Answer("Yes"));
            Assert.Equal("Stage View", pe.WaitTree(SV, "Stage View"));
            Assert.Equal(new[] { "Stage View" }, pe.StageViews());
        }

        [Fact]
        public void CopyAndPasteMakesACopyOfTheStageView()
        {
            Assert.True(pe.SelectTree(SV + "/Stage View"));
            // The copy is pasted while the original is still selected and lands after it as "Copy
            // of Stage View".
            pe.ActAndWait("ActCopyContext");
            pe.ActAndWait("ActPasteContext");
            Assert.Equal("Stage View,Copy of Stage View", pe.WaitTree(SV, "Stage View,Copy of Stage View"));
            Assert.Equal(new[] { "Stage View", "Copy of Stage View" }, pe.StageViews());
        }

        [Fact]
        public void UpDownAndSortReorderTheStageViews()
        {
            AddStageView("Stage View,Stage View 1");
            Assert.True(pe.SelectTree(SV + "/Stage View 1"));
            // Up and Down sit in the explorer's tool strip container and move the selected view
            // one place; StageViews orders by OrderIndex, so it shows whether the manager took the
            // new order.
            pe.ActAndWait("ActUp", Lumos.GUI.Windows.ProjectExplorerView.PE_TOOLSTRIP_CONTAINER_ID);
            Assert.Equal("Stage View 1,Stage View", pe.WaitTree(SV, "Stage View 1,Stage View"));
            Assert.Equal(new[] { "Stage View 1", "Stage View" }, pe.StageViews());

            Assert.True(pe.SelectTree(SV + "/Stage View 1"));
            pe.ActAndWait("ActDown", Lumos.GUI.Windows.ProjectExplorerView.PE_TOOLSTRIP_CONTAINER_ID);
            Assert.Equal("Stage View,Stage View 1", pe.WaitTree(SV, "Stage View,Stage View 1"));

            // Sorting acts on the branch itself; descending by name puts "Stage View 1" before
            // "Stage View", because it is longer with the same prefix.
            Assert.True(pe.SelectTree(SV));
            pe.ActAndWait("ActSortNameDesc");
            Assert.Equal("Stage View 1,Stage View", pe.WaitTree(SV, "Stage View 1,Stage View"));
            Assert.Equal(new[] { "Stage View 1", "Stage View" }, pe.StageViews());
        }

        [Fact]
        public void CreateDirectoryAddsAFolderThatKeepsItsDeviceOverSaveAndLoad()
        {
            // The device is made through kernel commands; its node text is not known in advance,
            // so it is read from the tree once it appears (WaitFor gives up after 20 s with null).
            pe.MakeDevice();
            string device = ExplorerDriver.WaitFor(() => pe.TreeChildren("Devices").FirstOrDefault());
            Assert.True(pe.SelectTree("Devices"));
            // Waits up to 3 s, because the selection timers enable the tool strip's actions only
            // after the selection changed.
            Assert.True(pe.Enabled("ActCreateDirectory", Lumos.GUI.Windows.ProjectExplorerView.PE_TOOLSTRIP_CONTAINER_ID));
            pe.ActAndWait("ActCreateDirectory", Lumos.GUI.Windows.ProjectExplorerView.PE_TOOLSTRIP_CONTAINER_ID);
            Assert.Equal(device + ",New Folder", pe.WaitTree("Devices", device + ",New Folder"));
            Assert.True(pe.SelectTree("Devices/" + device));
            // Cutting the device and pasting it onto the selected folder moves it inside; the
            // folder then lists only the device.
            pe.ActAndWait("ActCutContext");
            Assert.True(pe.SelectTree("Devices/New Folder"));
            pe.ActAndWait("ActPasteContext");
            Assert.Equal(device, pe.WaitTree("Devices/New Folder", device));

            string zip = System.IO.Path.Combine(run.Profile, "folders.zip");
            // The round trip saves to a zip in the run's profile directory and opens an empty
            // project (Devices shows ""); loading must bring back the folder with the device still
            // inside it.
            Assert.True(Gui.SaveProjectAs(zip));
            NewProject();
            Assert.Equal("", pe.WaitTree("Devices", ""));
            Assert.True(Gui.LoadProject(zip));
            Assert.Equal("New Folder", pe.WaitTree("Devices", "New Folder"));
            Assert.Equal(device, pe.WaitTree("Devices/New Folder", device));
            // and back out of the folder onto the branch
            Assert.True(pe.SelectTree("Devices/New Folder/" + device));
            // Moving the device back onto the branch must leave the folder empty.
            pe.ActAndWait("ActCutContext");
            Assert.True(pe.SelectTree("Devices"));
            pe.ActAndWait("ActPasteContext");
            Assert.Equal("", pe.WaitTree("Devices/New Folder", ""));
        }

        [Fact]
        public void RemovingAnImportedFileRemovesItsNode()
        {
            string file = System.IO.Path.Combine(run.Profile, "intro.wav");
            // Any bytes will do: the file only has to exist on disk so the drop can import it
            // under its file name.
            System.IO.File.WriteAllBytes(file, new byte[] { 1, 2, 3 });
            // DropFiles addresses the branch by its ID and calls its drop handler as a desktop
            // drag would.
            pe.DropFiles("Files", file);
            Assert.Equal("intro.wav", pe.WaitTree("Files", "intro.wav"));
            Assert.True(pe.SelectTree("Files/intro.wav"));
            pe.Act("ActDeleteContext");
            Assert.True(Gui.Answer("Yes"));
            Assert.Equal("", pe.WaitTree("Files", ""));
        }

        [Fact]
        public void PropertiesShowTheStageViewsSettings()
        {
            Assert.True(pe.SelectTree(SV + "/Stage View"));
            // The Properties dialog is expected as a form of type ItemConfig; CloseForm waits up
            // to 10 s for it, so the fact passes once the form shows and is cancelled.
            pe.Act("ActPropertiesContext");
            Assert.True(pe.CloseForm("ItemConfig", DialogResult.Cancel));
        }

        [Fact]
        public void HelpBoxLinkRunsItsAction()
        {
            // The Devices branch's help text holds an "Add Device" link; ClickHelpLink calls the
            // view's private link handler, which must open the NewDevice2 dialog. On failure, the
            // message lists the forms that were open.
            Assert.True(pe.SelectTree("Devices"));
            Assert.Contains("Add Device", pe.HelpText);
            pe.ClickHelpLink("Add Device");
            Assert.True(pe.CloseForm("NewDevice2", DialogResult.Cancel), string.Join(";", pe.OpenForms()));
        }

        [Fact]
        public void DeleteShowsTheReferencesAndKeepsTheItemWhenRefused()
        {
            pe.MakeDeviceInGroup();
            string group = "Front Wash";
            // Waits up to 150 × 100 ms for the group to appear; TreeChildren gives null while the
            // path does not exist yet, hence the empty array.
            for (int i = 0; i < 150 && !(pe.TreeChildren("Device Groups") ?? new string[0]).Contains(group); i++)
                Thread.Sleep(100);
            // The device's node text is read from the group's first child, then WaitTree confirms
            // it; "?" stands for an empty group, so the assert below would fail on it.
            string device = pe.WaitTree("Device Groups/" + group, pe.TreeChildren("Device Groups/" + group).FirstOrDefault() ?? "?");
            Assert.True(pe.SelectTree("Device Groups/" + group + "/" + device));
            pe.Act("ActDeleteContext");
            // The device is still referenced by its group, so after Yes the reference screen
            // appears instead of a deletion.
            Assert.True(Gui.Answer("Yes"));
            // The screen lists the item with what refers to it, then each of those (ReferenceErrorScreen.Dependencys = ToEnumerable()).
            Assert.Equal(new[] { device, group, group }, pe.ReferenceScreenItems());
            // Closing the screen with No refuses the deletion, and the device must stay under its
            // group.
            Assert.True(pe.CloseForm("ReferenceErrorScreen", DialogResult.No));
            Assert.Equal(device, pe.WaitTree("Device Groups/" + group, device));
        }
    }

    [Collection("KernelStandIn")]
    public class ExplorerConnectTests
    {
        /// <summary>
        /// These facts use no fixture and build their own GUIs; the second GUI is made while the
        /// first is still undisposed and opens no project itself, so the group it shows was set up
        /// by the first.
        /// </summary>
        [Fact]
        public void ConnectingToAKernelWithAnOpenProjectShowsWhatItHolds()
        {
            // a GUI closed without closing its project (the kernel runs on), then started again
            using (var first = new GuiWithKernel())
            {
                Assert.True(first.Gui.NewProject());
                first.Driver<ExplorerDriver>().MakeDeviceInGroup();
                Assert.True(first.Exit(false));
                using (var second = new GuiWithKernel())
                    Assert.Equal("Front Wash", second.Driver<ExplorerDriver>().WaitTree("Device Groups", "Front Wash"));
            }
        }
    }

    /// <summary>The explorer's image list (LazyImageList), on a resource manager that holds one image.</summary>
    public class ExplorerImageListTests
    {
        /// <summary>
        /// Exposes the protected ReloadImageList so the fact can reload the list without recreating
        /// a handle.
        /// </summary>
        private sealed class OneImage : Lumos.GUI.Controls.LazyImageList
        {
            public OneImage(IResourceManager rm) : base(rm) { }
            public void Reload() { ReloadImageList(); }
        }

        /// <summary>
        /// Knows only the name "ok"; every other member throws, so any use beyond image existence
        /// and loading fails the fact.
        /// </summary>
        private sealed class Resources : IResourceManager
        {
            public byte[] Png;
            public bool existsResource(EResourceDataType type, string name) { return name == "ok"; }
            public byte[] loadResource(EResourceDataType type, string name) { return name == "ok" ? Png : null; }
            public int FileHandleBlocksize { get { throw new NotSupportedException(); } }
            public string getTempResourceFilename() { throw new NotSupportedException(); }
            public string getTempResourceFilepath() { throw new NotSupportedException(); }
            public LumosResource loadResource(EResourceAccess access, EResourceType type, LumosResourceMetadata name) { throw new NotSupportedException(); }
            public LumosResource loadResource(EResourceAccess access, EResourceType type, ELoadFlags flags, LumosResourceMetadata name) { throw new NotSupportedException(); }
            public string saveResource(EResourceType type, LumosResource data) { throw new NotSupportedException(); }
            public bool existsResource(EResourceType type, LumosResourceMetadata name) { throw new NotSupportedException(); }
            public ReadOnlyCollection<LumosResourceMetadata> allResources(EResourceType type) { throw new NotSupportedException(); }
            public byte[] loadResource(EResourceDataType type, EResourceSource source, string name) { throw new NotSupportedException(); }
            public bool saveResource(EResourceDataType type, string name, byte[] data) { throw new NotSupportedException(); }
            public ReadOnlyCollection<LumosDataMetadata> allResources(EResourceDataType type) { throw new NotSupportedException(); }
            public IEnumerable<LumosDataMetadata> diffResources(EResourceDataType type, bool compareContent) { throw new NotSupportedException(); }
            public bool deleteResourceReference(EResourceDataType type, string name) { throw new NotSupportedException(); }
            public string openBinaryFileHandle(EResourceAccess access, EResourceType type, LumosResourceMetadata name) { throw new NotSupportedException(); }
            public byte[] readData(int length, string handle) { throw new NotSupportedException(); }
            public void writeData(byte[] data, string handle) { throw new NotSupportedException(); }
            public void closeBinaryFileHandle(string handle) { throw new NotSupportedException(); }
        }

        [Fact]
        public void AMissingImageKeepsItsPlaceWhenTheListIsReloaded()
        {
            // A blank 16×16 bitmap, encoded as PNG, is the only image the manager returns.
            var rm = new Resources();
            using (var bmp = new System.Drawing.Bitmap(16, 16))
            using (var ms = new System.IO.MemoryStream())
            {
                bmp.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
                rm.Png = ms.ToArray();
            }
            using (var list = new OneImage(rm) { ErrorImage = new System.Drawing.Bitmap(16, 16) })
            {
                Assert.True(list.CreateHandle());
                // Even an image that does not exist takes a place, index 0, so "ok" gets index 1.
                Assert.Equal(0, list.loadImage("missing"));
                Assert.Equal(1, list.loadImage("ok"));
                // a recreated handle reloads the list: the nodes keep the indexes they were given
                list.Reload();
                // After the reload, "ok" keeps index 1, so the missing image's place was kept;
                // loading "ok" again returns that same index.
                Assert.Equal(1, list.ImageList.Images.IndexOfKey("ok"));
                Assert.Equal(1, list.loadImage("ok"));
            }
        }
    }
}
